using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns {

    /// <summary>
    /// Choice message with a single alternative, the generate-token response. The selection id is
    /// -1 (undefined) after construction, reset or init.
    /// </summary>
    internal class Response : EncodeableChoice,ICloneable {

        public const int NUM_SELECTIONS = 1;

        public const int SELECTION_INDEX_GENERATE_TOKEN_RESPONSE = 0;

        /// <summary>
        /// Indexed by selection index. Add an entry here, and a matching case in every switch
        /// below, whenever a selection is added.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = { new AttributeInfo(SELECTION_INDEX_GENERATE_TOKEN_RESPONSE, SELECTION_ID_GENERATE_TOKEN_RESPONSE, "generateTokenResponse") };

        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_GENERATE_TOKEN_RESPONSE = 0;
        public const string CLASS_NAME = "Response";

        private GenerateTokenResponse d_generateTokenResponse;

        private int d_selectionId;

        public Response() {
            init();
        }

        /// <summary>
        /// Cloning is refused, so a Response cannot be copied through ICloneable.
        /// </summary>
        public object Clone() {
            throw new NotSupportedException();
        }

        public void reset() {
            init();
        }

        /// <summary>
        /// This takes a selection index, not a selection id. Today both are 0, but they are
        /// separate constants.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id) {
            int id_AsInt = (int)id;
            switch (id_AsInt) {
                case SELECTION_INDEX_GENERATE_TOKEN_RESPONSE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Make the unset selection with the specified 'selectionId' in this object
        /// and return 0 if 'selectionId' represents a valid selection; otherwise
        /// make no change in this object and return a negative value.  The state of
        /// the modified object is still valid if a negative value is returned.
        /// </summary>
        /// <param name="selectionId"></param>
        /// <returns>
        ///  Upon return, if the 'selectionId' is not changed,  -1 is returned.  In
        /// the case where a negative value is returned, no change is made to
        /// this object. 
        /// </returns>
        public int makeSelection(int selectionId) {
            int id_AsInt = (int)selectionId;
            switch (id_AsInt) {
                case Response.SELECTION_ID_GENERATE_TOKEN_RESPONSE:
                    makeGenerateTokenResponse();
                    break;
                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Set the value of this object to be an "GenerateTokenResponse" value.
        /// Note that that value of this object is reset implicitly when this
        /// function is called.
        /// </summary>
        public void makeGenerateTokenResponse() {
            // Resetting first drops any earlier selection before the new one is created.
            reset();
            this.d_generateTokenResponse = new GenerateTokenResponse();
            d_selectionId = Response.SELECTION_ID_GENERATE_TOKEN_RESPONSE;
        }

        /// <summary>
        /// Manipulate the current selection of this object using the specified
        /// 'manip', and return 0 if the current selection is valid, and -1 otherwise.
        /// </summary>
        /// <param name="manip"></param>
        /// <returns></returns>
        public int manipulateSelection(AttributeManipulator manip) {

            // Returns -1 without calling manip when no selection has been made.
            switch (d_selectionId) {
                
                case (Response.SELECTION_ID_GENERATE_TOKEN_RESPONSE):
                    manip.manipulateAttribute(d_generateTokenResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE]);
                    break;
                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Return the id of the current selection if the selection is valid and -1
        /// otherwise.
        /// </summary>
        /// <returns></returns>
        public int selectionId() {
            return d_selectionId;
        }

        /// <summary>
        /// Access the current selection of this object using the specified
        /// 'visitor', and return 0 if the current selection is valid, and -1
        /// otherwise.
        /// </summary>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public int accessSelection(AttributeVisitor visitor) {

            switch (d_selectionId) {
                case Response.SELECTION_ID_GENERATE_TOKEN_RESPONSE:
                    visitor.visitAttribute(d_generateTokenResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_GENERATE_TOKEN_RESPONSE]);
                    break;
                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Return a reference providing modifiable access to the current
        /// "generateTokenResponse" selection of this object if the selection is the
        /// "generateTokenResponse" selection; otherwise, return a null reference.
        /// </summary>
        /// <returns></returns>
        public GenerateTokenResponse generateTokenResponse() {
            if (d_selectionId == Response.SELECTION_ID_GENERATE_TOKEN_RESPONSE) {
                return this.d_generateTokenResponse;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Leaves no selection. generateTokenResponse then returns null until a selection is made.
        /// </summary>
        public void init() {
            d_selectionId = Response.SELECTION_ID_UNDEFINED;
            d_generateTokenResponse = null;
        }

    }
}
