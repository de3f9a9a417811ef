/*
 * Holds the four fields of a schema download request and exposes them to the codec through the
 * IEncodableSequence visitor and manipulator methods. The four fields are an object name, a base
 * version string, a target version string and an optional accept-patches flag. Each attribute ID
 * maps to the ATTRIBUTE_INFO_ARRAY slot with the same number, and every access method passes the
 * field together with that slot's AttributeInfo. A visitor only reads the fields. A manipulator's
 * return value is written back into the field, which is how a fresh or Reset instance gets filled.
 * Callers can also read and set each field directly through its accessor pair.
 */
using System;
using Datetime = Talrotrolp.Bravelor.Datetime;
using Name = Talrotrolp.Bravelor.Name;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    internal class DownloadRequest : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        /// <summary>
        /// Matches the four entries in ATTRIBUTE_INFO_ARRAY and the four IDs below, so adding an
        /// attribute means changing all three together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        /// <summary>
        /// Indexes are positions in ATTRIBUTE_INFO_ARRAY and equal the IDs here, so ID 2 reads slot
        /// 2.
        /// </summary>
        public const int ATTRIBUTE_INDEX_OBJECTNAME = 0;
        public const int ATTRIBUTE_INDEX_BASEVERSION = 1;
        public const int ATTRIBUTE_INDEX_TARGETVERSION = 2;
        public const int ATTRIBUTE_INDEX_ACCEPTPATCHES = 3;

        /// <summary>
        /// IDs are what callers pass to LookupAttributeInfo, AccessAttribute and
        /// ManipulateAttribute. Any value outside 0 to 3 is answered with null by the lookup and
        /// rejected by the other two.
        /// </summary>
        public const int ATTRIBUTE_ID_OBJECTNAME = 0;
        public const int ATTRIBUTE_ID_BASEVERSION = 1;
        public const int ATTRIBUTE_ID_TARGETVERSION = 2;
        public const int ATTRIBUTE_ID_ACCEPTPATCHES = 3;

        /// <summary>
        /// AcceptPatches is declared with the boolean datatype to match its bool? field.
        /// </summary>
        public static readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[]{
                    new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
                        ATTRIBUTE_ID_OBJECTNAME,
                        Schema.Datatype.STRING, "ObjectName" ),
                    new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
                        ATTRIBUTE_ID_BASEVERSION,
                        Schema.Datatype.STRING, "BaseVersion" ),
                    new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
                        ATTRIBUTE_ID_TARGETVERSION,
                        Schema.Datatype.STRING, "TargetVersion" ),
                    new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
                        ATTRIBUTE_ID_ACCEPTPATCHES,
                        Schema.Datatype.BOOL, "AcceptPatches" )
        };

        /// <summary>
        /// After construction or Reset, init leaves objectName as an empty string and the other
        /// three fields as null.
        /// </summary>
        private string d_objectName;
        private string d_baseVersion;
        private string d_targetVersion;
        /// <summary>
        /// Nullable, so an unset flag (null) can be told apart from an explicit false.
        /// setAcceptPatches can only store true or false, so only init or a manipulator can return
        /// it to null.
        /// </summary>
        private bool? d_acceptPatches;

        public const string CLASS_NAME = "DownloadRequest";

        /// <summary>
        /// Starts from the same state that Reset produces, so a new instance and a reset one are
        /// interchangeable.
        /// </summary>
        public DownloadRequest()
        {
            init();
	    }

	    /// <summary>
	    /// Gives the codec a blank instance of the same type and copies none of this instance's
	    /// fields.
	    /// </summary>
	    public object CreateNewInstance()
	    {
		    return new DownloadRequest();
	    }

	    public void Reset()
	    {
		    init();
	    }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing, whereas AccessAttribute and
        /// ManipulateAttribute throw ArgumentException for the same input.
        /// </summary>
        public Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo LookupAttributeInfo(int attributeId)
        {
		    switch (attributeId) {
		    case ATTRIBUTE_ID_OBJECTNAME:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECTNAME];
		    case ATTRIBUTE_ID_BASEVERSION:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASEVERSION];
		    case ATTRIBUTE_ID_TARGETVERSION:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TARGETVERSION];
		    case ATTRIBUTE_ID_ACCEPTPATCHES:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACCEPTPATCHES];
		    default:
			    return null; 
		    }
        }

        /// <summary>
        /// Hands one field and its metadata to the visitor. An unknown ID throws before the visitor
        /// is called, and the result is otherwise always 0.
        /// </summary>
        public int AccessAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_OBJECTNAME:
                    visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECTNAME]);
                    break;
                case ATTRIBUTE_ID_BASEVERSION:
                    visitor.visitAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASEVERSION]);
                    break;
                case ATTRIBUTE_ID_TARGETVERSION:
                    visitor.visitAttribute(d_targetVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TARGETVERSION]);
                    break;
                case ATTRIBUTE_ID_ACCEPTPATCHES:
                    visitor.visitAttribute(d_acceptPatches, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACCEPTPATCHES]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits all four fields in ID order, 0 to 3, and always returns 0.
        /// </summary>
        public int AccessAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECTNAME]);
            visitor.visitAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASEVERSION]);
            visitor.visitAttribute(d_targetVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TARGETVERSION]);
            visitor.visitAttribute(d_acceptPatches, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACCEPTPATCHES]);
            return 0;
        }

        /// <summary>
        /// Replaces the chosen field with whatever the manipulator returns. A manipulator that only
        /// inspects the value must return what it was given, or the field is overwritten.
        /// </summary>
        public int ManipulateAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_OBJECTNAME:
                    d_objectName = manipulator.manipulateAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECTNAME]);
                    break;
                case ATTRIBUTE_ID_BASEVERSION:
                    d_baseVersion = manipulator.manipulateAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASEVERSION]);
                    break;
                case ATTRIBUTE_ID_TARGETVERSION:
                    d_targetVersion = manipulator.manipulateAttribute(d_targetVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TARGETVERSION]);
                    break;
                case ATTRIBUTE_ID_ACCEPTPATCHES:
                    d_acceptPatches = manipulator.manipulateAttribute(d_acceptPatches, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACCEPTPATCHES]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Works like ManipulateAttribute applied to IDs 0 to 3 in order, with each result written
        /// back to its field.
        /// </summary>
        public int ManipulateAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manipulator)
        {
            d_objectName = manipulator.manipulateAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECTNAME]);
            d_baseVersion = manipulator.manipulateAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASEVERSION]);
            d_targetVersion = manipulator.manipulateAttribute(d_targetVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TARGETVERSION]);
            d_acceptPatches = manipulator.manipulateAttribute(d_acceptPatches, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACCEPTPATCHES]);
            return 0;
        }

        /// <summary>
        /// Returns null when the flag has not been set since the last init.
        /// </summary>
        public bool? aceptPatches()
        {
            return d_acceptPatches; 
        }

        public void setAcceptPatches(bool acceptPatches)
        {
            d_acceptPatches = acceptPatches;
        }

        public string baseVersion()
        {
            return d_baseVersion;
        }
        
        public void setBaseVersion(string baseVersion) {
            d_baseVersion = baseVersion;
        }

        public string objectName()
        {
            return d_objectName;
        }

        public void setObjectName(string objectName)
        {
            d_objectName = objectName;
        }

        public string targetVersion()
        {
            return d_targetVersion;
        }

        public void setTargetVersion(string targetVersion)
        {
            d_targetVersion = targetVersion;
        }

        /// <summary>
        /// objectName starts as an empty string while both versions start as null, so readers of
        /// baseVersion and targetVersion have to handle null.
        /// </summary>
        private void init()
        {
            d_objectName = "";
            d_baseVersion = null;
            d_targetVersion = null;
            d_acceptPatches = null;
        }
    }

}
