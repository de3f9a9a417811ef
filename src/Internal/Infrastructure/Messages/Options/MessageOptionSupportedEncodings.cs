/*
 * Stores two ints, an encodings value and a compression bitmask in which a set bit n means
 * Compression value n, and streams them after a type 10 option header. AddCompressions adds
 * compressions one at a time, GetCompressions lists them, and GetActiveCompression reduces the
 * mask to a single expected value, rejecting masks with more than one bit set. FromOptionPayload
 * reads the two ints in the same order streamOut writes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionSupportedEncodings : MessageOption
    {
        private const int DataSizeInWords = 2;

        private const int MaxCompressionValue = 16;
        /// <summary>
        /// Holds a bitmask; for example, adding values 1 and 3 gives 2 | 8 = 10.
        /// </summary>
        private int compressions;
        /// <summary>
        /// Only FromOptionPayload sets this, so a new instance streams 0.
        /// </summary>
        private int encodings;

        public MessageOptionSupportedEncodings()
            : base(10, DataSizeInWords)
        {
        }

        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(MessageOptionSupportedEncodings));

        public static MessageOptionSupportedEncodings FromOptionPayload(byte[] bytes)
        {
            var option = new MessageOptionSupportedEncodings();
            ByteBuffer buffer = ByteBuffer.Wrap(bytes);
            option.encodings = (int)buffer.GetInt();
            option.compressions = (int)buffer.GetInt();

            return option;
        }

        public void AddCompressions(params Compression[] newCompressions)
        {
            foreach (Compression newCompression in newCompressions)
            {
                // None contributes no bit, so adding only None leaves the mask at 0.
                if (newCompression == Compression.None)
                {
                    continue;
                }

                int compressionMask = GetMask((byte)newCompression);
                compressions = compressions | compressionMask;
            }
        }

        /// <summary>
        /// Only defined enum values are listed, so bits for unknown values are dropped, which is
        /// why ToString also prints the raw hex mask.
        /// </summary>
        public List<Compression> GetCompressions()
        {
            var result = new List<Compression>();

            foreach (Compression candidateCompression in Enum.GetValues(typeof(Compression)))
            {
                if (
                    (compressions & GetMask(Convert.ToInt32(candidateCompression, CultureInfo.InvariantCulture)))
                    != 0)
                {
                    result.Add(candidateCompression);
                }
            }

            return result;
        }

        public Compression GetActiveCompression()
        {
            if (compressions == 0)
            {
                return Compression.None;
            }

            var result = Compression.None;

            // Only bits 0 to 15 are inspected, so a mask whose set bits are all at 16 or above
            // falls through to None.
            for (int candidateValue = 0; candidateValue < MaxCompressionValue; candidateValue++)
            {
                int candidateMask = GetMask(candidateValue);
                if ((compressions & candidateMask) != 0)
                {
                    // For a mask of 4, candidate 2 matches and 4 & ~4 is 0, so it is returned. For
                    // 6, candidate 1 matches but 6 & ~2 is 4, so it throws.
                    if ((compressions & ~candidateMask) != 0)
                    {
                        throw new InvalidOperationException("More than one active compression detected: " +
                                                            $"Known enabled compressions: {GetCompressions()}. " +
                                                            $"Hex value indicating ALL enabled compressions: {ToHex(compressions)}");
                    }

                    if (!Enum.IsDefined(typeof(Compression), candidateValue))
                    {
                        throw new InvalidOperationException("Unknown active compression type detected: Hex value of detected compressions: " +
                                                            ToHex(compressions));
                    }

                    return (Compression) candidateValue;
                }
            }

            return result;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteInt(encodings);
            bbos.WriteInt(compressions);
        }

        public override string ToString()
        {
            return base.ToString() +
                   " :  MessageOptionSupportedEncodings { Enabled compressions: " +
                   string.Join("|", GetCompressions().ToArray()) +
                   " , Hex value of enabled compressions: " + ToHex(compressions) + "}";
        }

        private static string ToHex(int i)
        {
            // Formats at least four uppercase hex digits, so 10 becomes 0x000A.
            return string.Format(CultureInfo.InvariantCulture, "0x{0,0:X4}", i);
        }

        private static int GetMask(int value)
        {
            if (!Enum.IsDefined(typeof(Compression), value))
            {
                Logger.Info("No corresponding SDK Compression type found for value: {0}", value);
            }

            // C# masks an int shift count to its low five bits, so values of 32 and above wrap;
            // for example, 33 gives the same mask as 1.
            return 1 << value;
        }
    }

    // ReSharper restore InconsistentNaming
}
