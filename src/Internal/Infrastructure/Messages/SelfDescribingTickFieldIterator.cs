using Talrotrolp.Bravelor.Internal.Events.SelfDescribing;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using System.IO;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Provides iterator on self describing tick data fields.
    /// </summary>
    internal class SelfDescribingTickFieldIterator
    {
        private readonly SelfDescribingTickFieldHeader currFieldHeader;

        private ByteBufferInputStream bbis;

        private int tickEndPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfDescribingTickFieldIterator"/> class.
        /// </summary>
        /// <param name="bbis">The byte-buffer input stream.</param>
        /// <param name="tickEndPosition">The end position.</param>
        public SelfDescribingTickFieldIterator(ByteBufferInputStream bbis, int tickEndPosition)
        {
            currFieldHeader = new SelfDescribingTickFieldHeader();
            SetStream(bbis, tickEndPosition);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the start position.
        /// </summary>
        /// <value>
        /// The start position.
        /// </value>
        public int CurrFieldStartPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the field header.
        /// </summary>
        /// <value>The field header.</value>
        public virtual SelfDescribingTickFieldHeader FieldHeader
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }

                return currFieldHeader;
            }
        }

        /// <summary>
        /// Moves the next available field.
        /// </summary>
        /// <returns>true if there is an available field, false otherwise.</returns>
        public virtual bool GetNext()
        {
            if (IsValid)
            {
                // Once invalid, the iterator stays invalid until SetStream is called again.
                return IsValid = Advance();
            }

            return false;
        }

        /// <summary>
        /// Prepares internal state to use the specified stream.
        /// </summary>
        /// <param name="bbis">The byte-buffer input stream.</param>
        /// <param name="tickEndPosition">The end position.</param>
        public void SetStream(ByteBufferInputStream bbis, int tickEndPosition)
        {
            this.bbis = bbis;
            this.tickEndPosition = tickEndPosition;
            // The start position is taken before Advance; with the header reset to length 0, the
            // first skip stays at the start and the first field is read from there.
            this.CurrFieldStartPosition = bbis.Position;

            currFieldHeader.Reset();

            IsValid = Advance();
        }

        /// <summary>
        /// Gets the current field as character.
        /// </summary>
        /// <returns>Returns character value.</returns>
        public virtual char FieldValueAsChar()
        {
            // Reads one byte only, so it matches the first byte of a char field written with the
            // value shifted into the high byte.
            return (char)bbis.ReadByte();
        }

        /// <summary>
        /// Gets the current field as short.
        /// </summary>
        /// <returns>Returns corresponding short value.</returns>
        public virtual short FieldValueAsShort()
        {
            return bbis.ReadShort();
        }

        /// <summary>
        /// Gets the current field as int.
        /// </summary>
        /// <returns>Returns corresponding int value.</returns>
        public virtual int FieldValueAsInt()
        {
            return bbis.ReadInt();
        }

        /// <summary>
        /// Gets the field value as long.
        /// </summary>
        /// <returns>Returns corresponding long value.</returns>
        public long FieldValueAsLong()
        {
            return bbis.ReadLong();
        }

        /// <summary>
        /// Gets the field value as float.
        /// </summary>
        /// <returns>Returns corresponding float value.</returns>
        public virtual float FieldValueAsFloat()
        {
            return bbis.ReadFloat();
        }

        /// <summary>
        /// Gets the field value as double.
        /// </summary>
        /// <returns>Returns corresponding double value.</returns>
        public virtual double FieldValueAsDouble()
        {
            return bbis.ReadDouble();
        }


        /// <summary>
        /// Gets the field value as string.
        /// </summary>
        /// <returns>Returns corresponding string value</returns>
        public virtual string FieldValueAsString()
        {
            if (currFieldHeader.dataLength() > 0)
            {
                var byteStr = new byte[currFieldHeader.dataLength()];
                // Reads exactly the data length; padding is left for Advance to skip.
                bbis.Read(byteStr);
                return SelfDescribingUtils.ConvertToString(byteStr);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the field value as byte array.
        /// </summary>
        /// <returns>Returns corresponding byte array</returns>
        public virtual byte[] FieldValueAsByteArray()
        {
            var value = new byte[currFieldHeader.dataLength()];
            bbis.Read(value);
            return value;
        }

        /// <summary>
        /// Gets the field value as time.
        /// </summary>
        /// <returns>Returns corresponding date time value</returns>
        public virtual Datetime FieldValueAsTime()
        {
            return SelfDescribingUtils.ConvertToTime(bbis.ReadInt());
        }

        /// <summary>
        /// Gets the field value as date.
        /// </summary>
        /// <returns>Returns corresponding date time value</returns>
        public virtual Datetime FieldValueAsDate()
        {
            return SelfDescribingUtils.ConvertToDate(bbis.ReadInt());
        }

        /// <summary>
        /// Gets the field value as boolean.
        /// </summary>
        /// <returns>Returns corresponding boolean value</returns>
        public virtual bool FieldValueAsBoolean()
        {
            // Only the first byte is tested, which holds the flag when writing uses the high-byte
            // layout.
            return (bbis.ReadByte() == 0 ? false : true);
        }

        /// <summary>
        /// Gets the field value as the value from DatetimeTz field.
        /// </summary>
        /// <returns>Returns standard datetime value</returns>
        public Datetime FieldValueAsDatetimeTz()
        {
            // Argument order matches the wire order: seconds, milliseconds, then timezone offset,
            // as C# evaluates arguments left to right.
            var datetimeTz = SelfDescribingUtils.DatetimeTzToDatetime(bbis.ReadUnsignedInt(), bbis.ReadUnsignedShort(),
                bbis.ReadShort());
            return datetimeTz;
        }

        private bool Advance()
        {
            try
            {
                // Skipping from the field start by the full length moves past the data and padding
                // no matter how much of the value the caller read.
                bbis.Skip(CurrFieldStartPosition, currFieldHeader.length());
                // Reaching the end position ends iteration normally, with no further header read.
                if (bbis.Position >= tickEndPosition)
                {
                    return false;
                }

                CurrFieldStartPosition = bbis.Position;
                currFieldHeader.Reset();
                currFieldHeader.streamIn(bbis);
                var dataLength = currFieldHeader.dataLength();
                if (dataLength < 0)
                {
                    return false;
                }

                // A field whose data or padding would run past the buffer or the tick end is
                // treated as the end of iteration rather than an error.
                if ((dataLength > bbis.Available()) ||
                    ((bbis.Position + dataLength + currFieldHeader.paddingLength()) > tickEndPosition))
                {
                    return false;
                }

                return true;
            }
            catch (IOException)
            {
                // A header cut off by the end of the stream also ends iteration quietly.
                return false;
            }
        }
    }
}
