using System.Collections;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// This interface extends IEncodable by adding methods to enforce encoding and
    /// decoding of arrayized (e.g. []) types.
    /// </summary>
    internal interface IEncodableArray : IEncodable
    {
        /// <summary>
        /// Get the number of valid elements in this array.
        /// </summary>
        /// <returns>The number of valid elements in this array.</returns>
        int numArrayElements();

        /// <summary>
        /// Get the value of the element at position 'i'.
        /// </summary>
        /// <param name="visitor">
        /// The visitor to use to visit the element at index 'i' 
        /// </param>
        /// <param name="i">The index of the element being accessed.</param>
        /// <returns>0 for success, a non-zero error code otherwise.</returns>
        int accessArrayElement(ObjectAttributeVisitor visitor, int i);

        /// <summary>
        /// Evaluate 'visitor' on all of the valid element values in this array. 
        /// </summary>
        /// <param name="visitor">The visitor to use to visit the elements.</param>
        /// <returns>
        /// Return 0 on success, or a non-zero value on an error condition.
        /// </returns>
        int accessArrayElements(ObjectAttributeVisitor visitor);

        /// <summary>
        /// Appends an element to the end of this array.
        /// <para>
        /// This method calls the provided 'manipulator' function with the new
        /// element as its argument.
        /// </para>
        /// </summary>
        /// <param name="manipulator">Manipulator for the new element.</param>
        /// <returns>Index of the new element.</returns>
        int appendArrayElement(ObjectAttributeManipulator manipulator);

        /// <summary>
        /// Gets a reference to the concrete <code>ArrayList</code> object that 
        /// this Encodable object is encapsulating.
        /// </summary>
        /// <returns>The concrete <code>ArrayList</code> object.</returns>
        ArrayList getArrayList();
    }
}
