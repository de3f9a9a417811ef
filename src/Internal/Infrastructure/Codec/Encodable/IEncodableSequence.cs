namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Represents an object encoded as a sequence of attributes.
    /// </summary>
    internal interface IEncodableSequence : IEncodable
    {
        /// <summary>
        /// Returns the attribute info for the given attribute Id.
        /// </summary>
        /// <param name="attributeId">
        /// The Id of the attribute whose information will be returned.
        /// </param>
        /// <returns>
        /// An instance of <code>AttributeInfo</code> containing the information for
        /// the attribute with the id 'attributeId'.
        /// </returns>
        AttributeInfo LookupAttributeInfo(int attributeId);

        /// <summary>
        /// Given visitor 'visitor', processes the attribute of this
        /// <code>IEncodable</code> object with an id equal to 'attributeId'.
        /// </summary>
        /// <param name="visitor">The visitor to visit the given attribute.</param>
        /// <param name="attributeId">
        /// The id of the attribute to visit.
        /// </param>
        /// <returns>
        /// 0 if the visitation was successful, non zero if an error occurred.
        /// </returns>
        int AccessAttribute(AttributeVisitor visitor, int attributeId);

        /// <summary>
        /// For all the attributes of this object, call the visitAttribute()
        /// method on the visitor passed in.
        /// </summary>
        /// <param name="visitor">The visitor to visit the attributes.</param>
        /// <returns>
        /// 0 on success, otherwise the non-zero status of the failed visit.
        /// </returns>
        int AccessAttributes(AttributeVisitor visitor);

        /// <summary>
        /// Apply method 'manipulator.manipulateAttribute' to the value of the
        /// attribute with the id 'attributeId'.
        /// </summary>
        /// <param name="manipulator">The manipulator for the attribute.</param>
        /// <param name="attributeId">The id of the attribute.</param>
        /// <returns>
        /// 0 if the manipulation was successful, else a nonzero value.
        /// </returns>
        int ManipulateAttribute(AttributeManipulator manipulator, int attributeId);

        /// <summary>
        /// For all the attributes of this object, call the
        /// <code>manipulateAttribute()</code> method on the manipulator passed in.
        /// </summary>
        /// <param name="manipulator">The manipulator for the attributes.</param>
        /// <returns>
        /// 0 on success, otherwise the non-zero status of the failed manipulation.
        /// </returns>
        int ManipulateAttributes(AttributeManipulator manipulator);
    }
}
