/*
 * Keeps an ordered stack of address entries as a message option, with the option's data length in
 * words equal to the sum of the entries' total lengths. push and pop add or drop an entry and
 * adjust that length, and streamOut writes the base header followed by each entry from bottom to
 * top. Each entry is a 2-byte total length in words, a 2-byte role and the address bytes, so a
 * one-word header precedes one word for an int address or two for a long. Parsing from a RawOption
 * reads entries until the declared data length is used up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class MessageOptionAddressStack : MessageOption
    {
        public const int ROLE_CLIENT = 0;

        private readonly List<Address> d_addressStack;

        public MessageOptionAddressStack(int optionId)
            : base(optionId, 0)
        {
            d_addressStack = new List<Address>();
        }

        public MessageOptionAddressStack(RawOption rawOption)
            : base(rawOption.type(), rawOption.optionDataNumWords())
        {
            d_addressStack = new List<Address>();

            var stream = new ByteBufferInputStream(ByteBuffer.Wrap(rawOption.data()));
            streamIn(stream);
        }

        public void push(int role, int address)
        {
            var entry = new Address(role, address);
            // An int address adds 2 words and a long adds 3, so pushing one of each onto an empty
            // stack gives 5 words, or 20 bytes.
            int newLengthNumWords = optionDataNumWords() + entry.addressTotalLengthNumWords();
            setOptionDataNumWords(newLengthNumWords);
            d_addressStack.Add(entry);
        }

        public void push(int role, long address)
        {
            var entry = new Address(role, address);
            int newLengthNumWords = optionDataNumWords() + entry.addressTotalLengthNumWords();
            setOptionDataNumWords(newLengthNumWords);
            d_addressStack.Add(entry);
        }

        /// <summary>
        /// Returns the most recently pushed entry, or null when the stack is empty. Popping
        /// shrinks the option data length by the entry's total words.
        /// </summary>
        public Address pop()
        {
            Address address = null;
            if (d_addressStack.Count > 0)
            {
                address = d_addressStack[d_addressStack.Count - 1];
                d_addressStack.RemoveAt(d_addressStack.Count - 1);
                setOptionDataNumWords(optionDataNumWords() - address.addressTotalLengthNumWords());
            }

            return address;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);

            foreach (Address entry in d_addressStack)
            {
                entry.streamOut(bbos);
            }
        }

        public override void streamIn(ByteBufferInputStream bbis)
        {
            // Reads only the data part, so optionDataNumWords must already be set, as the
            // RawOption constructor does through the base constructor. For 5 words (20 bytes), an
            // int entry consumes 8 bytes and a long entry 12, leaving 0.
            int remainderLengthBytes = optionDataNumWords() * 4;
            while (remainderLengthBytes > 0)
            {
                var entry = new Address();
                remainderLengthBytes -= entry.streamIn(bbis);
                // An entry whose declared length runs past the option data is rejected instead of
                // being added.
                if (remainderLengthBytes < 0)
                {
                    throw new InvalidDataException("Address entry exceeds the option data length.");
                }

                d_addressStack.Add(entry);
            }
        }

        public class Address
        {
            private const int ADDRESS_HEADER_NUM_WORDS = 1;

            private int d_lengthNumWords;
            private int d_totalLengthNumWords;
            private int d_role;
            private ByteBuffer d_address;

            public Address()
            {
            }

            public Address(int role, int address)
            {
                d_lengthNumWords = 1;
                d_totalLengthNumWords = ADDRESS_HEADER_NUM_WORDS + d_lengthNumWords;
                // Convert.ToUInt16 throws OverflowException for a role outside 0 to 65535, which
                // keeps it within the 2-byte field written by streamOut.
                d_role = Convert.ToUInt16(role);
                d_address = ByteBuffer.Allocate(4);
                d_address.PutInt(address);
            }

            public Address(int role, long address)
            {
                d_lengthNumWords = 2;
                d_totalLengthNumWords = ADDRESS_HEADER_NUM_WORDS + d_lengthNumWords;
                d_role = Convert.ToUInt16(role);
                d_address = ByteBuffer.Allocate(8);
                d_address.PutLong(address);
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

            public long addressAsLong()
            {
                try
                {
                    return d_address.GetLong();
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            public void streamOut(ByteBufferOutputStream bbos)
            {
                bbos.WriteShort(d_totalLengthNumWords);
                bbos.WriteShort(d_role);
                // Writes the whole backing array of the address: 4 or 8 bytes for entries built by
                // the constructors.
                bbos.WriteBytes(d_address.Array());
            }

            public int streamIn(ByteBufferInputStream bbis)
            {
                int nCount = 0;

                d_totalLengthNumWords = bbis.ReadUnsignedShort();
                nCount += 2;
                // A total below the one-word header is invalid; a total of exactly 1 gives an
                // empty address.
                if (d_totalLengthNumWords < ADDRESS_HEADER_NUM_WORDS)
                {
                    throw new InvalidDataException("Invalid address length: " + d_totalLengthNumWords + ".");
                }

                d_lengthNumWords = d_totalLengthNumWords - ADDRESS_HEADER_NUM_WORDS;

                d_role = bbis.ReadUnsignedShort();
                nCount += 2;

                var dataArr = new byte[d_lengthNumWords * 4];
                bbis.Read(dataArr);
                nCount += dataArr.Length;

                d_address = ByteBuffer.Wrap(dataArr);

                // Returns the bytes consumed, 4 for the header plus the address, for example 12
                // for a total of 3 words, so the option's streamIn can track what remains.
                return nCount;
            }
        }
    }
}
