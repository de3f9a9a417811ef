/*
 * Groups a 64-bit bpuid, a start time, a duration and a nested PermissioningCounts sequence for
 * the encodeable codec. Ids and indexes share the values 0 to 3, and the AttributeInfo array
 * follows that order. init creates the counts object up front, while the start time stays null
 * until it is set or first manipulated. Unknown ids throw ArgumentException, except in
 * LookupAttributeInfo, which returns null.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class PermissioningStats : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 4;

        //attribute indexes
        public const int ATTRIBUTE_INDEX_BPUID = 0;
        public const int ATTRIBUTE_INDEX_STARTTIME        = 1;
        public const int ATTRIBUTE_INDEX_DURATION      = 2;
        public const int ATTRIBUTE_INDEX_PERMISSIONING_COUNTS = 3;

        public const int ATTRIBUTE_ID_BPUID                  = 0;
        public const int ATTRIBUTE_ID_STARTTIME         = 1;
        public const int ATTRIBUTE_ID_DURATION      = 2;
        public const int ATTRIBUTE_ID_PERMISSIONING_COUNTS = 3;

        public const String CLASS_NAME = "PermissionsStats";

        /// <summary>
        /// The start-time entry uses a longer constructor with two null arguments and
        /// DateTimeType.DATE_TIME. The counts entry is a variable-size SEQUENCE whose default is a
        /// new PermissioningCounts.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY ={
            new AttributeInfo(
                ATTRIBUTE_INDEX_BPUID,
                Constants.SIZE_INT,
                "bpuid",
                false),
            new AttributeInfo (
                ATTRIBUTE_INDEX_STARTTIME,
                Constants.SIZE_VARIABLE,
                "startTime",
                false,
                null,
                null,
                DateTimeType.DATE_TIME),
            new AttributeInfo(
                ATTRIBUTE_INDEX_DURATION,
                Constants.SIZE_INT,
                "duration",
                false),
            new AttributeInfo (
                ATTRIBUTE_INDEX_PERMISSIONING_COUNTS,
                Constants.SIZE_VARIABLE,
                "permissionCounts",
                /*isArray=*/ false,
                /*defaultValue*/    new PermissioningCounts(),
                /*nativeType=*/  Schema.Datatype.SEQUENCE)
        };

        /// <summary>
        /// Maps ids 0–3 to their entries and returns null for any other id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_BPUID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
                    }
                case ATTRIBUTE_INDEX_STARTTIME:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME];
                    }
                case ATTRIBUTE_INDEX_DURATION:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION];
                    }
                case ATTRIBUTE_INDEX_PERMISSIONING_COUNTS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS];
                    }
            }

            return null;
        }

        private long d_bpuid;
        /// <summary>
        /// Null after construction and after reset until setStartTime or a manipulate call supplies
        /// one, so visitors can receive null here.
        /// </summary>
        private Datetime d_startTime;
        private int d_duration;
        /// <summary>
        /// Created in init and replaced only by reset. With no setter, it is filled only through
        /// manipulators or through the object returned by permissionCounts().
        /// </summary>
        private PermissioningCounts d_permissioningCounts;


        // CREATORS
        public PermissioningStats() { init(); }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public object Clone()
        {
            throw new NotSupportedException();
        }

        // MANIPULATORS
        public void reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Value fields are assigned from the manipulator's return value, but the start time
            // and the counts are passed by reference and filled in place.
            d_bpuid = (long)manip.manipulateAttribute(
                d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            // d_startTime is null after init, so an empty one is built for the manipulator to fill.
            if (d_startTime == null) d_startTime = new Datetime();
            manip.manipulateAttribute(
                d_startTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
            d_duration = (Int32)manip.manipulateAttribute(
                d_duration, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
            // The return value is ignored; decoded counts land in the existing PermissioningCounts
            // object.
            manip.manipulateAttribute(
                d_permissioningCounts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);

            return 0;
        }

        /// <summary>
        /// Handles one attribute by id. The start-time case builds an empty Datetime first, just as
        /// ManipulateAttributes does, so decoding that field alone also has a target.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BPUID:
                    {
                        d_bpuid = (long)manip.manipulateAttribute(
                            d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    }
                    break;

                case ATTRIBUTE_ID_STARTTIME:
                    {
                        if (d_startTime == null) d_startTime = new Datetime();
                        manip.manipulateAttribute(
                            d_startTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
                    }
                    break;

                case ATTRIBUTE_ID_DURATION:
                    {
                        d_duration = (int)manip.manipulateAttribute(
                            d_duration, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
                    }
                    break;

                case ATTRIBUTE_ID_PERMISSIONING_COUNTS:
                    {
                        // As in ManipulateAttributes, only in-place changes to the counts object
                        // are kept.
                        manip.manipulateAttribute(
                            d_permissioningCounts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);
                    }
                    break;

                default:
                    {
                        throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Unlike the manipulate methods, this creates nothing for a missing start time and passes
        /// the field as it stands.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BPUID:
                    {
                        visitor.visitAttribute(
                            d_bpuid,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    }
                    break;

                case ATTRIBUTE_ID_STARTTIME:
                    {
                        visitor.visitAttribute(
                            d_startTime,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
                    }
                    break;

                case ATTRIBUTE_ID_DURATION:
                    {
                        visitor.visitAttribute(
                            d_duration,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
                    }
                    break;

                case ATTRIBUTE_ID_PERMISSIONING_COUNTS:
                    {
                        visitor.visitAttribute(
                            d_permissioningCounts,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);
                    }
                    break;
                default:
                    {
                        throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Visits the four fields in index order, the same order ManipulateAttributes uses, and
        /// always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
                visitor.visitAttribute(
                    d_bpuid,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                visitor.visitAttribute(
                    d_startTime,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STARTTIME]);
                visitor.visitAttribute(
                    d_duration,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DURATION]);
                visitor.visitAttribute(
                    d_permissioningCounts,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONING_COUNTS]);

                return 0;
        }

        // ACCESSORS
        public long bpuid()
        {
            return d_bpuid;
        }

        public Datetime startTime()
        {
            return d_startTime;
        }

        public int duration()
        {
            return d_duration;
        }

        /// <summary>
        /// Returns the live counts object, so changes made through it alter this instance.
        /// </summary>
        public PermissioningCounts permissionCounts()
        {
            return d_permissioningCounts;
        }

        // MUTATORS
        public void setBpuid(long bpuid)
        {
            this.d_bpuid = bpuid;
        }

        /// <summary>
        /// Stores the reference as given; passing null restores the state init leaves.
        /// </summary>
        public void setStartTime(Datetime startTime)
        {
            this.d_startTime = startTime;
        }

        public void setDuration(int duration)
        {
            this.d_duration = duration;
        }

        // PRIVATE METHODS
        private void init()
        {
            // reset calls this too, so a counts object obtained before a reset stays detached from
            // this instance afterwards.
            d_bpuid = 0;
            d_startTime = null;
            d_duration = 0;
            d_permissioningCounts = new PermissioningCounts();
        }
    }
}
