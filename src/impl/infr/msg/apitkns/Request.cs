/*
 * Models a choice that holds either one selection, a token-generation request, or nothing. Its
 * state is the pair of a selection id and the object for that selection. init sets them to -1 and
 * null, and makeGenerateTokenRequest sets both together. Codec code picks the branch with
 * makeSelection, then reads or fills the held object through accessSelection or
 * manipulateSelection. Both of these return -1 without calling back while nothing is selected.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns
{
    class Request : EncodeableChoice
    {
        public const int NUM_SELECTIONS = 1;
        public const int SELECTION_INDEX_GENERATE_TOKEN_REQUEST = 0;
        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_GENERATE_TOKEN_REQUEST = 0;

        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[]
                {
                    new AttributeInfo(SELECTION_ID_GENERATE_TOKEN_REQUEST, 0, "generateTokenRequest")
                };

        public Request() {
            init();
        }

        public Object Clone()
        {
            throw new NotSupportedException();
        }

        public void reset() {
            init();
        }

        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_REQUEST];
            }
            return null;
        }

        /// <summary>
        /// Returns 0 after selecting and -1 for an unknown id. On -1 the current selection is left
        /// untouched.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                    makeGenerateTokenRequest();
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public void makeGenerateTokenRequest()
        {
            // reset comes first, so any earlier selection is dropped before the new object and id
            // are set. Calling this again replaces the held request with a fresh one.
            reset();
            d_generateTokenRequest = new GenerateTokenRequest();
            d_selectionId = SELECTION_ID_GENERATE_TOKEN_REQUEST;
        }

        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                    // The field is not reassigned from the manipulator's result, so the
                    // manipulator must fill the existing GenerateTokenRequest in place.
                    manip.manipulateAttribute(d_generateTokenRequest, SELECTION_INFO_ARRAY[SELECTION_ID_GENERATE_TOKEN_REQUEST]);
                    break;
                default:
            return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        public int accessSelection(AttributeVisitor visitor) {
            switch (d_selectionId) {
            case SELECTION_ID_GENERATE_TOKEN_REQUEST:
                visitor.visitAttribute(d_generateTokenRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_REQUEST]);
                break;
            default:
                return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Gives null whenever this branch is not the current selection, e.g. right after
        /// construction, when the id is -1.
        /// </summary>
        public GenerateTokenRequest generateTokenRequest()
        {
            if(d_selectionId == SELECTION_ID_GENERATE_TOKEN_REQUEST)
            {
                return d_generateTokenRequest;
            }
            return null;
        }

        public void init() {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_generateTokenRequest = null;
        }

        public const String CLASS_NAME = "Request";

        private GenerateTokenRequest d_generateTokenRequest;
        private int d_selectionId;
    }
}
