/*
 * Carries a configuration string and a list of ConfigFile entries, and exposes both to the
 * Codec.Encodable framework through IEncodableSequence. ID 0 is conf and ID 1 is files, and each
 * ID is also the index of its descriptor in ATTRIBUTE_INFO_ARRAY. conf is read and replaced like a
 * scalar attribute. The files list, by contrast, is handed to visitors and manipulators whole and
 * is never reassigned by them, so manipulation acts on the list object this instance already
 * holds. Init, called by the constructor and Reset, sets conf to empty and creates a new empty
 * list.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class PlatformConfigResponse : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        #region Public ATTRIBUTES

        /// <summary>
        /// Must match the two descriptors and the cases in each switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// Besides the same kind of arguments as conf, the files entry also carries a ConfigFile
        /// instance and Schema.Datatype.SEQUENCE. Because the array is static, that one ConfigFile
        /// instance is shared by every PlatformConfigResponse.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_CONF,
                              4 /* id */,
                              "conf",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_FILES,
                              0 /* id */,
                              "files",
                              false,
                              new Apinisvc.ConfigFile(),
                              Schema.Datatype.SEQUENCE)
        };

        #endregion

        #region Public CONSTANTS

        // Attribute IDs
        private const int ATTRIBUTE_ID_CONF = 0;
        private const int ATTRIBUTE_ID_FILES = 1;

        #endregion

        // Attribute indices
        private const int ATTRIBUTE_INDEX_CONF = 0;
        private const int ATTRIBUTE_INDEX_FILES = 1;
        private String d_conf;
        /// <summary>
        /// Init gives each instance its own empty list; SetFiles can replace it with a caller's
        /// list or with null.
        /// </summary>
        private List<ConfigFile> d_files;

        public PlatformConfigResponse()
        {
            Init();
        }

        #region IEncodable Members

        /// <summary>
        /// Creates a new encodable instance.
        /// </summary>
        /// <returns>The new instance.</returns>
        Object IEncodable.CreateNewInstance()
        {
            return new PlatformConfigResponse();
        }

        /// <summary>
        /// Resets fields to their defaults.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        #endregion

        #region Public GETTERS

        public String conf()
        {
            return d_conf;
        }
        
        public List<ConfigFile> files()
        {
            // Returns the live list, not a copy, so changes made through it show up in this
            // instance and in later visits.
            return d_files;
        }
        
        #endregion

        #region Public SETTERS

        public void SetConf(String conf)
        {
            d_conf = conf;
        }
        
        public void SetFiles(List<ConfigFile> files)
        {
            // Stores the caller's list reference, so later changes the caller makes to that list
            // also affect this instance.
            d_files = files;
        }
        #endregion

        #region Attribute Information Accessor and Mutators

        /// <summary>
        /// Lookup Attribute Information by attribute id
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                // ID 0 returns the conf descriptor and ID 1 the files descriptor; any other ID
                // throws ArgumentOutOfRangeException.
                case ATTRIBUTE_ID_CONF: return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_FILES: return ATTRIBUTE_INFO_ARRAY[1];
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONF:
                    {
                        visitor.visitAttribute(d_conf,
                            ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_FILES:
                    {
                        // Uses the generic overload with ConfigFile as the element type, passing
                        // the whole list in one call rather than one element at a time.
                        visitor.visitAttribute<Apinisvc.ConfigFile>(d_files,
                            ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttributes(
            AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_conf,
                ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute<Apinisvc.ConfigFile>(d_files,
                ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONF:
                    {
                        d_conf =
                            (string)manipulator.manipulateAttribute(
                                d_conf,
                                ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_FILES:
                    {
                        // Unlike conf, the result is not assigned here, so any change must happen
                        // inside d_files itself; the field points to the same list before and
                        // after the call.
                        manipulator.manipulateAttribute<Apinisvc.ConfigFile>(d_files,
                            ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(
            AttributeManipulator manipulator)
        {
            d_conf =
                (string)manipulator.manipulateAttribute(
                    d_conf,
                    ATTRIBUTE_INFO_ARRAY[0]);
            // conf is updated before files, so if the files call throws, the new conf has already
            // been stored.
            manipulator.manipulateAttribute<Apinisvc.ConfigFile>(d_files,
                    ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        #endregion

        /// <summary>
        /// Prints this instance to a new string.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override String ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("PlatformConfigResponse = {");
            output.Append("conf: " + d_conf + ", ");
            // Elements are printed through their own ToString and separated by ", ". A null list
            // prints as "files: []", the same as an empty one.
            string allFiles = this.d_files != null ? string.Join(", ", this.d_files) : string.Empty;
            output.Append("files: [" + allFiles + "]");
            output.Append("}");

            return output.ToString();
        }

        private void Init()
        {
            d_conf = string.Empty;
            // Creates a new list on every Init, so Reset drops this instance's entries without
            // clearing a list that other code may still hold.
            d_files = new List<ConfigFile>();
        }
    }
}
