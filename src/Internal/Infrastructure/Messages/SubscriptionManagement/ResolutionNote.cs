/*
 * Holds a choice with exactly one possible selection, a ResolutionFieldException, and exposes it
 * to the codec through selection lookup, visiting and manipulation. A new or reset instance has no
 * selection (id -1), so accessSelection and manipulateSelection return -1 until makeSelection(0)
 * or makeFieldException has run. makeFieldException resets first, then allocates the payload and
 * records its id, so the selection id and the non-null field change together.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolutionNote : IEncodableChoice
    {
        /// <summary>
        /// Puts the object back into the unselected state; the constructor and Reset both call it,
        /// so they give the same starting point.
        /// </summary>
        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;

            d_fieldException = null;
        }

        public ResolutionNote()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolutionNote();
        }

        public void Reset()
        {
            init();
        }
        #endregion


        #region attribute members
        /// <summary>
        /// Maps a selection id to its metadata. Id 0 yields the single array entry, and any other
        /// id, including the undefined -1, yields null.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_FIELDEXCEPTION:
                    return ResolutionNote.SELECTION_INFO_ARRAY[SELECTION_INDEX_FIELDEXCEPTION];

                default:
                    return null;
            }
        }

        /// <summary>
        /// Hands the current payload to the manipulator and returns 0. With nothing selected it
        /// returns -1 without calling the manipulator. The field is not reassigned from the call,
        /// so it keeps the same reference.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_FIELDEXCEPTION:
                        manip.manipulateAttribute(d_fieldException,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_FIELDEXCEPTION]);
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_FIELDEXCEPTION:
                        visitor.visitAttribute(d_fieldException,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_FIELDEXCEPTION]);
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Switches to the requested selection and discards any previous payload. An unknown id
        /// returns -1 before Reset is reached, so the current state stays as it was.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_FIELDEXCEPTION:
                    makeFieldException();
                    break;

                default:
                    return -1;
            }
            return 0;
        }
        #endregion


        public void makeFieldException()
        {
            Reset();
            d_fieldException = new ResolutionFieldException();
            d_selectionId = SELECTION_ID_FIELDEXCEPTION;
        }

        #region accessors
        /// <summary>
        /// Returns null rather than a stale object when the field-exception option is not selected.
        /// </summary>
        public ResolutionFieldException fieldException()
        {
            return (isFieldException() ? d_fieldException : null);
        }

        public bool isFieldException()
        {
            return d_selectionId == SELECTION_ID_FIELDEXCEPTION;
        }

        public int selectionId()
        {
            return d_selectionId;
        }
        #endregion


        #region constants
        public const int NUM_SELECTIONS = 1;

        /// <summary>
        /// Each id constant and its index constant must stay aligned with the array order, because
        /// every switch case reads the array at the index paired with the id.
        /// </summary>
        private const int SELECTION_INDEX_FIELDEXCEPTION = 0;

        /// <summary>
        /// -1 marks no selection and has no entry in SELECTION_INFO_ARRAY.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_FIELDEXCEPTION = 0;
        #endregion

        #region data members
        private ResolutionFieldException d_fieldException;
        private int d_selectionId;
        #endregion

        #region static members

        public const String CLASS_NAME = "ResolutionNote";
        /// <summary>
        /// The single entry carries SELECTION_ID_FIELDEXCEPTION and the name fieldException, and
        /// sits at SELECTION_INDEX_FIELDEXCEPTION.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
            new AttributeInfo(SELECTION_ID_FIELDEXCEPTION, 0, "fieldException", false)
        };

        #endregion
    }
}
