using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
	/// <summary>
	/// Option body is a list of addresses; the list end is the stack top for push and pop, and the
	/// option length in words is kept in the base class.
	/// </summary>
	internal class MessageOptionAddressStack : MessageOption
	{
		public const int ROLE_CLIENT = 0;
		
		private List<Address> d_addressStack;
		
		/// <summary>
		/// Constructs the base message option with the option id
		/// </summary>
		/// <param name="optionId">The id of the specialized class</param>
		public MessageOptionAddressStack(int optionId)
			: base(optionId, 0)
		{
			d_addressStack = new List<Address>();
		}

		/// <summary>
		/// Constructs the options given the raw optoin read from the wire.
		/// </summary>
		/// <param name="rawOption"><see cref="RawOption"/></param>
		public MessageOptionAddressStack(RawOption rawOption)
			: base(rawOption.type(), rawOption.optionDataNumWords())
		{
			d_addressStack = new List<Address>();
			ByteBuffer bb = ByteBuffer.wrap(rawOption.data());
			ByteBufferInputStream bis = new ByteBufferInputStream(bb);
			streamIn(bis);
		}

		/// <summary>
		/// Add a 32-bit address to the address stack.
		/// </summary>
		/// <param name="role"><see cref="MessageOptionAddressStack.ROLE_CLIENT"/></param>
		/// <param name="address">The 32 bit address to add.</param>
		public void push(int role, int address)
		{
			Address a = new Address(role, address);
			// The option length grows by the address header plus the data, so a 32-bit push adds 2
			// words and a 64-bit push adds 3.
			int optionDataNumWords = this.optionDataNumWords() + a.addressTotalLengthNumWords();
			this.setOptionDataNumWords(optionDataNumWords);
			d_addressStack.Add(a);
		}

		/// <summary>
		/// Add a 64-bit address to the address stack.
		/// </summary>
		/// <param name="role"><see cref="MessageOptionAddressStack.ROLE_CLIENT"/></param>
		/// <param name="address">The 64 bit address to add.</param>
		public void push(int role, long address)
		{
			Address a = new Address(role, address);
			int optionDataNumWords = this.optionDataNumWords() + a.addressTotalLengthNumWords();
			this.setOptionDataNumWords(optionDataNumWords);
			d_addressStack.Add(a);
		}

		/// <summary>
		/// Returns null when the stack is empty. The option length is reduced by the removed
		/// address.
		/// </summary>
		public Address pop()
		{
			Address rv = null;
			if (this.d_addressStack.Count > 0)
			{
				rv = this.d_addressStack[this.d_addressStack.Count - 1];
				this.d_addressStack.RemoveAt(this.d_addressStack.Count - 1);
				this.setOptionDataNumWords(this.optionDataNumWords() - rv.addressTotalLengthNumWords());
			}
			return rv;
		}

		/// <summary>
		/// Write this MessageOption into the ByteBufferOutputStream given.
		/// </summary>
		/// <param name="bbos">The steram to receive the message</param>
		public override void streamOut(ByteBufferOutputStream bbos)
		{
			base.streamOut(bbos);
			// Addresses are written bottom first, and streamIn appends them in read order, so a
			// round trip keeps the stack order.
			foreach (Address a in this.d_addressStack)
			{
				a.streamOut(bbos);
			}
		}

		/// <summary>
		/// Read this RawOption from the ByteBufferInputStream given
		/// </summary>
		/// <param name="bbis">The input stream to read from.</param>
		public override void streamIn(ByteBufferInputStream bbis)
		{
			// The length in words becomes a byte count; for example, one 32-bit and one 64-bit
			// address give 5 words, or 20 bytes.
			int numBytesToRead = this.optionDataNumWords() * 4;
			// Each address reports the bytes it consumed. The loop ends only when the count
			// reaches zero or below, so an address longer than the remaining count ends it past
			// zero.
			while (numBytesToRead > 0)
			{
				Address a = new Address();
				numBytesToRead -= a.streamIn(bbis);
				this.d_addressStack.Add(a);
			}
		}
        /// <summary>
        /// Encoded as a 16-bit total length in words (header included), a 16-bit role, then the
        /// address bytes.
        /// </summary>
        public class Address
        {
            private const int ADDRESS_HEADER_NUM_WORDS = 1;

            int d_lengthNumWords;
            int d_totalLengthNumWords;
            int d_role;
            ByteBuffer d_address;

            public Address()
            {
            }

            public Address(int role, int address)
            {
                d_lengthNumWords = 1;
                d_totalLengthNumWords = ADDRESS_HEADER_NUM_WORDS + d_lengthNumWords;
                // Throws OverflowException when the role is outside 0 to 65535, because it must
                // fit the 16-bit role field.
                d_role = Convert.ToUInt16(role);
                d_address = ByteBuffer.allocate(4);
                d_address.putInt(address);
            }

            public Address(int role, long address)
            {
                d_lengthNumWords = 2;
                d_totalLengthNumWords = ADDRESS_HEADER_NUM_WORDS + d_lengthNumWords;
                d_role = Convert.ToUInt16(role);
                d_address = ByteBuffer.allocate(8);
                d_address.putLong(address);
            }

            public int addressLengthNumWords()
            {
                return d_lengthNumWords;
            }

            public int addressTotalLengthNumWords()
            {
                return d_totalLengthNumWords;
            }

            public int role()
            {
                return d_role;
            }

            /// <summary>
            /// Reads eight bytes from the buffer position. A 32-bit address holds only four, so the
            /// read fails and -1 is returned.
            /// </summary>
            public long addressAsLong()
            {
                try
                {
                    return d_address.getLong();
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            public void streamOut(ByteBufferOutputStream bbos)
            {
                bbos.writeShort(d_totalLengthNumWords);
                bbos.writeShort(d_role);
                bbos.writeBytes(d_address.array());
            }

            public int streamIn(ByteBufferInputStream bbis)
            {
                int bytesRead = 0;
                d_totalLengthNumWords = bbis.readShort();
                bytesRead += 2;
                // A total below the one-word header would give a negative data length and a
                // negative array size.
                if (d_totalLengthNumWords < ADDRESS_HEADER_NUM_WORDS)
                {
                    throw new System.IO.InvalidDataException(
                        "Invalid address length: " + d_totalLengthNumWords);
                }
                d_lengthNumWords = d_totalLengthNumWords - ADDRESS_HEADER_NUM_WORDS;
                d_role = bbis.readShort();
                bytesRead += 2;
                // The data is taken as whole 4-byte words, so it always matches the length the
                // header declares.
                byte[] _address = new byte[d_lengthNumWords * 4];
                bbis.read(_address);
                bytesRead += _address.Length;
                d_address = ByteBuffer.wrap(_address);
                return bytesRead;
            }
        }	
    }
}
