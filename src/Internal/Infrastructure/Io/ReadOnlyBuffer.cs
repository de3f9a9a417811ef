/*
 * Gives bounds-checked, random-access reads of bytes and numbers from the array behind a
 * ByteBuffer. Each getter first checks that the index plus the value's width fits in the array,
 * then decodes through Bits or copies the bytes. No read moves any position.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

    /// <summary>
    /// Encapsulate a ByteBuffer in read only mode.
    /// Buffer range is validated for each request
    /// </summary>
    internal class ReadOnlyBuffer
    {
        private readonly byte[] buffer;

        public ReadOnlyBuffer(ByteBuffer byteBuffer)
        {
            Precondition.ParameterNotNull(byteBuffer, nameof(byteBuffer));
            // Keeps the backing array itself, so indexes are absolute array positions regardless
            // of the ByteBuffer's position, limit or slice offset. Later writes through the buffer
            // are visible here.
            buffer = byteBuffer.Array();
        }

        public byte GetByte(int index)
        {
            CheckRange(index, 1);
            return buffer[index];
        }

        public sbyte GetSByte(int index)
        {
            CheckRange(index, 1);
            return (sbyte) buffer[index];
        }

        public short GetShort(int index)
        {
            CheckRange(index, 2);
            return Bits.GetShort(buffer, index);
        }

        public ushort GetUShort(int index)
        {
            CheckRange(index, 2);
            return Bits.GetUnsignedShort(buffer, index);
        }

        public int GetInt(int index)
        {
            CheckRange(index, 4);
            return Bits.GetInt(buffer, index);
        }

        public uint GetUInt(int index)
        {
            CheckRange(index, 4);
            return Bits.GetUnsignedInt(buffer, index);
        }

        public long GetLong(int index)
        {
            CheckRange(index, 8);
            return Bits.GetLong(buffer, index);
        }

        public ulong GetULong(int index)
        {
            CheckRange(index, 8);
            return Bits.GetUnsignedLong(buffer, index);
        }

        public float GetFloat(int index)
        {
            CheckRange(index, 4);
            return Bits.GetFloat(buffer, index);
        }

        public double GetDouble(int index)
        {
            CheckRange(index, 8);
            return Bits.GetDouble(buffer, index);
        }

        public byte[] GetBytes(int index, int length)
        {
            CheckRange(index, length);
            byte[] data = new byte[length];
            // Returns a copy, so changing the result leaves the buffer untouched.
            Array.Copy(buffer, index, data, 0, length);
            return data;
        }

        private void CheckRange(int index, int length)
        {
            // For a 10-byte array, GetInt(6) passes because 6 + 4 = 10, while GetInt(7) gives 11
            // and throws BufferUnderflowException.
            if (index + length > buffer.Length)
            {
                throw new BufferUnderflowException(
                    $"Insufficient data in the buffer, buffer size: {buffer.Length}, " +
                    $"index: {index}, length: {length}");
            }
        }
    }
}
