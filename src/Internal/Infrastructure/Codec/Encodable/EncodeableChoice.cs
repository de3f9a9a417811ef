namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Selection id that means no selection is active.
    /// </summary>
    internal struct EncodeableChoice_Fields
    {
        /// <summary>
        /// Returned by selectionId while no choice has been made, and always below the valid ids.
        /// </summary>
        public const int INVALID_SELECTIONID = -1;
    }

    /// <summary>
    /// Represents an object that is a named choice in a sequence.
    /// </summary>
    internal interface IEncodableChoice : IEncodable
    {
        /// <summary>
        /// Returns the attribute info for the given selection id.
        /// </summary>
        /// <param name="selectionId">An integer Id of the selection to lookup.</param>
        /// <returns>
        /// An <code>AttributeInfo</code> object populated with the
        /// attribute info for the request choice.
        /// </returns>
        AttributeInfo lookupSelectionInfo(int selectionId);

        /// <summary>
        /// Gets the id of the current active selection.
        /// <para>
        /// If no selection is active, it returns EncodeableChoice_Fields.INVALID_SELECTIONID.
        /// </para>
        /// </summary>
        /// <returns>
        /// the id of the current selection or
        /// EncodeableChoice_Fields.INVALID_SELECTIONID.
        /// </returns>
        int selectionId();

        /// <summary>
        /// If possible, makes the selection with the id specified by
        /// 'selectionId'.
        /// </summary>
        /// <param name="selectionId">The id of the selection to make.</param>
        /// <returns>
        /// 0 on success. On error, a nonzero value is returned and the
        /// internal state of 'this' is not affected.
        /// </returns>
        int makeSelection(int selectionId);

        /// <summary>
        /// This routine will call 'visitor.visitAttribute()' once, passing
        /// along the choice value. If a choice has not been selected, this method
        /// will return a non-zero value.
        /// </summary>
        /// <param name="visitor">
        /// The visitor to visit the current selection.
        /// </param>
        /// <returns>0 if the visitation was successful.</returns>
        int accessSelection(AttributeVisitor visitor);

        /// <summary>
        /// Apply manipulator to current selection.
        /// <para>
        /// If a choice has not been selected, this method will return a non-zero 
        /// value.
        /// </para>
        /// </summary>
        /// <param name="manipulator">
        /// The manipulator to manipulate the current selection.
        /// </param>
        /// <returns>
        /// 0 if the manipulation was successful, else a nonzero value.
        /// </returns>
        int manipulateSelection(AttributeManipulator manipulator);
    }
}
