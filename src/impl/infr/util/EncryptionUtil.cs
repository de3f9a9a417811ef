/*
 * Writes a 32-bit size into four bytes at the given offset, most significant byte first, so 24
 * becomes 0,0,0,24.
 */
namespace Talrotrolp.Bravelor.impl.infr.util {
    class EncryptionUtil {
        public static void putEncryptedMsgSize(int size, byte[] buffer, int offset) 
        {
            buffer[offset]   = (byte) (size >> 24);
            buffer[offset+1] = (byte) (size >> 16);
            buffer[offset+2] = (byte) (size >>  8);
            buffer[offset+3] = (byte)  size;        
        }
    }
}
