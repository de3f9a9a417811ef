/*
 * Defines the application credentials carried in a message. AppNameAndKey is a sequence of an app
 * name and a key string, and AppInfo is a choice holding either an AppNameAndKey or a digital
 * signature string. AppInfo keeps the active branch in d_selectionId, and every make call resets
 * both branches before setting one, so at most one is non-null. The codec reads and writes the
 * selected branch through accessSelection and manipulateSelection, which return -1 when nothing is
 * selected.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns
{
    /// <summary>
    /// Two string attributes at indexes 0 and 1; the ATTRIBUTE_ID constants equal the indexes, so
    /// either set indexes ATTRIBUTE_INFO_ARRAY.
    /// </summary>
    class AppNameAndKey : EncodeableSequence
    {
        public AppNameAndKey() : base()
        {
            init();
        }

        public override AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_APPNAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME];
                case ATTRIBUTE_INDEX_KEY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every Clone call throws a plain Exception with no message.
        /// </summary>
        public override Object Clone()
        {
            throw new Exception();
        }

        public override void reset()
        {
            init();
        }

        /// <summary>
        /// Both results are assigned back because strings are immutable; the app name is handled
        /// before the key.
        /// </summary>
        public override int ManipulateAttributes(AttributeManipulator manip)
        {
            // No exception guarantee
            d_appName = manip.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            d_key = manip.manipulateAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            return 0;
        }
        public override int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_APPNAME:
                    // No exception guarantee
                    d_appName = manip.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
                    break;
                case ATTRIBUTE_ID_KEY:
                    // No exception guarantee
                    d_key = manip.manipulateAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }


        public void setAppName(String value)
        {
            // No exception guarantee

            d_appName = value;
        }
        public void setKey(String value)
        {
            d_key = value;
        }

        public override int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_APPNAME:
                    visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
                    break;
                case ATTRIBUTE_ID_KEY:
                    visitor.visitAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public override int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            visitor.visitAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            return 0;
        }

        public String appName()
        {
            return d_appName;
        }

        public String key()
        {
            return d_key;
        }

        /// <summary>
        /// A new or reset instance has an empty app name but a null key, so key() returns null
        /// until a key is set, while appName() does not.
        /// </summary>
        private void init()
        {
            d_appName = System.String.Empty;
            d_key = null;
        }

        /// <summary>
        /// Entries appear in index order, appName then key, so each index constant finds its own
        /// info.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo( ATTRIBUTE_INDEX_APPNAME,
                                Types.String,
                                "appName",
                                false),
            new AttributeInfo( ATTRIBUTE_INDEX_KEY,
                                Types.String,
                                "key",
                                false)
        };

        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_INDEX_APPNAME = 0;
        public const int ATTRIBUTE_INDEX_KEY = 1;
        public const int ATTRIBUTE_ID_APPNAME = 0;
        public const int ATTRIBUTE_ID_KEY = 1;

        private String d_appName;
        private String d_key;
        public const string CLASS_NAME = "AppNameAndKey";

    }
    /// <summary>
    /// Only the branch named by d_selectionId is meaningful. The value -1 means nothing is
    /// selected, which is the state after construction or reset.
    /// </summary>
    class AppInfo : EncodeableChoice
    {
        public const int NUM_SELECTIONS = 2;

        public const int SELECTION_INDEX_APPNAME_AND_KEY = 0;
        public const int SELECTION_INDEX_DIGITAL_SIGNATURE = 1;

        public const int SELECTION_ID_UNDEFINED           = -1;
        public const int SELECTION_ID_APPNAME_AND_KEY     = 0;
        public const int SELECTION_ID_DIGITAL_SIGNATURE   = 1;
        public const string CLASS_NAME = "UserInfo";

        private AppNameAndKey d_appNameAndKey;
        private String d_digitalSignature;
        private int d_selectionId;

        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo( SELECTION_INDEX_APPNAME_AND_KEY,
                              Encodeable.Types.Sequence,
                              "appNameAndKey"),
            new AttributeInfo( SELECTION_INDEX_DIGITAL_SIGNATURE,
                              Encodeable.Types.String,
                              "digitalSignature")
        };
        public AppInfo() : base()
        {
            init();
        }

        public override Object Clone()
        {
            throw new Exception();
        }
        public override void reset()
        {
            init();
        }
        /// <summary>
        /// Maps a selection index to its info, and returns null for anything other than 0 or 1.
        /// </summary>
        public override AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_INDEX_APPNAME_AND_KEY:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_APPNAME_AND_KEY];
                case SELECTION_INDEX_DIGITAL_SIGNATURE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_DIGITAL_SIGNATURE];
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns 0 after selecting the branch, or -1 for an unknown id without touching the
        /// current selection. Selecting the signature this way stores an empty string.
        /// </summary>
        public override int makeSelection(int selectionId)
        {
            // No exception guarantee
            switch (selectionId)
            {
                case SELECTION_ID_APPNAME_AND_KEY:
                    makeAppNameAndKey();
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    makeDigitalSignature(System.String.Empty);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Discards any previous branch, such as a signature set earlier, then creates a fresh
        /// AppNameAndKey with an empty name and a null key.
        /// </summary>
        public void makeAppNameAndKey()
        {
            // No exception guarantee
            reset();
            d_appNameAndKey = new AppNameAndKey();
            d_selectionId = SELECTION_ID_APPNAME_AND_KEY;
        }

        /// <summary>
        /// The argument is stored as the signature; passing null leaves the signature branch
        /// selected while digitalSignature() returns null.
        /// </summary>
        public void makeDigitalSignature(String key)
        {
            // No exception guarantee
            reset();

            d_digitalSignature = key;
            d_selectionId = SELECTION_ID_DIGITAL_SIGNATURE;
        }

        /// <summary>
        /// Works only on the selected branch and returns -1 if nothing is selected, so a branch
        /// must be chosen through makeSelection or a make method first.
        /// </summary>
        public override int manipulateSelection(AttributeManipulator manip)
        {
            // No exception guarantee

            switch (d_selectionId)
            {
                case SELECTION_ID_APPNAME_AND_KEY:
                    // The AppNameAndKey instance is passed and not reassigned, so it is filled in
                    // place, whereas the signature string below has to be written back.
                    manip.manipulateAttribute(d_appNameAndKey, SELECTION_INFO_ARRAY[SELECTION_INDEX_APPNAME_AND_KEY]);
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    d_digitalSignature = manip.manipulateAttribute(d_digitalSignature, SELECTION_INFO_ARRAY[SELECTION_INDEX_DIGITAL_SIGNATURE]);
                    break;
                case SELECTION_ID_UNDEFINED:
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }
        public int selectionId()
        {
            return d_selectionId;
        }



        /// <summary>
        /// Mirrors manipulateSelection: it visits only the selected branch and returns -1 when none
        /// is selected.
        /// </summary>
        public override int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_APPNAME_AND_KEY:
                    visitor.visitAttribute(d_appNameAndKey, SELECTION_INFO_ARRAY[SELECTION_INDEX_APPNAME_AND_KEY]);
                    break;
                case SELECTION_ID_DIGITAL_SIGNATURE:
                    visitor.visitAttribute(d_digitalSignature, SELECTION_INFO_ARRAY[SELECTION_INDEX_DIGITAL_SIGNATURE]);
                    break;
                case SELECTION_ID_UNDEFINED:
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }
        /// <summary>
        /// Returns null when the other branch is selected or nothing is.
        /// </summary>
        public AppNameAndKey appNameAndKey()
        {
            if (d_selectionId == SELECTION_ID_APPNAME_AND_KEY) {
                return d_appNameAndKey;
            }
            return null;
        }
        public String digitalSignature()
        {
            if ( d_selectionId == SELECTION_ID_DIGITAL_SIGNATURE) {
                return d_digitalSignature;
            }
            return null;
        }

        /// <summary>
        /// Public, so callers can clear the choice directly; reset and both make methods call it
        /// before setting a branch.
        /// </summary>
        public void init()
        {
            // No exception guarantee

            d_selectionId = SELECTION_ID_UNDEFINED;
            d_appNameAndKey = null;
            d_digitalSignature = null;
        }
    }
}
