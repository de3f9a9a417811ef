namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Interface representing a type that can be encoded according to the inline C type encoder.
    /// <para>
    /// Types that implement this interface must expose a public, parameterless
    /// constructor for the instantiation step of the decoding process. 
    /// </para>
    /// </summary>
    internal interface IEncodable
    {
        /// <summary>
        /// Resets this encodable object to a default state.
        /// <para>
        /// This method should reset all attributes and leave the encodable object
        /// in a state that it would be in if it were constructed from scratch.
        /// </para>
        /// </summary>
        void Reset();

        /// <summary>
        /// Creates a new instance of an object that implements <code>IEncodable</code>.
        /// <para>
        /// The canonical implementation of this method is as follows:
        /// <code>
        /// class Example : Base
        /// {
        ///     public override object CreateNewInstance() {
        ///         return new Example();
        ///     }
        /// }
        /// </code>
        /// </para>
        /// </summary>
        /// <returns>a new instance of the encodable object.</returns>
        object CreateNewInstance();
    }
}
