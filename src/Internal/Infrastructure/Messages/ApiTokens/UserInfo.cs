/*
 * Holds at most one of three user-identity records as a tagged union for the encodable-choice
 * codec, with d_selectionId naming the live member and the other fields null. Two of the three
 * alternatives, logonInfo and userSpecifiedInfo, use the same LogonInfo type and are told apart
 * only by the selection id and their entry in SELECTION_INFO_ARRAY. makeSelection resets and
 * allocates the chosen member, manipulateSelection lets a decoder fill it, and accessSelection
 * lets an encoder read it; the last two return SELECTION_ID_UNDEFINED until a selection exists.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class UserInfo : IEncodableChoice
    {
        /// <summary>
        /// Indexed by the SELECTION_INDEX constants, so the order must stay logonInfo,
        /// directoryServiceInfo, userSpecifiedInfo; each entry's id equals its position.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
                                                                          new AttributeInfo(SELECTION_ID_LOGON_INFO,
                                                                                            CodecXmlAttribute.OPTIONAL_NONE,
                                                                                            "logonInfo"),
                                                                          new AttributeInfo(SELECTION_ID_DIRECTORY_SERVICE_INFO,
                                                                                            CodecXmlAttribute.OPTIONAL_NONE,
                                                                                            "directoryServiceInfo"),
                                                                          new AttributeInfo(SELECTION_ID_USER_SPECIFIED_INFO,
                                                                                            CodecXmlAttribute.OPTIONAL_NONE,
                                                                                            "userSpecifiedInfo")
                                                                      };

        private LogonInfo d_logonInfo;
        private DirectoryServiceInfo d_directoryServiceInfo;
        /// <summary>
        /// Kept separate from d_logonInfo, so a LogonInfo built for one alternative is never
        /// returned by the other alternative's accessor.
        /// </summary>
        private LogonInfo d_userSpecifiedInfo;
        
        private int d_selectionId;

        public const int NUM_SELECTIONS = 3;

        public const int SELECTION_INDEX_LOGON_INFO = 0;
        public const int SELECTION_INDEX_DIRECTORY_SERVICE_INFO = 1;
        public const int SELECTION_INDEX_USER_SPECIFIED_INFO = 2;

        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_LOGON_INFO = 0;
        public const int SELECTION_ID_DIRECTORY_SERVICE_INFO = 1;
        public const int SELECTION_ID_USER_SPECIFIED_INFO = 2;

        public const string CLASS_NAME = "UserInfo";

        public UserInfo()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new UserInfo();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// The switch uses the index constants, which share the values 0 to 2 with the ids, so an
        /// id works here; any other value yields null rather than an exception.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id) {
                case SELECTION_INDEX_LOGON_INFO:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_LOGON_INFO];
                case SELECTION_INDEX_DIRECTORY_SERVICE_INFO:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_DIRECTORY_SERVICE_INFO];
                case SELECTION_INDEX_USER_SPECIFIED_INFO:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_SPECIFIED_INFO];
                default:
                    return null;
            }
        }

        /// <summary>
        /// For example makeSelection(2) calls makeUserSpecifiedInfo and returns Codes.Rc.SUCCESS,
        /// while makeSelection(3) returns -1 and leaves the current member untouched because that
        /// path never calls Reset.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId) {
                case SELECTION_ID_LOGON_INFO:
                    makeLogonInfo();
                    break;
                case SELECTION_ID_DIRECTORY_SERVICE_INFO:
                    makeDirectoryServiceInfo();
                    break;
                case SELECTION_ID_USER_SPECIFIED_INFO:
                    makeUserSpecifiedInfo();
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return Codes.Rc.SUCCESS;
        }

        public void makeLogonInfo()
        {
            // Reset nulls all three members first, keeping the rule that only the selected field
            // is non-null; re-selecting the same id also yields a new empty object.
            Reset();
            d_logonInfo = new LogonInfo();
            d_selectionId = SELECTION_ID_LOGON_INFO;
        }

        public void makeDirectoryServiceInfo()
        {
            Reset();
            d_directoryServiceInfo = new DirectoryServiceInfo();
            d_selectionId = SELECTION_ID_DIRECTORY_SERVICE_INFO;
        }

        public void makeUserSpecifiedInfo()
        {
            Reset();
            // Allocates the same type as makeLogonInfo but stores it in its own field and tags it
            // with id 2.
            d_userSpecifiedInfo = new LogonInfo();
            d_selectionId = SELECTION_ID_USER_SPECIFIED_INFO;
        }

        /// <summary>
        /// Callers must select a member first; with no selection the manipulator is not called and
        /// -1 is returned.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId) {
                case SELECTION_ID_LOGON_INFO:
                    manip.manipulateAttribute(d_logonInfo,
                                              SELECTION_INFO_ARRAY[SELECTION_INDEX_LOGON_INFO]);
                    break;
                case SELECTION_ID_DIRECTORY_SERVICE_INFO:
                    manip.manipulateAttribute(d_directoryServiceInfo,
                                              SELECTION_INFO_ARRAY[SELECTION_INDEX_DIRECTORY_SERVICE_INFO]);
                    break;
                case SELECTION_ID_USER_SPECIFIED_INFO:
                    manip.manipulateAttribute(d_userSpecifiedInfo,
                                              SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_SPECIFIED_INFO]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return Codes.Rc.SUCCESS;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId) {
                case SELECTION_ID_LOGON_INFO:
                    visitor.visitAttribute(d_logonInfo,
                                           SELECTION_INFO_ARRAY[SELECTION_INDEX_LOGON_INFO]);
                    break;
                case SELECTION_ID_DIRECTORY_SERVICE_INFO:
                    visitor.visitAttribute(d_directoryServiceInfo,
                                           SELECTION_INFO_ARRAY[SELECTION_INDEX_DIRECTORY_SERVICE_INFO]);
                    break;
                case SELECTION_ID_USER_SPECIFIED_INFO:
                    visitor.visitAttribute(d_userSpecifiedInfo,
                                           SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_SPECIFIED_INFO]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Null when another alternative, including the other LogonInfo one, is live, or when
        /// nothing is selected.
        /// </summary>
        public LogonInfo logonInfo()
        {
            if (SELECTION_ID_LOGON_INFO == d_selectionId) {
                return d_logonInfo;
            }
            return null;
        }

        public DirectoryServiceInfo directoryServiceInfo()
        {
            if (SELECTION_ID_DIRECTORY_SERVICE_INFO == d_selectionId) {
                return d_directoryServiceInfo;
            }
            return null;
        }

        public LogonInfo userSpecifiedInfo()
        {
            if (SELECTION_ID_USER_SPECIFIED_INFO == d_selectionId) {
                return d_userSpecifiedInfo;
            }
            return null;
        }
        
        /// <summary>
        /// Used by the constructor and by Reset, which every make method calls before allocating
        /// its member.
        /// </summary>
        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_logonInfo = null;
            d_directoryServiceInfo = null;
            d_userSpecifiedInfo = null;
        }
    }
}
