/*
 * Carries one usage record as a four-field sequence for the codec: a long named bpuid, a start
 * time, a duration and a nested PermissioningCounts. Scalar fields take the manipulator's return
 * value. The start time and counts are passed as objects, and the manipulate paths build a fresh
 * Datetime for the start time each time. init sets bpuid and duration to 0 and the start time to
 * null, and creates a new empty PermissioningCounts. The counts have no setter and are filled
 * through permissionCounts(). PermissioningReport uses an instance of this type in its usage-data
 * metadata.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // <summary>
    //  Class to encode PermissiongStats Sequence type
    // </summary>
    internal class PermissioningStats : IEncodableSequence
    {
        /// <summary>
        /// The start-time entry adds DateTimeType.DATE_TIME after two null arguments, and the
        /// counts entry is built with its own PermissioningCounts instance and
        /// Schema.Datatype.SEQUENCE. Entry positions must match the ATTRIBUTE_INDEX constants.
        /// </summary>
        public static readonly AttributeInfo [] ATTRIBUTE_INFO_ARRAY = new []
                                                                { 
                                                                      new AttributeInfo(ATTRIBUTE_INDEX_BPUID, 1, "bpuid", false /* optional */)
                                                                    , new AttributeInfo(ATTRIBUTE_INDEX_STARTTIME, 0, "startTime", false /* optional */, null, (Schema.Datatype?)null, DateTimeType.DATE_TIME)
                                                                    , new AttributeInfo(ATTRIBUTE_INDEX_DURATION, 1, "duration", false /* optional */)
                                                                    , new AttributeInfo(ATTRIBUTE_INDEX_PERMISSIONING_COUNTS, 0, "permissionCounts", false /* optional */, new PermissioningCounts(), Schema.Datatype.SEQUENCE)
                                                                };
        private long d_bpuid;
        /// <summary>
        /// Null after construction or Reset, so startTime() and the visitors receive null until
        /// setStartTime or a manipulate call supplies a value.
        /// </summary>
        private Datetime   d_startTime;
        private int d_duration;
        /// <summary>
        /// Created by init and never replaced by a setter, so callers fill counts through the
        /// instance returned by permissionCounts(); Reset swaps in a new empty one.
        /// </summary>
        private PermissioningCounts d_permissioningCounts;

        // CONSTANTS
        public   const int NUM_ATTRIBUTES = 4;
        public   const int ATTRIBUTE_INDEX_BPUID = 0;
        public   const int ATTRIBUTE_INDEX_STARTTIME = 1;
        public   const int ATTRIBUTE_INDEX_DURATION = 2;
        public   const int ATTRIBUTE_INDEX_PERMISSIONING_COUNTS = 3;

        public   const int ATTRIBUTE_ID_BPUID = 0;
        public   const int ATTRIBUTE_ID_STARTTIME = 1;
        public   const int ATTRIBUTE_ID_DURATION = 2;
        public   const int ATTRIBUTE_ID_PERMISSIONING_COUNTS = 3;
        
        public   const string CLASS_NAME = "PermissionsStats";
        
        //IEncodableSequence

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Unknown ids yield null here; the manipulate and access methods throw
            // ArgumentException instead.
            switch (id) {
            case ATTRIBUTE_ID_BPUID : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
            case ATTRIBUTE_ID_STARTTIME : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME];
            case ATTRIBUTE_ID_DURATION : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION];
            case ATTRIBUTE_ID_PERMISSIONING_COUNTS : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS];            
            }
            return null; 
        }

        // CONSTRUCTOR
        public PermissioningStats() {
            init();
        }

        // IEncodable
        public Object CreateNewInstance()
        {
            return new PermissioningStats();
        }

        public void Reset()
        {
            init();
        }    

        // IEncodableSequence
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_bpuid = manip.manipulateAttribute(d_bpuid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            // A fresh Datetime is built before handing it to the manipulator, so null is never
            // passed.
            d_startTime = new Datetime();
            manip.manipulateAttribute(d_startTime,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
            d_duration = manip.manipulateAttribute(d_duration,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
            // The return value is not stored, so the counts field keeps the same
            // PermissioningCounts instance; any change reaches this object only through that
            // instance.
            manip.manipulateAttribute(d_permissioningCounts,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);            
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId) {
            case ATTRIBUTE_ID_BPUID: d_bpuid = manip.manipulateAttribute(d_bpuid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);break;
            // As in ManipulateAttributes, this path builds a fresh Datetime before handing it to
            // the manipulator, so it never passes null.
            case ATTRIBUTE_ID_STARTTIME: d_startTime = new Datetime(); manip.manipulateAttribute(d_startTime,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);break;
            case ATTRIBUTE_ID_DURATION: d_duration = manip.manipulateAttribute(d_duration,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);break;
            case ATTRIBUTE_ID_PERMISSIONING_COUNTS: manip.manipulateAttribute(d_permissioningCounts,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);break;
            // Example: attributeId 4 throws with the message Invalid attributeid: 4 and leaves
            // every field as it was.
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        // ACCESSORS
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId) {
            case ATTRIBUTE_ID_BPUID: visitor.visitAttribute(d_bpuid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);break;
            case ATTRIBUTE_ID_STARTTIME: visitor.visitAttribute(d_startTime,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);break;
            case ATTRIBUTE_ID_DURATION: visitor.visitAttribute(d_duration,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);break;
            case ATTRIBUTE_ID_PERMISSIONING_COUNTS: visitor.visitAttribute(d_permissioningCounts,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);break;
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits in index order 0 to 3, the same order that ManipulateAttributes uses.
            visitor.visitAttribute(d_bpuid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            visitor.visitAttribute(d_startTime,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
            visitor.visitAttribute(d_duration,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
            visitor.visitAttribute(d_permissioningCounts,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);            
            return 0;
        }

        public long bpuid() {
            return d_bpuid;
        }

        public Datetime startTime() {
            return d_startTime;
        }

        public int duration() {
            return d_duration;
        }

        /// <summary>
        /// Returns the live nested object, not a copy, so edits made through it change this record.
        /// </summary>
        public PermissioningCounts permissionCounts() {
            return d_permissioningCounts;
        }

        // manipulator
        public void setBpuid(long bpuid) {
            d_bpuid = bpuid;
        }

        /// <summary>
        /// Stores the reference as given; a null argument puts the field back to its init state.
        /// </summary>
        public void setStartTime(Datetime startTime) {
            d_startTime = startTime;
        }

        public void setDuration(int duration){
            d_duration = duration;
        }

        // PRIVATE METHODS      
        private void init()
        {
            d_bpuid = 0;
            d_startTime = null;
            d_duration = 0;
            d_permissioningCounts = new PermissioningCounts();
        }
    }
}
