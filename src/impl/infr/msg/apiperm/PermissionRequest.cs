/*
 * Holds a bpuid string and an int named lastPermissionUpdateTimeGmt and exposes them to the codec
 * through a two-entry attribute table. Ids and table indexes are both 0 and 1. Visitors read the
 * current values, and manipulators return values that are written back into the fields.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg.apiperm
{
    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


    internal class PermissionRequest : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 2;

        // NOTE: the index positions in 'ATTRIBUTE_INFO_ARRAY' should match the
        //       indexes specified in 'ATTRIBUTE_INDEX_*'.
        public const int ATTRIBUTE_INDEX_BPUID                       = 0;
        public const int ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT = 1;

        public const int ATTRIBUTE_ID_BPUID                         = 0;
        public const int ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT   = 1;

        public const string CLASS_NAME = "PermissionRequest";

        /// <summary>
        /// Set to an empty string by init; setBpuid can store null.
        /// </summary>
        private string d_bpuid;
        private int d_lastPermissionUpdateTimeGmt;

        /// <summary>
        /// Entry 0 describes the string and entry 1 the int. The second entry passes an extra false
        /// argument that the first does not.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
            new AttributeInfo[] 
        {
            new AttributeInfo(
                ATTRIBUTE_ID_BPUID,
                4,
                "bpuid"),
            new AttributeInfo(
                ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT,
                1,
                "lastPermissionUpdateTimeGmt",
                false)
        };

        /// <summary>
        /// The fields start as an empty bpuid and a time of 0.
        /// </summary>
        public PermissionRequest()
        {
            init();
        }

        // MANIPULATORS

        /// <summary> 
        /// Clone is not suppported for this type. 
        /// </summary>
        public object Clone()
        {
            throw new Exception("Clone not supported");
        }

        /// <summary>
        /// Reinitialize this object to have default (empty) values.
        /// </summary>
        public void reset()
        {
            init();
        }

        /// <summary>
        /// Unknown ids return null here, while the Access and Manipulate methods throw
        /// ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BPUID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT];

                default:
                    return null;
            }
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Passes the current value of the chosen field; nothing is written back to this
            // object.
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_BPUID: 
                    visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    break;
                
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT: 
                    visitor.visitAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
                    break;
                
                default: 
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits bpuid before the time value, matching table order.
            visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            visitor.visitAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_BPUID: 
                    // The manipulator's return replaces the field, so it can change or clear the
                    // value.
                    d_bpuid = manipulator.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    break;
                
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT: 
                    d_lastPermissionUpdateTimeGmt = manipulator.manipulateAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
                    break;
                
                default: 
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Replaces both fields in order; if the second call throws, the bpuid change has
            // already taken effect.
            d_bpuid = manipulator.manipulateAttribute(d_bpuid, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            d_lastPermissionUpdateTimeGmt = manipulator.manipulateAttribute(
                d_lastPermissionUpdateTimeGmt, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);

            return 0;
        }

        /// <summary>
        /// Set the "bpuid" attribute to the specified <code>bpuid</code> value.
        /// If the specified value is null the attribute is unset.
        /// </summary>
        public void setBpuid(String bpuid) 
        {
            // No checks are made; null is stored as given.
            d_bpuid = bpuid;
        }

        /// <summary> 
        /// Set the "lastPermissionUpdateTimeGmt" attribute to the 
        /// specified <code>lastPermissionUpdateTimeGmt</code> value.
        /// </summary>
        public void setLastPermissionUpdateTimeGmt(int lastPermissionUpdateTimeGmt) 
        {
            // Any int is accepted, including 0, which is also the value after init.
            d_lastPermissionUpdateTimeGmt = lastPermissionUpdateTimeGmt;
        }

        // ACCESSORS

        public string bpuid() 
        {
            return d_bpuid;
        }
        public int lastPermissionUpdateTimeGmt() 
        {
            return d_lastPermissionUpdateTimeGmt;
        }

        private void init() 
        {
            // bpuid defaults to empty rather than null, so a fresh request gives visitors a
            // non-null string.
            d_bpuid = "";
            d_lastPermissionUpdateTimeGmt = 0;
        }

    }
}
