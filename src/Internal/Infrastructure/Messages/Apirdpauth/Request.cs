/*
 * Holds one of two requests, an AuthorizeRequest or a DeauthorizeRequest, as an IEncodableChoice.
 * selectionId starts at -1 and is set only when MakeAuthorizeRequest or MakeDeauthorizeRequest
 * runs, either called directly or through makeSelection. Each of those first resets the object, so
 * at most one payload is non-null. The codec gets the active branch from selectionId, reads it
 * with accessSelection and fills it with manipulateSelection; the last two throw if nothing has
 * been selected.
 */
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    internal sealed class Request : IEncodableChoice
    {

        public Request()
        {
            Init();
        }
        public const int NUM_SELECTIONS = 2;

        /// <summary>
        /// Marks an undefined selection; on a new or reset Request both Is methods return false.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_AUTHORIZEREQUEST = 0;
        private const int SELECTION_ID_DEAUTHORIZEREQUEST = 1;

        /// <summary>
        /// Indexes into SELECTION_INFO_ARRAY. Each equals its selection ID, so the array order must
        /// follow the IDs.
        /// </summary>
        private const int SELECTION_INDEX_AUTHORIZEREQUEST = 0;
        private const int SELECTION_INDEX_DEAUTHORIZEREQUEST = 1;

        private int selectionId;

        public AuthorizeRequest authorizeRequest
        {
            get;
            set;
        }

        public DeauthorizeRequest deauthorizeRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Get a human-readable description of this object.
        /// </summary>
        public override string ToString()
        {
            // Shows both branches. The unselected one is null and prints as empty, so an authorize
            // request ends with "deauthorizeRequest: }".
            StringBuilder builder = new StringBuilder();
            builder.Append("Request = {");
            builder.Append(string.Format("authorizeRequest: {0}, ", authorizeRequest));
            builder.Append(string.Format("deauthorizeRequest: {0}", deauthorizeRequest));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Shared by the constructor, Reset and both Make methods to clear the selection and both
        /// payloads.
        /// </summary>
        private void Init()
        {
            selectionId = SELECTION_ID_UNDEFINED;
            authorizeRequest = null;
            deauthorizeRequest = null;
        }

        /// <summary>
        /// The selections of this Choice.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
			new AttributeInfo(SELECTION_ID_AUTHORIZEREQUEST,
			                          0,
			                          "authorizeRequest",
			                          false),
			new AttributeInfo(SELECTION_ID_DEAUTHORIZEREQUEST,
			                          0,
			                          "deauthorizeRequest",
			                          false),
		};

        object IEncodable.CreateNewInstance()
        {
            return new Request();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Resolves only IDs 0 and 1, whatever the current selection; any other ID throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableChoice.lookupSelectionInfo(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_AUTHORIZEREQUEST:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZEREQUEST];
                    }
                case SELECTION_ID_DEAUTHORIZEREQUEST:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZEREQUEST];
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
        }

        /// <summary>
        /// Returns -1 when no branch is chosen, otherwise 0 or 1.
        /// </summary>
        int IEncodableChoice.selectionId()
        {
            return this.selectionId;
        }

        /// <summary>
        /// Creates the payload for the given ID but discards the returned object, which is reached
        /// afterwards through authorizeRequest or deauthorizeRequest. An unknown ID throws without
        /// touching the current state.
        /// </summary>
        int IEncodableChoice.makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_AUTHORIZEREQUEST:
                    {
                        MakeAuthorizeRequest();
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZEREQUEST:
                    {
                        MakeDeauthorizeRequest();
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
            return 0;
        }

        /// <summary>
        /// Calling this on an object that held a DeauthorizeRequest drops it. Reset nulls both
        /// fields, then selectionId becomes 0 and a new empty AuthorizeRequest is stored and
        /// returned.
        /// </summary>
        public AuthorizeRequest MakeAuthorizeRequest()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_AUTHORIZEREQUEST;
            authorizeRequest = new AuthorizeRequest();

            return authorizeRequest;
        }

        public bool IsAuthorizeRequest()
        {
            return selectionId == SELECTION_ID_AUTHORIZEREQUEST;
        }

        /// <summary>
        /// Mirrors MakeAuthorizeRequest for ID 1; any existing authorizeRequest is discarded.
        /// </summary>
        public DeauthorizeRequest MakeDeauthorizeRequest()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_DEAUTHORIZEREQUEST;
            deauthorizeRequest = new DeauthorizeRequest();

            return deauthorizeRequest;
        }

        public bool IsDeauthorizeRequest()
        {
            return selectionId == SELECTION_ID_DEAUTHORIZEREQUEST;
        }

        /// <summary>
        /// Visits only the selected payload; an undefined selection throws
        /// InvalidOperationException rather than visiting nothing.
        /// </summary>
        int IEncodableChoice.accessSelection(AttributeVisitor visitor)
        {
            switch (selectionId)
            {
                case SELECTION_ID_AUTHORIZEREQUEST:
                    {
                        visitor.visitAttribute(authorizeRequest,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZEREQUEST]);
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZEREQUEST:
                    {
                        visitor.visitAttribute(deauthorizeRequest,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZEREQUEST]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }

        /// <summary>
        /// The manipulator's result is not assigned back. The payload object created by the Make
        /// method stays in place, and only in-place changes to it persist.
        /// </summary>
        int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator)
        {
            switch (selectionId)
            {
                case SELECTION_ID_AUTHORIZEREQUEST:
                    {
                        manipulator.manipulateAttribute(authorizeRequest,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZEREQUEST]);
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZEREQUEST:
                    {
                        manipulator.manipulateAttribute(deauthorizeRequest,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZEREQUEST]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }
    }
}
