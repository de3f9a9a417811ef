/*
 * A two-way choice carrying either an ErrorInfo or a list of token strings, with d_selectionId
 * recording which one is live. A codec picks an alternative with makeSelection, which resets the
 * object and creates an empty ErrorInfo or an empty list. manipulateSelection and accessSelection
 * then act on that object. Until a selection is made, the id is -1 and those calls return -1.
 * setToken and setErrorInfo let code fill the response directly, but each one depends on the
 * matching make method having run first.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    internal class CloneTokenResponse : IEncodableChoice
    {
        public const int NUM_SELECTIONS = 2;
        public const int SELECTION_INDEX_ERROR_INFO = 0;
        public const int SELECTION_INDEX_TOKEN = 1;
        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_ERROR_INFO = 0;
        public const int SELECTION_ID_TOKEN = 1;

        /// <summary>
        /// The token entry uses the longer AttributeInfo overload that also names
        /// Schema.Datatype.STRING, matching the string elements of d_token.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY =
        {
            new AttributeInfo(SELECTION_ID_ERROR_INFO, NodeType.CHOICE, "errorInfo"),
            new AttributeInfo(SELECTION_ID_TOKEN, NodeType.CHOICE, "token", false, string.Empty, Schema.Datatype.STRING)
        };

        public const string CLASS_NAME = "CloneTokenResponse";

        ErrorInfo d_errorInfo;
        /// <summary>
        /// Created only by makeToken, and null in every other state.
        /// </summary>
        List<string> d_token;
        int d_selectionId;

        public CloneTokenResponse()
        {
            init();
        }

        // IEncodable members
        public object CreateNewInstance()
        {
            return new CloneTokenResponse();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableNode members
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_ERROR_INFO:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO];
                case SELECTION_ID_TOKEN:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN];
                default:
                    return null;
            }
        }

        /// <summary>
        /// For example, makeSelection(1) leaves an empty list selected and returns 0. An unknown id
        /// returns -1 and changes nothing.
        /// </summary>
        public int makeSelection(int selectionId)
        {//return 0 on success, or -1
            switch (selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                    makeErrorInfo();
                    break;
                case SELECTION_ID_TOKEN:
                    makeToken();
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public void makeErrorInfo()
        {
            Reset();
            d_errorInfo = new ErrorInfo();
            d_selectionId = SELECTION_ID_ERROR_INFO;
        }

        /// <summary>
        /// This is the only place the token list is created, so it must run before setToken.
        /// </summary>
        public void makeToken()
        {
            Reset();
            d_token = new List<string>();
            d_selectionId = SELECTION_ID_TOKEN;
        }

        /// <summary>
        /// The manipulator's return value is not stored, so it works on the ErrorInfo or list
        /// object already held. That object must therefore have been created by the make method.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                    manip.manipulateAttribute(d_errorInfo,
                                              SELECTION_INFO_ARRAY[
                                              SELECTION_INDEX_ERROR_INFO]);
                    break;
                case SELECTION_ID_TOKEN:
                    manip.manipulateAttribute(d_token,
                                              SELECTION_INFO_ARRAY[
                                              SELECTION_INDEX_TOKEN]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        // ACCESSORS
        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Visits only the live alternative; it returns -1 while the selection is undefined.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                    visitor.visitAttribute(d_errorInfo,
                                           SELECTION_INFO_ARRAY[
                                               SELECTION_INDEX_ERROR_INFO]);
                    break;
                case SELECTION_ID_TOKEN:
                    visitor.visitAttribute(d_token,
                                           SELECTION_INFO_ARRAY[
                                               SELECTION_INDEX_TOKEN]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Returns null unless ErrorInfo is the selected alternative.
        /// </summary>
        public ErrorInfo errorInfo()
        {
            if (d_selectionId == SELECTION_ID_ERROR_INFO)
            {
                return d_errorInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns the live list itself, so a caller's changes to it alter this response.
        /// </summary>
        public List<string> token()
        {
            if (d_selectionId == SELECTION_ID_TOKEN)
            {
                return d_token;
            }
            return null;
        }

        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_errorInfo = null;
            d_token = null;
        }

        /// <summary>
        /// These three predicates test d_selectionId. Exactly one of them is true at any time.
        /// </summary>
        public bool isErrorInfoValue()
        {
            return d_selectionId == SELECTION_ID_ERROR_INFO;
        }

        public bool isTokenValue()
        {
            return (SELECTION_ID_TOKEN == d_selectionId);
        }

        public bool isUndefinedValue()
        {
            return (SELECTION_ID_UNDEFINED == d_selectionId);
        }

        /// <summary>
        /// Clears the list and then copies, so the contents are replaced rather than appended: a
        /// list holding "a" becomes "b","c" after setToken with "b","c". If makeToken has not run,
        /// d_token is null and Clear throws NullReferenceException. A null tokenList makes AddRange
        /// throw ArgumentNullException.
        /// </summary>
        internal void setToken(IList<string> tokenList)
        {
            d_token.Clear();
            d_token.AddRange(tokenList);
        }

        /// <summary>
        /// Stores the reference only and does not change d_selectionId, so errorInfo() returns it
        /// only once makeErrorInfo has selected that alternative.
        /// </summary>
        internal void setErrorInfo(ErrorInfo errInfo)
        {
            d_errorInfo = errInfo;
        }
    }
}
