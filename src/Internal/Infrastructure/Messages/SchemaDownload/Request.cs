/*
 * Models a request that holds one of two branches, a DownloadRequest or a ResolveRequest, as an
 * encodable choice. d_selectionId records which branch is active. Every accessor, visitor call and
 * manipulator call switches on it, so only the active branch's object is exposed. Choosing a
 * branch through makeSelection or a make method first clears both branches, then creates a new
 * object for the chosen one. A new or reset Request has no branch, so accessSelection and
 * manipulateSelection return -1 until a selection is made.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    internal class Request : IEncodableChoice
    {
        /// <summary>
        /// An instance field, so each Request builds its own pair of entries. Positions match the
        /// selection ids, with download at 0 and resolve at 1.
        /// </summary>
        public AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(SELECTION_ID_DOWNLOAD_REQUEST, Datatype.SEQUENCE, "DownloadRequest"),
            new AttributeInfo(SELECTION_ID_RESOLVE_REQUEST, Datatype.SEQUENCE, "ResolveRequest")
        };

        public Request()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new Request();
        }

        public void Reset()
        {
            init();
        }

        public AttributeInfo lookupSelectionInfo(System.Int32 selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_DOWNLOAD_REQUEST:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_REQUEST];
                case SELECTION_ID_RESOLVE_REQUEST:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_REQUEST];
                default:
                    return null;
            }
        }

        public int selectionId()
        {
            return this.d_selectionId;
        }

        /// <summary>
        /// Returns 0 after switching to the chosen branch. For any other id it returns -1 and
        /// leaves the current selection untouched. For example, makeSelection(1) makes a new
        /// ResolveRequest active and downloadRequest() then returns null.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_DOWNLOAD_REQUEST:
                    this.makeDownloadRequest();
                    break;
                case SELECTION_ID_RESOLVE_REQUEST:
                    this.makeResolveRequest();
                    break;
                default:
                    // Error
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// With no selection, as after construction or Reset, this returns -1 and calls no visitor.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_DOWNLOAD_REQUEST:
                    visitor.visitAttribute(d_downloadRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_REQUEST]);
                    break;
                case SELECTION_ID_RESOLVE_REQUEST:
                    visitor.visitAttribute(d_resolveRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_REQUEST]);
                    break;
                default:
                    // Error
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Like accessSelection, this returns -1 without calling the manipulator when no branch is
        /// selected.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manipulator)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_DOWNLOAD_REQUEST:
                    manipulator.manipulateAttribute(this.d_downloadRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_REQUEST]);
                    break;
                case SELECTION_ID_RESOLVE_REQUEST:
                    manipulator.manipulateAttribute(this.d_resolveRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_REQUEST]);
                    break;
                default:
                    // Error
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Reset must run first because it sets the selection to undefined and drops both branch
        /// objects, so the id is assigned last. Any earlier DownloadRequest is discarded, not
        /// reused.
        /// </summary>
        public void makeDownloadRequest()
        {
            Reset();
            d_downloadRequest = new DownloadRequest();
            d_selectionId = SELECTION_ID_DOWNLOAD_REQUEST;
        }

        public void makeResolveRequest()
        {
            Reset();
            d_resolveRequest = new ResolveRequest();
            d_selectionId = SELECTION_ID_RESOLVE_REQUEST;
        }

        // SELECTION OPERATIONS
        public DownloadRequest downloadRequest()
        {
            // Returns null unless this branch is the active one.
            if (d_selectionId == SELECTION_ID_DOWNLOAD_REQUEST)
            {
                return d_downloadRequest;
            }
            return null;
        }

        public ResolveRequest resolveRequest()
        {
            if (d_selectionId == SELECTION_ID_RESOLVE_REQUEST)
            {
                return d_resolveRequest;
            }
            return null;
        }

        public bool isDownloadRequest()
        {
            return d_selectionId == SELECTION_ID_DOWNLOAD_REQUEST;
        }

        public bool isResolveRequest()
        {
            return (SELECTION_ID_RESOLVE_REQUEST == d_selectionId);
        }

        public const string CLASS_NAME = "Request";// CLASS_NAME
        public const int NUM_SELECTIONS = 2;

        /// <summary>
        /// Held by d_selectionId before any branch is chosen; it matches no case in the switches,
        /// so those paths take their error branch.
        /// </summary>
        public const int SELECTION_ID_UNDEFINED = -1;

        public const int SELECTION_INDEX_DOWNLOAD_REQUEST = 0;

        public const int SELECTION_INDEX_RESOLVE_REQUEST = 1;
        public const int SELECTION_ID_DOWNLOAD_REQUEST = 0;
        public const int SELECTION_ID_RESOLVE_REQUEST = 1;
        /// <summary>
        /// INTERNAL IMPLEMENTATION DETAILS BELOW
        /// </summary>

        private void init()
        {
            // Leaves the object with no selection and no branch objects, the state that both the
            // constructor and each make method start from.
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_downloadRequest = null;
            d_resolveRequest = null;
        }

        private DownloadRequest d_downloadRequest;
        private ResolveRequest d_resolveRequest;
        private int d_selectionId;
    }
}
