/*
 * Holds at most one of two token responses as a tagged union for the encodable-choice codec.
 * d_selectionId records which member is live, and the other member field stays null. A decoder
 * picks the member with makeSelection, which resets the object and allocates a fresh empty member,
 * then fills it through manipulateSelection. An encoder reads the live member through
 * accessSelection. Both paths dispatch on d_selectionId and pair the member with its entry in
 * SELECTION_INFO_ARRAY, and both return SELECTION_ID_UNDEFINED while nothing is selected.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class Response : IEncodableChoice
    {
        /// <summary>
        /// Entries are read by position with the SELECTION_INDEX constants, so the array order must
        /// match them; each entry's id equals its index here.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
                                                                          new AttributeInfo(SELECTION_ID_GENERATE_TOKEN_RESPONSE,
                                                                                            CodecXmlAttribute.OPTIONAL_NONE,
                                                                                            "generateTokenResponse"),
                                                                          new AttributeInfo(SELECTION_ID_CLONE_TOKEN_RESPONSE,
                                                                                            CodecXmlAttribute.OPTIONAL_NONE,
                                                                                            "cloneTokenResponse")
                                                                      };

        private GenerateTokenResponse d_generateTokenResponse;
        private CloneTokenResponse d_cloneTokenResponse;
        /// <summary>
        /// Stays SELECTION_ID_UNDEFINED (-1) until a make method runs, and it alone decides which
        /// member field is meaningful.
        /// </summary>
        private int d_selectionId;

        public const int NUM_SELECTIONS = 2;

        public const int SELECTION_INDEX_GENERATE_TOKEN_RESPONSE = 0;
        public const int SELECTION_INDEX_CLONE_TOKEN_RESPONSE = 1;

        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_GENERATE_TOKEN_RESPONSE = 0;
        public const int SELECTION_ID_CLONE_TOKEN_RESPONSE = 1;

        public const string CLASS_NAME = "Response";

        public Response()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new Response();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// The switch compares the argument with the index constants; because ids and indices share
        /// the values 0 and 1, passing an id works here. Any other value yields null rather than an
        /// exception.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id) {
                case SELECTION_INDEX_GENERATE_TOKEN_RESPONSE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE];
                case SELECTION_INDEX_CLONE_TOKEN_RESPONSE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_RESPONSE];
                default:
                    return null;
            }
        }

        /// <summary>
        /// An unknown id returns SELECTION_ID_UNDEFINED without calling Reset, so the current
        /// selection and its member survive; a known id returns Codes.Rc.SUCCESS.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId) {
                case SELECTION_ID_GENERATE_TOKEN_RESPONSE:
                    makeGenerateTokenResponse();
                    break;
                case SELECTION_ID_CLONE_TOKEN_RESPONSE:
                    makeCloneTokenResponse();
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return Codes.Rc.SUCCESS;
        }

        public void makeGenerateTokenResponse()
        {
            // Reset clears both members first, so switching from the clone response drops it, and
            // selecting this member again replaces it with a new empty object.
            Reset();
            d_generateTokenResponse = new GenerateTokenResponse();
            d_selectionId = SELECTION_ID_GENERATE_TOKEN_RESPONSE;
        }

        public void makeCloneTokenResponse()
        {
            Reset();
            d_cloneTokenResponse = new CloneTokenResponse();
            d_selectionId = SELECTION_ID_CLONE_TOKEN_RESPONSE;
        }

        /// <summary>
        /// Must follow makeSelection: with d_selectionId still -1 no manipulator call happens and
        /// -1 is returned. The manipulator is given the member object itself.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId) {
                case SELECTION_ID_GENERATE_TOKEN_RESPONSE:
                    manip.manipulateAttribute(d_generateTokenResponse,
                                              SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE]);
                    break;
                case SELECTION_ID_CLONE_TOKEN_RESPONSE:
                    manip.manipulateAttribute(d_cloneTokenResponse,
                                              SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_RESPONSE]);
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
                case SELECTION_ID_GENERATE_TOKEN_RESPONSE:
                    visitor.visitAttribute(d_generateTokenResponse,
                                           SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE]);
                    break;
                case SELECTION_ID_CLONE_TOKEN_RESPONSE:
                    visitor.visitAttribute(d_cloneTokenResponse,
                                           SELECTION_INFO_ARRAY[SELECTION_INDEX_CLONE_TOKEN_RESPONSE]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Returns null both when nothing is selected and when the other member is live, so null
        /// does not tell those two cases apart.
        /// </summary>
        public GenerateTokenResponse generateTokenResponse()
        {
            if (SELECTION_ID_GENERATE_TOKEN_RESPONSE == d_selectionId) {
                return d_generateTokenResponse;
            }
            return null;
        }

        public CloneTokenResponse cloneTokenResponse()
        {
            if (SELECTION_ID_CLONE_TOKEN_RESPONSE == d_selectionId) {
                return d_cloneTokenResponse;
            }
            return null;
        }
        
        /// <summary>
        /// Shared by the constructor and Reset, and public, so a caller can also clear the
        /// selection directly.
        /// </summary>
        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_generateTokenResponse = null;
            d_cloneTokenResponse = null;
        }
    }
}
