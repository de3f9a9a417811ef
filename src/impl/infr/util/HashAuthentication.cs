/*
 * Turns a string into a framed packet with three parts: an 8-byte header, the UTF-8 bytes padded
 * with zeros to a multiple of four, and a 16-byte MD5 digest of the unpadded bytes followed by the
 * key. One header array is reused across calls, and its size field is rewritten each time.
 */
namespace Talrotrolp.Bravelor.impl.infr.util
{
    using System;
    using System.Text;
    using System.Security.Cryptography;

    class HashAuthentication : JaltetraEncryptor
    {
        public HashAuthentication(byte[] key)
        {
            d_key = key;
            d_packetHeader = new byte[8];
            // Byte 0 is 1 and bytes 1 to 3 are zero; bytes 4 to 7 receive the size on each call.
            d_packetHeader[0] = 1;
            d_packetHeader[1] = d_packetHeader[2] = d_packetHeader[3] = 0;
            d_md5 = MD5.Create();
        }

        public byte[] encrypt(string inputStr)
        {
            if (null == d_md5)
            {
                return new byte[0];
            }
            // An empty string gives an empty array, not a packet holding only a header.
            if (inputStr.Length == 0)
            {
                return new byte[0];
            }
            
            byte[] inputBuffer = Encoding.UTF8.GetBytes(inputStr);
            int inputBufferLen = inputBuffer.Length;
            // Add padding
            int encryptedSrcLen;
            if ((inputBufferLen % 4) == 0) {
                encryptedSrcLen = inputBufferLen;
            } else {
                // For 5 input bytes this gives 8. The buffer is then 8 + 16 + 8 = 32 bytes, and
                // the size field holds 24, the padded text plus the digest.
                encryptedSrcLen = ((inputBufferLen / 4) + 1) * 4;
            }
            byte[] encryptedSrc = new byte[encryptedSrcLen + HASH_SIZE + d_packetHeader.Length];

            for (int i = inputBufferLen; i < encryptedSrcLen; ++i) {
                encryptedSrc[i + d_packetHeader.Length] = 0;
            }

            // Append size (very first 8 bytes)
            EncryptionUtil.putEncryptedMsgSize(encryptedSrcLen + HASH_SIZE, 
                                               d_packetHeader,
                                               4);
            d_packetHeader.CopyTo(encryptedSrc, 0);

            inputBuffer.CopyTo(encryptedSrc, d_packetHeader.Length);

            byte[] key = new byte[inputBufferLen + d_key.Length];
            inputBuffer.CopyTo(key, 0);
            d_key.CopyTo(key, inputBufferLen);

            byte[] hash = d_md5.ComputeHash(key);
            hash.CopyTo(encryptedSrc, encryptedSrc.Length - HASH_SIZE);

            return encryptedSrc;
        }

        private const int HASH_SIZE = 16;
        private byte[] d_key;
        private byte[] d_packetHeader;
        private MD5 d_md5;
    }
}
