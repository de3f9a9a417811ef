/*
 * Holds either a ResolveSuccess or an Error and reports the active option to the codec; when set
 * through makeResolveSuccess, makeError or makeSelection, it never holds both. Each make method
 * resets first, which nulls both payloads and clears the selection id, then allocates the chosen
 * payload and records its id. The codec hooks dispatch on d_selectionId: with no selection (-1),
 * accessSelection and manipulateSelection return -1, and with a selection they pass only that
 * payload. The typed accessors return null for the option that is not active.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolutionResultChoice : IEncodableChoice
    {
        /// <summary>
        /// Clears both payloads, so switching options does not leave the other one behind.
        /// </summary>
        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;

            d_resolveSuccess = null;
            d_error = null;
        }

        public ResolutionResultChoice()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolutionResultChoice();
        }

        public void Reset()
        {
            init();
        }
        #endregion


        #region attribute members
        /// <summary>
        /// Ids 0 and 1 map to their entries; -1 and every other id give null.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_RESOLVESUCCESS:
                    return ResolutionResultChoice.SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVESUCCESS];
                case SELECTION_ID_ERROR:
                    return ResolutionResultChoice.SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR];

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the active payload is passed. For example, after makeError the manipulator receives
        /// d_error with the error entry, and the method returns 0.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_RESOLVESUCCESS:
                        manip.manipulateAttribute(d_resolveSuccess,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVESUCCESS]);
                    break;
                case SELECTION_ID_ERROR:
                        manip.manipulateAttribute(d_error,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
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
                case SELECTION_ID_RESOLVESUCCESS:
                        visitor.visitAttribute(d_resolveSuccess,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVESUCCESS]);
                    break;
                case SELECTION_ID_ERROR:
                        visitor.visitAttribute(d_error,
                                        SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Example: makeSelection(1) runs makeError and returns 0. makeSelection(2) returns -1 and
        /// keeps the current selection and payload.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_RESOLVESUCCESS:
                    makeResolveSuccess();
                    break;
                case SELECTION_ID_ERROR:
                    makeError();
                    break;

                default:
                    return -1;
            }
            return 0;
        }
        #endregion


        /// <summary>
        /// Reset drops any earlier Error before the new ResolveSuccess is created.
        /// </summary>
        public void makeResolveSuccess()
        {
            Reset();
            d_resolveSuccess = new ResolveSuccess();
            d_selectionId = SELECTION_ID_RESOLVESUCCESS;
        }

        #region accessors
        public ResolveSuccess resolveSuccess()
        {
            return (isResolveSuccess() ? d_resolveSuccess : null);
        }

        public bool isResolveSuccess()
        {
            return d_selectionId == SELECTION_ID_RESOLVESUCCESS;
        }
        /// <summary>
        /// Follows the same steps as makeResolveSuccess: reset, allocate a new Error, then set the
        /// id.
        /// </summary>
        public void makeError()
        {
            Reset();
            d_error = new Error();
            d_selectionId = SELECTION_ID_ERROR;
        }

        /// <summary>
        /// A stored Error is returned only while the error option is selected.
        /// </summary>
        public Error error()
        {
            return (isError() ? d_error : null);
        }

        public bool isError()
        {
            return SELECTION_ID_ERROR == d_selectionId;
        }

        public int selectionId()
        {
            return d_selectionId;
        }
        #endregion


        #region constants
        public const int NUM_SELECTIONS = 2;

        private const int SELECTION_INDEX_RESOLVESUCCESS = 0;
        private const int SELECTION_INDEX_ERROR = 1;

        /// <summary>
        /// No switch statement has a case for -1, so the undefined id never indexes
        /// SELECTION_INFO_ARRAY.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_RESOLVESUCCESS = 0;
        private const int SELECTION_ID_ERROR = 1;
        #endregion

        #region data members
        private ResolveSuccess d_resolveSuccess;
        private Error d_error;
        private int d_selectionId;
        #endregion

        #region static members

        public const String CLASS_NAME = "ResolutionResultChoice";
        /// <summary>
        /// Entries are in selection-index order, resolveSuccess at 0 and error at 1, matching both
        /// id constants.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
            new AttributeInfo(SELECTION_ID_RESOLVESUCCESS, 0, "resolveSuccess", false),
            new AttributeInfo(SELECTION_ID_ERROR, 0, "error", false)
        };

        #endregion
    }
}
