namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;

    /// <summary>
    /// A typesafe enumeration for byte orders
    /// </summary>
    internal sealed class ByteOrder
    {
        /// <summary>
        /// The two instances are singletons, so byte orders are compared by reference.
        /// </summary>
        public static readonly ByteOrder BIG_ENDIAN = new ByteOrder("BIG_ENDIAN");
        public static readonly ByteOrder LITTLE_ENDIAN = new ByteOrder("LITTLE_ENDIAN");
        private string name;

        /// <summary>
        /// Initializes a new instance of the ByteOrder class.
        /// </summary>
        /// <param name="name">name of the instance</param>
        private ByteOrder(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Retrieve the underlying System endiness
        /// </summary>
        /// <returns>Byte order object representing System endiness</returns>
        public static ByteOrder nativeOrder()
        {
            // Always reports little-endian, without querying the platform.
            return LITTLE_ENDIAN;
        }

        /// <summary>
        /// Returns a human readable Representation 
        /// </summary>
        /// <returns>name of the ByteOrder</returns>
        public override string ToString()
        {
            return name;
        }
    }
}
