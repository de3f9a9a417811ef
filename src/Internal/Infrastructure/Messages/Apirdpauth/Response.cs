/*
 * Represents one of three outcomes, an Error, an AuthorizeResponse or a DeauthorizeResponse, as an
 * IEncodableChoice. The private selectionId starts at -1. MakeErrorResponse, MakeAuthorizeResponse
 * or MakeDeauthorizeResponse, called directly or through makeSelection, resets the object, records
 * the branch and creates an empty payload. accessSelection and manipulateSelection then work on
 * that branch alone and throw InvalidOperationException while none is chosen.
 */
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    internal sealed class Response : IEncodableChoice
    {

        public Response()
        {
            Init();
        }

        /// <summary>
        /// Matches the three selection IDs and the three entries of SELECTION_INFO_ARRAY.
        /// </summary>
        public const int NUM_SELECTIONS = 3;

        /// <summary>
        /// Marks an undefined branch; all three Is methods return false while selectionId holds
        /// this value.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        /// <summary>
        /// IDs 0, 1 and 2 equal their SELECTION_INDEX values, so the array order must stay
        /// errorResponse, authorizeResponse, deauthorizeResponse.
        /// </summary>
        private const int SELECTION_ID_ERRORRESPONSE = 0;
        private const int SELECTION_ID_AUTHORIZERESPONSE = 1;
        private const int SELECTION_ID_DEAUTHORIZERESPONSE = 2;

        private const int SELECTION_INDEX_ERRORRESPONSE = 0;
        private const int SELECTION_INDEX_AUTHORIZERESPONSE = 1;
        private const int SELECTION_INDEX_DEAUTHORIZERESPONSE = 2;

        /// <summary>
        /// Only Init and the three Make methods write this field.
        /// </summary>
        private int selectionId;

        /// <summary>
        /// Uses the Error sequence type. MakeErrorResponse installs a default Error with an empty
        /// message and id, code 0 and retryable false.
        /// </summary>
        public Error errorResponse
        {
            get;
            set;
        }

        public AuthorizeResponse authorizeResponse
        {
            get;
            set;
        }

        public DeauthorizeResponse deauthorizeResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Get a human-readable description of this object.
        /// </summary>
        public override string ToString()
        {
            // Prints all three branches, and the two unselected ones are null and appear empty. An
            // error response, for example, gives "Response = {errorResponse: Error = {...},
            // authorizeResponse: , deauthorizeResponse: }".
            StringBuilder builder = new StringBuilder();
            builder.Append("Response = {");
            builder.Append(string.Format("errorResponse: {0}, ", errorResponse));
            builder.Append(string.Format("authorizeResponse: {0}, ", authorizeResponse));
            builder.Append(string.Format("deauthorizeResponse: {0}", deauthorizeResponse));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Clears the selection and all three payload references; every Make method goes through
        /// this via Reset before choosing a branch.
        /// </summary>
        private void Init()
        {
            selectionId = SELECTION_ID_UNDEFINED;
            errorResponse = null;
            authorizeResponse = null;
            deauthorizeResponse = null;
        }

        /// <summary>
        /// The selections of this Choice.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
			new AttributeInfo(SELECTION_ID_ERRORRESPONSE,
			                          0,
			                          "errorResponse",
			                          false),
			new AttributeInfo(SELECTION_ID_AUTHORIZERESPONSE,
			                          0,
			                          "authorizeResponse",
			                          false),
			new AttributeInfo(SELECTION_ID_DEAUTHORIZERESPONSE,
			                          0,
			                          "deauthorizeResponse",
			                          false),
		};

        /// <summary>
        /// Returns a new undefined Response; nothing is copied from this one.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Response();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Resolves IDs 0 to 2 regardless of the current branch; any other ID throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableChoice.lookupSelectionInfo(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_ERRORRESPONSE:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERRORRESPONSE];
                    }
                case SELECTION_ID_AUTHORIZERESPONSE:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZERESPONSE];
                    }
                case SELECTION_ID_DEAUTHORIZERESPONSE:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZERESPONSE];
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
        }

        int IEncodableChoice.selectionId()
        {
            return this.selectionId;
        }

        /// <summary>
        /// Dispatches to the Make method for the ID and drops the returned payload, which is then
        /// reached through its property. An unknown ID throws before Reset runs, so the current
        /// branch survives.
        /// </summary>
        int IEncodableChoice.makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_ERRORRESPONSE:
                    {
                        MakeErrorResponse();
                        break;
                    }
                case SELECTION_ID_AUTHORIZERESPONSE:
                    {
                        MakeAuthorizeResponse();
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZERESPONSE:
                    {
                        MakeDeauthorizeResponse();
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
            return 0;
        }

        /// <summary>
        /// After Reset nulls all branches, this selects ID 0 and stores a fresh default Error. It
        /// returns that same instance so the caller can fill in message, code, id and retryable.
        /// </summary>
        public Error MakeErrorResponse()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_ERRORRESPONSE;
            errorResponse = new Error();

            return errorResponse;
        }

        public bool IsErrorResponse()
        {
            return selectionId == SELECTION_ID_ERRORRESPONSE;
        }

        /// <summary>
        /// Follows the same pattern for ID 1: any error or deauthorize payload is discarded first.
        /// </summary>
        public AuthorizeResponse MakeAuthorizeResponse()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_AUTHORIZERESPONSE;
            authorizeResponse = new AuthorizeResponse();

            return authorizeResponse;
        }

        public bool IsAuthorizeResponse()
        {
            return selectionId == SELECTION_ID_AUTHORIZERESPONSE;
        }

        /// <summary>
        /// Follows the same pattern for ID 2.
        /// </summary>
        public DeauthorizeResponse MakeDeauthorizeResponse()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_DEAUTHORIZERESPONSE;
            deauthorizeResponse = new DeauthorizeResponse();

            return deauthorizeResponse;
        }

        public bool IsDeauthorizeResponse()
        {
            return selectionId == SELECTION_ID_DEAUTHORIZERESPONSE;
        }

        /// <summary>
        /// Visits only the active payload with its AttributeInfo. Returns 0, or throws
        /// InvalidOperationException when selectionId is -1.
        /// </summary>
        int IEncodableChoice.accessSelection(AttributeVisitor visitor)
        {
            switch (selectionId)
            {
                case SELECTION_ID_ERRORRESPONSE:
                    {
                        visitor.visitAttribute(errorResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_ERRORRESPONSE]);
                        break;
                    }
                case SELECTION_ID_AUTHORIZERESPONSE:
                    {
                        visitor.visitAttribute(authorizeResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZERESPONSE]);
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZERESPONSE:
                    {
                        visitor.visitAttribute(deauthorizeResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZERESPONSE]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is not stored, so the payload created by the Make method
        /// remains and only changes made inside it persist. This differs from Error, whose
        /// manipulate methods assign their results back.
        /// </summary>
        int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator)
        {
            switch (selectionId)
            {
                case SELECTION_ID_ERRORRESPONSE:
                    {
                        manipulator.manipulateAttribute(errorResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_ERRORRESPONSE]);
                        break;
                    }
                case SELECTION_ID_AUTHORIZERESPONSE:
                    {
                        manipulator.manipulateAttribute(authorizeResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHORIZERESPONSE]);
                        break;
                    }
                case SELECTION_ID_DEAUTHORIZERESPONSE:
                    {
                        manipulator.manipulateAttribute(deauthorizeResponse,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_DEAUTHORIZERESPONSE]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }
    }
}
