/*
 * Holds a revocation message of three values, an int reason and the nullable bpuid and source, and
 * exposes them to the codec as an IEncodableSequence. The manipulator methods write results back
 * into the fields, and the access methods only read them. Both use ATTRIBUTE_INFO_ARRAY entries
 * picked by the ATTRIBUTE_INDEX constants. The class has no setters, so apart from init the fields
 * change only through a manipulator.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    internal class AuthorizationRevokedValue : IEncodableSequence
    {
        private int d_reason;
        private long? d_bpuid;
        private int? d_source;

        /// <summary>
        /// Entries must stay in ATTRIBUTE_INDEX order; bpuid is the only one whose fourth argument
        /// is true.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_REASON,               1, "reason",     false),
            new AttributeInfo(ATTRIBUTE_ID_BPUID,                1, "bpuid",      true),
            new AttributeInfo(ATTRIBUTE_ID_SOURCE,               1, "source",     false),
        };

        /// <summary>
        /// Equals the array length, 3. Ids equal indexes, so 0 to 2 are the valid ids.
        /// </summary>
        public const int NUM_ATTRIBUTES                     = 3;
        public const int ATTRIBUTE_INDEX_REASON             = 0;
        public const int ATTRIBUTE_INDEX_BPUID              = 1;
        public const int ATTRIBUTE_INDEX_SOURCE             = 2;

        public const int ATTRIBUTE_ID_REASON           = 0;
        public const int ATTRIBUTE_ID_BPUID            = 1;
        public const int ATTRIBUTE_ID_SOURCE           = 2;

        public const string CLASS_NAME = "AuthorizationRevokedValue";

        /// <summary>
        /// Unknown ids, such as 3, return null, whereas ManipulateAttribute and AccessAttribute
        /// throw ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
            case ATTRIBUTE_ID_REASON:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON];
            case ATTRIBUTE_ID_BPUID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
            case ATTRIBUTE_ID_SOURCE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
            }
            return null;
        }

        public AuthorizationRevokedValue()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new AuthorizationRevokedValue();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Each value is reassigned from the manipulator's return, because int and the nullable
        /// types are copied into the call and would not otherwise change. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_reason = manip.manipulateAttribute(d_reason, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
            d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_REASON:
                d_reason = manip.manipulateAttribute(d_reason, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON] ) ;
                break;
            case ATTRIBUTE_ID_BPUID:
                d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID] ) ;
                break;
            case ATTRIBUTE_ID_SOURCE:
                d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Reads one field by id without changing it; bpuid and source may reach the visitor as
        /// null.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_REASON:
                visitor.visitAttribute(d_reason, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON] ) ;
                break;
            case ATTRIBUTE_ID_BPUID:
                visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID] ) ;
                break;
            case ATTRIBUTE_ID_SOURCE:
                visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_reason, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON] ) ;
            visitor.visitAttribute(d_bpuid,  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID] );
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            return 0;
        }

        public int reason()
        {
            return d_reason;
        }

        public long? bpuid()
        {
            return d_bpuid;
        }

        public int? source()
        {
            return d_source;
        }

        /// <summary>
        /// Called by the constructor and Reset: reason goes to 0 and the two nullable fields to
        /// null.
        /// </summary>
        private void init()
        {
            d_reason      = 0;
            d_bpuid       = null;
            d_source      = null;
        }
    }
}
