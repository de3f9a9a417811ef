/*
 * Holds data records that a codec reads and fills one field at a time. ErrorInfo,
 * GenerateTokenRequest and LogonInfo are sequences: every field is paired with an AttributeInfo
 * entry from a static table, handed to an AttributeVisitor for reading and to an
 * AttributeManipulator for writing. GenerateTokenResponse and Request are choices: a selection id
 * records which single branch field is live. The make methods reset the object and create that
 * branch, and the access and manipulate calls dispatch on the current id, returning -1 while it is
 * undefined. A caller therefore picks a branch with makeSelection before manipulating a choice,
 * while sequences can be visited or manipulated right after construction or Reset.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    using System;
    using System.Collections.Generic;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Datatype = Schema.Datatype;

    /// <summary>
    /// Common service error info
    /// </summary>
    internal sealed class ErrorInfo : IEncodableSequence
    {

        /// <summary>
        /// The five fields of the error record; they are changed only by the setters, the
        /// manipulator methods and init, which the constructor and Reset both call.
        /// </summary>
        private int d_code;
        private string d_source;
        private string d_category;
        private string d_message;
        private string d_subcategory;

        /// <summary>
        /// Per-field metadata giving each field's id, datatype and name. Methods fetch entries
        /// through the ATTRIBUTE_INDEX constants, so the array order must stay code, source,
        /// category, message, subcategory to match indexes 0 to 4. NUM_ATTRIBUTES must also stay
        /// equal to the array length of 5.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(
                ATTRIBUTE_ID_CODE,
                Datatype.INT32,
                "code", // "code"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_SOURCE,
                Datatype.STRING,
                "source", // "source"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_CATEGORY,
                Datatype.STRING,
                "category", // "category"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_MESSAGE,
                Datatype.STRING,
                "message", // "message"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_SUBCATEGORY,
                Datatype.STRING,
                "subcategory", // "subcategory"
                false, null, null)
        };
        //The number of attributes
        public const int NUM_ATTRIBUTES = 5;
        //Attribute index to be used in ATTRIBUTE_INFO_ARRAY.
        public const int ATTRIBUTE_INDEX_CODE = 0;
        public const int ATTRIBUTE_INDEX_SOURCE = 1;
        public const int ATTRIBUTE_INDEX_CATEGORY = 2;
        public const int ATTRIBUTE_INDEX_MESSAGE = 3;
        public const int ATTRIBUTE_INDEX_SUBCATEGORY = 4;
        /// <summary>
        /// Ids are what callers pass to LookupAttributeInfo, AccessAttribute and
        /// ManipulateAttribute. Each method maps an id to an index through its own switch, so the
        /// two sets of constants may differ as long as every case pairs them correctly.
        /// </summary>
        public const int ATTRIBUTE_ID_CODE = 0;
        public const int ATTRIBUTE_ID_SOURCE = 1;
        public const int ATTRIBUTE_ID_CATEGORY = 2;
        public const int ATTRIBUTE_ID_MESSAGE = 3;
        public const int ATTRIBUTE_ID_SUBCATEGORY = 4;
        public const String CLASS_NAME = "ErrorInfo";

        /// <summary>
        /// Returns the metadata entry for an id, or null for any id outside 0 to 4. For example, id
        /// 7 yields null here, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for the same id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_SOURCE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
                case ATTRIBUTE_ID_CODE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
                case ATTRIBUTE_ID_CATEGORY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
                case ATTRIBUTE_ID_MESSAGE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
                case ATTRIBUTE_ID_SUBCATEGORY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
                default: return null;
            } // switch
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ErrorInfo()
        {
            // The constructor and Reset share init, so a new object and a reset one start with
            // identical values.
            init();
        }

        /// <summary>
        /// Create instance of this
        /// </summary>
        /// <returns>new instance of this</returns>
        public object CreateNewInstance()
        {
            // Builds a fresh default object rather than a copy, so none of this instance's field
            // values carry over.
            return new ErrorInfo();
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Manipulate the attributes
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Each field goes to the manipulator and is replaced by what it returns, in the order
            // source, code, category, message, subcategory. If the manipulator throws partway, the
            // fields already handled keep their new values and the rest keep their old ones.
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            // The result is 0 whatever the manipulator did; a failure inside it can only reach the
            // caller as an exception.
            return 0;
        }

        /// <summary>
        /// Manipulate the specified attribute
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            // Handles one field chosen by id and leaves the others untouched. Any id other than 0
            // to 4 throws ArgumentException before a field is read or written.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                {
                    d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                }
                case ATTRIBUTE_ID_CODE:
                {
                    d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;
                }
                case ATTRIBUTE_ID_CATEGORY:
                {
                    d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    break;
                }
                case ATTRIBUTE_ID_MESSAGE:
                {
                    d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    break;
                }
                case ATTRIBUTE_ID_SUBCATEGORY:
                {
                    d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Set the value for the Source
        /// </summary>
        /// <param name="source">Value for source</param>
        public void setSource(String source)
        {
            d_source = source;
        }

        /// <summary>
        /// Set the value for the Code
        /// </summary>
        /// <param name="code">Value for code</param>
        public void setCode(int code)
        {
            d_code = code;
        }

        /// <summary>
        /// Set the value for the Category
        /// </summary>
        /// <param name="category">Value for category</param>
        public void setCategory(String category)
        {
            d_category = category;
        }

        /// <summary>
        /// Set the value for the Message
        /// </summary>
        /// <param name="message">Value for message</param>
        public void setMessage(String message)
        {
            d_message = message;
        }

        /// <summary>
        /// Set the value for the Subcategory
        /// </summary>
        /// <param name="subcategory">Value for subcategory</param>
        public void setSubcategory(String subcategory)
        {
            d_subcategory = subcategory;
        }

        /// <summary>
        /// Access the specified attribute
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Hands one field's current value and its metadata to the visitor without changing the
            // field. For example, id 3 passes d_message together with ATTRIBUTE_INFO_ARRAY[3].
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                {
                    visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                }
                case ATTRIBUTE_ID_CODE:
                {
                    visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;
                }
                case ATTRIBUTE_ID_CATEGORY:
                {
                    visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    break;
                }
                case ATTRIBUTE_ID_MESSAGE:
                {
                    visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    break;
                }
                case ATTRIBUTE_ID_SUBCATEGORY:
                {
                    visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Access the attributes
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five fields unconditionally, including subcategory when it is null, in
            // the same order ManipulateAttributes uses.
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            return 0;
        }

        public String source()
        {
            return d_source;
        }

        public int code()
        {
            return d_code;
        }

        public String category()
        {
            return d_category;
        }

        public String message()
        {
            return d_message;
        }

        public String subcategory()
        {
            return d_subcategory;
        }

        private void init()
        {
            // source, category and message start as empty strings and code starts at 0. Only
            // subcategory starts as null, so a fresh or reset object passes null to the visitor
            // for that one field.
            d_source = "";
            d_code = 0;
            d_category = "";
            d_message = "";
            d_subcategory = null;
        }
    } // ErrorInfo

    /// <summary>
    /// Implementing class for generateToken request message
    /// </summary>
    internal sealed class GenerateTokenRequest : IEncodableSequence
    {

        /// <summary>
        /// Two plain strings plus three nested parts. The user and app records start null and only
        /// get a value through their setters. The address list starts as a new empty list.
        /// </summary>
        private string d_ipAddress;
        private UserInfo d_userInfo;
        private AppInfo d_appInfo;
        private List<AddressInfo> d_addressInfo;
        private string d_userSpecifiedAddress;

        /// <summary>
        /// The addressInfo entry passes an AddressInfo instance and a second SEQUENCE datatype in
        /// the last two places, where the other entries pass null. This matches the list overloads
        /// visitAttribute&lt;AddressInfo&gt; and manipulateAttribute&lt;AddressInfo&gt; used for
        /// that field. That AddressInfo instance is built once, when the static array is first
        /// initialised.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(
                ATTRIBUTE_ID_IP_ADDRESS,
                Datatype.STRING,
                "ipAddress", // "ipAddress"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_USER_INFO,
                Datatype.SEQUENCE,
                "userInfo", // "userInfo"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_APP_INFO,
                Datatype.SEQUENCE,
                "appInfo", // "appInfo"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_ADDRESS_INFO,
                Datatype.SEQUENCE,
                "addressInfo", // "addressInfo"
                false,
                new AddressInfo(),
                Datatype.SEQUENCE),

            new AttributeInfo(
                ATTRIBUTE_ID_USER_SPECIFIED_ADDRESS,
                Datatype.STRING,
                "userSpecifiedAddress", // "userSpecifiedAddress"
                false, null, null)
        };
        //The number of attributes
        public const int NUM_ATTRIBUTES = 5;
        //Attribute index to be used in ATTRIBUTE_INFO_ARRAY.
        public const int ATTRIBUTE_INDEX_IP_ADDRESS = 0;
        public const int ATTRIBUTE_INDEX_USER_INFO = 1;
        public const int ATTRIBUTE_INDEX_APP_INFO = 2;
        public const int ATTRIBUTE_INDEX_ADDRESS_INFO = 3;
        public const int ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS = 4;
        /// <summary>
        /// These ids are what the switch statements below accept. They equal the indexes here, but
        /// each case maps id to index explicitly.
        /// </summary>
        public const int ATTRIBUTE_ID_IP_ADDRESS = 0;
        public const int ATTRIBUTE_ID_USER_INFO = 1;
        public const int ATTRIBUTE_ID_APP_INFO = 2;
        public const int ATTRIBUTE_ID_ADDRESS_INFO = 3;
        public const int ATTRIBUTE_ID_USER_SPECIFIED_ADDRESS = 4;
        public const String CLASS_NAME = "GenerateTokenRequest";

        /// <summary>
        /// Resolves ids 0 to 4 to their metadata entry; every other id yields null rather than an
        /// exception.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_IP_ADDRESS: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS];
                case ATTRIBUTE_ID_USER_INFO: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO];
                case ATTRIBUTE_ID_APP_INFO: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO];
                case ATTRIBUTE_ID_ADDRESS_INFO: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_INFO];
                case ATTRIBUTE_ID_USER_SPECIFIED_ADDRESS: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS];
                default: return null;
            } // switch
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GenerateTokenRequest()
        {
            init();
        }

        /// <summary>
        /// Create instance of this
        /// </summary>
        /// <returns>new instance of this</returns>
        public object CreateNewInstance()
        {
            return new GenerateTokenRequest();
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Manipulate the attributes
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The two string fields are replaced by the manipulator's return value. userInfo,
            // appInfo and the address list are passed without assigning a result back, so this
            // object keeps the same references it held before the call.
            d_ipAddress = manip.manipulateAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
            manip.manipulateAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
            manip.manipulateAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
            manip.manipulateAttribute<AddressInfo>(d_addressInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_INFO]);
            d_userSpecifiedAddress = manip.manipulateAttribute(d_userSpecifiedAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS]);
            // Always 0; problems inside the manipulator surface only as exceptions.
            return 0;
        }

        /// <summary>
        /// Manipulate the specified attribute
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            // Same per-field handling as ManipulateAttributes, for one id. An unknown id throws
            // ArgumentException and nothing is modified.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IP_ADDRESS:
                {
                    d_ipAddress = manip.manipulateAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
                    break;
                }
                case ATTRIBUTE_ID_USER_INFO:
                {
                    manip.manipulateAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_APP_INFO:
                {
                    manip.manipulateAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_ADDRESS_INFO:
                {
                    manip.manipulateAttribute<AddressInfo>(d_addressInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_USER_SPECIFIED_ADDRESS:
                {
                    d_userSpecifiedAddress = manip.manipulateAttribute(d_userSpecifiedAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Set the value for the IPAddress
        /// </summary>
        /// <param name="value">Value for ipAddress</param>
        public void setIPAddress(String value)
        {
            d_ipAddress = value;
        }

        /// <summary>
        /// Set the value for the UserInfo
        /// </summary>
        /// <param name="value">Value for userInfo</param>
        public void setUserInfo(UserInfo value)
        {
            d_userInfo = value;
        }

        /// <summary>
        /// Set the value for the AppInfo
        /// </summary>
        /// <param name="value">Value for appInfo</param>
        public void setAppInfo(AppInfo value)
        {
            d_appInfo = value;
        }

        /// <summary>
        /// Set the value for the AddressInfo
        /// </summary>
        /// <param name="value">Value for addressInfo</param>
        public void setAddressInfo(IList<AddressInfo> value)
        {
            // The as-cast stores the caller's own list object when it is a List<AddressInfo>, so
            // later edits by either side are shared. Any other IList implementation, or null,
            // leaves the field null.
            d_addressInfo = value as List<AddressInfo>;
        }

        /// <summary>
        /// Set the value for the UserSpecifiedAddress
        /// </summary>
        /// <param name="value">Value for userSpecifiedAddress</param>
        public void setUserSpecifiedAddress(String value)
        {
            d_userSpecifiedAddress = value;
        }

        /// <summary>
        /// Access the specified attribute
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // The field goes to the visitor exactly as stored, with no null check. Asking for id 1
            // on a fresh object therefore passes a null userInfo.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IP_ADDRESS:
                {
                    visitor.visitAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
                    break;
                }
                case ATTRIBUTE_ID_USER_INFO:
                {
                    visitor.visitAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_APP_INFO:
                {
                    visitor.visitAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_ADDRESS_INFO:
                {
                    visitor.visitAttribute<AddressInfo>(d_addressInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_INFO]);
                    break;
                }
                case ATTRIBUTE_ID_USER_SPECIFIED_ADDRESS:
                {
                    visitor.visitAttribute(d_userSpecifiedAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Access the attributes
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // ipAddress and userSpecifiedAddress are always visited, even when null, while
            // userInfo, appInfo and addressInfo are skipped when null. After init, for example,
            // the visitor sees an empty string for ipAddress, an empty list for addresses and null
            // for userSpecifiedAddress, and sees no userInfo or appInfo at all.
            visitor.visitAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
            if (d_userInfo != null)
            {
                visitor.visitAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
            }
            if (d_appInfo != null)
            {
                visitor.visitAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
            }
            if (d_addressInfo != null)
            {
                visitor.visitAttribute<AddressInfo>(d_addressInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_INFO]);
            }
            visitor.visitAttribute(d_userSpecifiedAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_SPECIFIED_ADDRESS]);
            return 0;
        }

        public String ipAddress()
        {
            return d_ipAddress;
        }

        public UserInfo userInfo()
        {
            return d_userInfo;
        }

        public AppInfo appInfo()
        {
            return d_appInfo;
        }

        /// <summary>
        /// Returns the stored list itself, so callers can change the addresses in place. After
        /// setAddressInfo was given a non-List value, this returns null.
        /// </summary>
        public IList<AddressInfo> addressInfo()
        {
            return d_addressInfo;
        }

        public String userSpecifiedAddress()
        {
            return d_userSpecifiedAddress;
        }

        private void init()
        {
            // Only the address list gets a new object here; the nested records stay null until a
            // setter assigns them.
            d_ipAddress = "";
            d_userInfo = null;
            d_appInfo = null;
            d_addressInfo = new List<AddressInfo>();
            d_userSpecifiedAddress = null;
        }
    } // GenerateTokenRequest

    internal class GenerateTokenResponse : IEncodableChoice
    {

        /// <summary>
        /// Only one of these two branch fields is meaningful at a time, and d_selectionId says
        /// which. The make methods clear the other branch through Reset.
        /// </summary>
        private ErrorInfo d_errorInfo;

        private String d_token;

        /// <summary>
        /// -1 until a branch is made, 0 for the errorInfo branch, 1 for the token branch.
        /// </summary>
        private int d_selectionId;

        /// <summary>
        /// Selection metadata read through the SELECTION_INDEX constants. Unlike the sequence
        /// tables, these entries use the three-argument AttributeInfo form.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY =
        {
            new AttributeInfo(
                SELECTION_ID_ERROR_INFO,
                Datatype.SEQUENCE,
                "errorInfo"), // "errorInfo"

            new AttributeInfo(
                SELECTION_ID_TOKEN,
                Datatype.STRING,
                "token") // "token"
        };

        // Number of selections
        public const int NUM_SELECTIONS = 2;

        // Selection index to be used in SELECTION_INFO_ARRAY.
        public const int SELECTION_INDEX_ERROR_INFO = 0;
        public const int SELECTION_INDEX_TOKEN = 1;

        // Selection Id
        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_ERROR_INFO = 0;
        public const int SELECTION_ID_TOKEN = 1;
        public const String CLASS_NAME = "GenerateTokenResponse";

        /// <summary>
        /// Constructor
        /// </summary>
        public GenerateTokenResponse()
        {
            init();
        }

        /// <summary>
        /// Create instance of this
        /// </summary>
        /// <returns>new instance of this</returns>
        public object CreateNewInstance()
        {
            return new GenerateTokenResponse();
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Maps ids 0 and 1 to their entries; any other id, including SELECTION_ID_UNDEFINED, falls
        /// out of the switch and yields null.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_ERROR_INFO: return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO];
                case SELECTION_ID_TOKEN: return SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN];
            } // switch

            return null;
        }
        
        /// <summary>
        /// Dispatches a numeric id to the matching make method. For an unknown id such as 5 it
        /// returns -1 before any Reset, so the current branch and its data stay as they were.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                {
                    makeErrorInfo();
                    break;
                }
                case SELECTION_ID_TOKEN:
                {
                    makeToken();
                    break;
                }
                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }
        
        public void makeErrorInfo() {
            // Reset first sets the selection to undefined and nulls both branches, so switching
            // from token to errorInfo discards the old token. A new default ErrorInfo then becomes
            // the live branch, and 0 equals SELECTION_ID_ERROR_INFO.
            Reset();
            d_errorInfo = new ErrorInfo();
            d_selectionId = 0;
        }

        public void makeToken() {
            // After Reset the token is set to an empty string, so token() returns "" rather than
            // null right after this call. 1 equals SELECTION_ID_TOKEN.
            Reset();
            d_token = "";
            d_selectionId = 1;
        }

        /// <summary>
        /// Acts on whichever branch is live. While the selection is undefined (-1) it returns -1
        /// without calling the manipulator, so makeSelection must run first. The ErrorInfo object
        /// is passed without reassignment, while the token string is replaced by the manipulator's
        /// result.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                {
                    manip.manipulateAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
                    break;
                }
                case SELECTION_ID_TOKEN:
                {
                    d_token = manip.manipulateAttribute(d_token, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN]);
                    break;
                }
                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Passes the live branch to the visitor. An undefined selection returns -1 and the visitor
        /// is never called.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor) {
            switch (d_selectionId)
            {
                case SELECTION_ID_ERROR_INFO:
                {
                    visitor.visitAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
                    break;
                }
                case SELECTION_ID_TOKEN:
                {
                    visitor.visitAttribute(d_token, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN]);
                    break;
                }

                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }

        public ErrorInfo errorInfo()
        {
            // Returns null, not the stored object, whenever the token branch or no branch is
            // selected.
            return d_selectionId == SELECTION_ID_ERROR_INFO ? d_errorInfo : null;
        }

        public String token()
        {
            // For example, after makeErrorInfo this returns null even if setToken stored a string
            // earlier.
            return d_selectionId == SELECTION_ID_TOKEN ? d_token : null;
        }

        /// <summary>
        /// Public here, unlike in the sequence classes, so calling it directly has the same effect
        /// as Reset.
        /// </summary>
        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_errorInfo = null;
            d_token = null;
        }

        public bool isErrorInfoValue()
        {
            return d_selectionId == SELECTION_ID_ERROR_INFO;
        }

        public bool isTokenValue()
        {
            return SELECTION_ID_TOKEN == d_selectionId;
        }

        public bool isUndefinedValue()
        {
            return SELECTION_ID_UNDEFINED == d_selectionId;
        }

        /// <summary>
        /// Writes the string without touching the selection id, so token() still returns null
        /// unless makeToken or makeSelection(1) ran first. makeToken itself overwrites the token
        /// with an empty string, so it has to come before setToken, not after.
        /// </summary>
        internal void setToken(string token)
        {
            d_token = token;
        }

    } // GenerateTokenResponse

    /// <summary>
    /// Implementing class for logon info
    /// </summary>
    internal sealed class LogonInfo : IEncodableSequence
    {

        /// <summary>
        /// Two string fields; they start with different defaults, see init.
        /// </summary>
        private string d_userName;
        private string d_domainName;

        /// <summary>
        /// Entries are read through the ATTRIBUTE_INDEX constants, so the order userName,
        /// domainName must match indexes 0 and 1, and NUM_ATTRIBUTES must stay 2.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(
                ATTRIBUTE_ID_USERNAME,
                Datatype.STRING,
                "userName", // "userName"
                false, null, null),

            new AttributeInfo(
                ATTRIBUTE_ID_DOMAINNAME,
                Datatype.STRING,
                "domainName", // "domainName"
                false, null, null)
        };
        //The number of attributes
        public const int NUM_ATTRIBUTES = 2;
        //Attribute index to be used in ATTRIBUTE_INFO_ARRAY.
        public const int ATTRIBUTE_INDEX_USERNAME = 0;
        public const int ATTRIBUTE_INDEX_DOMAINNAME = 1;
        public const int ATTRIBUTE_ID_USERNAME = 0;
        public const int ATTRIBUTE_ID_DOMAINNAME = 1;
        public const String CLASS_NAME = "LogonInfo";

        /// <summary>
        /// Ids 0 and 1 resolve to their entries; any other id returns null rather than throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_USERNAME: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME];
                case ATTRIBUTE_ID_DOMAINNAME: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME];
                default: return null;
            } // switch
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogonInfo()
        {
            init();
        }

        /// <summary>
        /// Create instance of this
        /// </summary>
        /// <returns>new instance of this</returns>
        public object CreateNewInstance()
        {
            return new LogonInfo();
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Manipulate the attributes
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Both fields are replaced by the manipulator's return value, userName first.
            d_userName = manip.manipulateAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
            d_domainName = manip.manipulateAttribute(d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]);
            return 0;
        }

        /// <summary>
        /// Manipulate the specified attribute
        /// </summary>
        /// <param name="manip">attribute manipulator</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            // Unknown ids throw ArgumentException, unlike LookupAttributeInfo, which returns null
            // for them.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_USERNAME:
                {
                    d_userName = manip.manipulateAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
                    break;
                }
                case ATTRIBUTE_ID_DOMAINNAME:
                {
                    d_domainName = manip.manipulateAttribute(d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Set the value for the UserName
        /// </summary>
        /// <param name="value">Value for userName</param>
        public void setUserName(String value)
        {
            d_userName = value;
        }

        /// <summary>
        /// Set the value for the DomainName
        /// </summary>
        /// <param name="value">Value for domainName</param>
        public void setDomainName(String value)
        {
            d_domainName = value;
        }

        /// <summary>
        /// Access the specified attribute
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <param name="attributeId">attribute id</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Passes one field unchanged to the visitor; ids other than 0 and 1 throw
            // ArgumentException.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_USERNAME:
                {
                    visitor.visitAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
                    break;
                }
                case ATTRIBUTE_ID_DOMAINNAME:
                {
                    visitor.visitAttribute(d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]);
                    break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            } // switch
            return 0;
        }

        /// <summary>
        /// Access the attributes
        /// </summary>
        /// <param name="visitor">attribute visitor</param>
        /// <returns>0 if ok, else error code</returns>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Both fields are visited even when null, which after init is the case for domainName.
            visitor.visitAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
            visitor.visitAttribute(d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]);
            return 0;
        }

        public String userName()
        {
            return d_userName;
        }

        public String domainName()
        {
            return d_domainName;
        }

        private void init()
        {
            // userName starts empty but domainName starts null, so the two defaults reach a
            // visitor differently.
            d_userName = "";
            d_domainName = null;
        }
    } // LogonInfo

    internal class Request : IEncodableChoice
    {

        /// <summary>
        /// Branch fields; at most one is non-null after a make method, because each make method
        /// begins with Reset.
        /// </summary>
        private GenerateTokenRequest d_generateTokenRequest;

        private CloneTokenRequest d_cloneTokenRequest;

        /// <summary>
        /// -1 until a branch is made, otherwise the SELECTION_ID value of the live branch.
        /// </summary>
        private int d_selectionId;

        /// <summary>
        /// Three entries, at indexes 0, 1 and 2. NUM_SELECTIONS counts all three.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY =
        {
            new AttributeInfo(
                SELECTION_ID_GENERATE_TOKEN_REQUEST,
                Datatype.SEQUENCE,
                "generateTokenRequest"), // "generateTokenRequest"

            new AttributeInfo(
                SELECTION_ID_GENERATE_BBCOMM_TOKEN_REQUEST,
                Datatype.SEQUENCE,
                "generateBbcommTokenRequest"), // "generateBbcommTokenRequest"

            new AttributeInfo(
                SELECTION_ID_CLONE_TOKEN_REQUEST,
                Datatype.SEQUENCE,
                "cloneTokenRequest") // "cloneTokenRequest"
        };

        // Number of selections
        public const int NUM_SELECTIONS = 3;

        // Selection index to be used in SELECTION_INFO_ARRAY.
        public const int SELECTION_INDEX_GENERATE_TOKEN_REQUEST = 0;
        public const int SELECTION_INDEX_GENERATE_BBCOMM_TOKEN_REQUEST = 1;
        public const int SELECTION_INDEX_CLONE_TOKEN_REQUEST = 2;

        // Selection Id
        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_GENERATE_TOKEN_REQUEST = 0;
        public const int SELECTION_ID_GENERATE_BBCOMM_TOKEN_REQUEST = 1;
        public const int SELECTION_ID_CLONE_TOKEN_REQUEST = 2;
        public const String CLASS_NAME = "Request";

        /// <summary>
        /// Constructor
        /// </summary>
        public Request()
        {
            init();
        }

        /// <summary>
        /// Create instance of this
        /// </summary>
        /// <returns>new instance of this</returns>
        public object CreateNewInstance()
        {
            return new Request();
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Resolves ids 0 and 2 to their entries; every other id returns null.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST: return SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_REQUEST];
                case SELECTION_ID_CLONE_TOKEN_REQUEST: return SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_REQUEST];
            } // switch

            return null;
        }
        
        /// <summary>
        /// Handles ids 0 and 2; any other id returns -1 before Reset runs, so the existing branch
        /// and its contents survive.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                {
                    makeGenerateTokenRequest();
                    break;
                }
                case SELECTION_ID_CLONE_TOKEN_REQUEST:
                {
                    makeCloneTokenRequest();
                    break;
                }
                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }
        
        public void makeGenerateTokenRequest() {
            // Reset drops any earlier cloneTokenRequest. The new GenerateTokenRequest starts with
            // an empty address list and null user and app records, per its own init.
            Reset();
            d_generateTokenRequest = new GenerateTokenRequest();
            d_selectionId = 0;
        }

        public void makeCloneTokenRequest() {
            // Same pattern for the other branch: Reset drops any generateTokenRequest, and the
            // literal 2 equals SELECTION_ID_CLONE_TOKEN_REQUEST.
            Reset();
            d_cloneTokenRequest = new CloneTokenRequest();
            d_selectionId = 2;
        }

        /// <summary>
        /// Passes the live branch object to the manipulator without reassigning it, so the
        /// reference stays the one the make method created. An undefined selection returns -1.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                {
                    manip.manipulateAttribute(d_generateTokenRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_REQUEST]);
                    break;
                }
                case SELECTION_ID_CLONE_TOKEN_REQUEST:
                {
                    manip.manipulateAttribute(d_cloneTokenRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_REQUEST]);
                    break;
                }
                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Visits only the live branch; with no branch made it returns -1 and the visitor is never
        /// called.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor) {
            switch (d_selectionId)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                {
                    visitor.visitAttribute(d_generateTokenRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_REQUEST]);
                    break;
                }
                case SELECTION_ID_CLONE_TOKEN_REQUEST:
                {
                    visitor.visitAttribute(d_cloneTokenRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_REQUEST]);
                    break;
                }

                default:
                {
                    return -1;
                }
            } // switch

            return 0;
        }

        public GenerateTokenRequest generateTokenRequest()
        {
            // Returns null whenever another branch or no branch is selected, even if a stale
            // object were present.
            return d_selectionId == SELECTION_ID_GENERATE_TOKEN_REQUEST ? d_generateTokenRequest : null;
        }

        public CloneTokenRequest cloneTokenRequest()
        {
            return d_selectionId == SELECTION_ID_CLONE_TOKEN_REQUEST ? d_cloneTokenRequest : null;
        }

        /// <summary>
        /// Sets the selection back to undefined and releases both branch objects.
        /// </summary>
        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_generateTokenRequest = null;
            d_cloneTokenRequest = null;
        }

    } // Request
}
