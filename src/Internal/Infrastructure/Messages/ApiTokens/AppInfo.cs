/*
 * A two-way choice holding either an AppNameAndKey sequence or a digital-signature string, with
 * d_selectionId recording which one is live. A codec first picks an alternative with
 * makeSelection; that resets the object and creates an empty alternative. The codec then fills or
 * reads it with manipulateSelection or accessSelection, which act only on the current selection.
 * Before any selection the id is SELECTION_ID_UNDEFINED (-1): those calls then return -1, and the
 * typed accessors return null for any alternative that is not selected.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    internal class AppInfo : IEncodableChoice
    {
        public const int NUM_SELECTIONS = 2;
        public const int SELECTION_INDEX_APPNAME_AND_KEY       = 0;
        public const int SELECTION_INDEX_DIGITAL_SIGNATURE     = 1;
        public const int SELECTION_ID_UNDEFINED           = -1;
        public const int SELECTION_ID_APPNAME_AND_KEY     = 0;
        public const int SELECTION_ID_DIGITAL_SIGNATURE   = 1;

        /// <summary>
        /// Indexed by the SELECTION_INDEX constants; lookupSelectionInfo maps selection ids onto
        /// these positions.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(SELECTION_ID_APPNAME_AND_KEY,    NodeType.CHOICE, "appNameAndKey"),
            new AttributeInfo(SELECTION_ID_DIGITAL_SIGNATURE,  NodeType.CHOICE, "digitalSignature")
        };

        public const string CLASS_NAME = "UserInfo";

        AppNameAndKey   d_appNameAndKey;
        string          d_digitalSignature;
        /// <summary>
        /// Decides which of the two fields above is meaningful. The make methods reset first, so
        /// the unselected field is null.
        /// </summary>
        int             d_selectionId;

        public AppInfo() {
            init();
        }

        // IEncodable members
        public object CreateNewInstance() {
            return new AppInfo();
        }

        public void Reset() {
            init();
        }

        // IEncodableNode members
        public AttributeInfo lookupSelectionInfo(int id) {
            switch (id) {
                case SELECTION_ID_APPNAME_AND_KEY:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_APPNAME_AND_KEY];
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_DIGITAL_SIGNATURE];
                    default:
                    return null;
            }
        }

        /// <summary>
        /// For example, makeSelection(1) resets the object, stores an empty signature, sets the id
        /// to 1 and returns 0. makeSelection(5) returns -1 and leaves the current selection
        /// untouched.
        /// </summary>
        public int makeSelection(int selectionId) {//return 0 on success, or -1
            switch (selectionId) {
                case SELECTION_ID_APPNAME_AND_KEY:
                    makeAppNameAndKey();
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    makeDigitalSignature(string.Empty);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Reset runs first, so switching alternatives drops any value held by the previous one.
        /// </summary>
        public void makeAppNameAndKey() {
            Reset();
            d_appNameAndKey = new AppNameAndKey();
            d_selectionId = SELECTION_ID_APPNAME_AND_KEY;
        }

        public void makeDigitalSignature(string key) {
            Reset();
            d_digitalSignature = key;
            d_selectionId = SELECTION_ID_DIGITAL_SIGNATURE;
        }

        /// <summary>
        /// For the signature string the manipulator's result is stored back. For AppNameAndKey the
        /// result is not stored, so the manipulator works on the object already held in
        /// d_appNameAndKey. With no selection it returns -1.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip) {
            switch(d_selectionId) {
                case SELECTION_ID_APPNAME_AND_KEY:
                    manip.manipulateAttribute(d_appNameAndKey,
                                              SELECTION_INFO_ARRAY[
                                              SELECTION_INDEX_APPNAME_AND_KEY]);
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    d_digitalSignature = manip.manipulateAttribute(d_digitalSignature,
                                              SELECTION_INFO_ARRAY[
                                              SELECTION_INDEX_DIGITAL_SIGNATURE]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        // ACCESSORS
        public int selectionId() {
            return d_selectionId;
        }

        /// <summary>
        /// Visits only the live alternative. It returns -1 and visits nothing while the selection
        /// is undefined.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor) {
            switch (d_selectionId) {
                case SELECTION_ID_APPNAME_AND_KEY:
                    visitor.visitAttribute(d_appNameAndKey,
                                           SELECTION_INFO_ARRAY[
                                               SELECTION_INDEX_APPNAME_AND_KEY]);
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    visitor.visitAttribute(d_digitalSignature,
                                           SELECTION_INFO_ARRAY[
                                               SELECTION_INDEX_DIGITAL_SIGNATURE]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Returns null unless AppNameAndKey is the current selection, even if the field once held
        /// a value.
        /// </summary>
        public AppNameAndKey appNameAndKey() {
            if (d_selectionId == SELECTION_ID_APPNAME_AND_KEY) {
                return d_appNameAndKey;
            }
            else {
                return null;
            }
        }

		public string digitalSignature() {
		    if (d_selectionId == SELECTION_ID_DIGITAL_SIGNATURE) {
		        return d_digitalSignature;
		    }
		    else {
		        return null;
		    }
		}

        /// <summary>
        /// Public and shared with Reset. It returns the choice to the undefined state with both
        /// alternatives cleared.
        /// </summary>
        public void init() {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_appNameAndKey = null;
            d_digitalSignature = null;
        }
    }
}
