namespace Talrotrolp.Bravelor.impl.infr.util
{
  /// <summary>
  /// The output carries no framing, so the receiver has to know its length.
  /// </summary>
  interface JaltetraEncryptor
  {
    /**
     *  Encrypts a given ASCII strings and returns array of encrypted data of
     * proper size.  It dose not use any of the serialization format (BER, for
     * example) so do not expect to be able to decrypt it with other
     * APIs.
     *
     *  Input strings contains a end of message markers, it will not be encrypted
     *  and will not be included in the resulting array.
     */ 
    byte[] encrypt(string inputStr);
  }
}
