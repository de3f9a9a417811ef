/*
 * Carries three lists: consumeEids and produceEids hold integer ids, and services holds
 * ServicePermission entries. They are exposed to the codec as an IEncodableSequence. Visitors read
 * each list through AccessAttribute or AccessAttributes. Manipulators receive the list objects
 * themselves and their return values are ignored, so decoding works by filling the existing lists
 * in place. Init, used by the constructor and Reset, installs new empty lists, so the lists start
 * non-null unless a caller assigns null.
 */
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    internal sealed class Privileges : IEncodableSequence
    {
        public Privileges()
        {
            Init();
        }
        /// <summary>
        /// Matches the three IDs, the three indexes and the three array entries.
        /// </summary>
        public const int NUM_ATTRIBUTES = 3;

        /// <summary>
        /// Each ID equals its index, so ID 2 picks the third entry, services. Keep the IDs, the
        /// indexes and the array order aligned when editing.
        /// </summary>
        private const int ATTRIBUTE_ID_CONSUMEEIDS = 0;
        private const int ATTRIBUTE_ID_PRODUCEEIDS = 1;
        private const int ATTRIBUTE_ID_SERVICES = 2;

        private const int ATTRIBUTE_INDEX_CONSUMEEIDS = 0;
        private const int ATTRIBUTE_INDEX_PRODUCEEIDS = 1;
        private const int ATTRIBUTE_INDEX_SERVICES = 2;

        /// <summary>
        /// The setters accept any list, including null. ToString guards against null, but the codec
        /// methods pass the value on as it is.
        /// </summary>
        public System.Collections.Generic.List<int> consumeEids
        {
            get;
            set;
        }

        public System.Collections.Generic.List<int> produceEids
        {
            get;
            set;
        }

        /// <summary>
        /// Entries are ServicePermission sequences. The matching AttributeInfo is built with a new
        /// ServicePermission and Schema.Datatype.SEQUENCE, while the two id lists use 0 and
        /// Schema.Datatype.INT32.
        /// </summary>
        public System.Collections.Generic.List<ServicePermission> services
        {
            get;
            set;
        }

        /// <summary>
        /// Get a human-readable description of this object.
        /// </summary>
        public override string ToString()
        {
            // With consumeEids [3, 7], an empty produceEids and no services this gives "Privileges
            // = {consumeEids: [3, 7], produceEids: [], services: []}". A null list prints the same
            // as an empty one.
            StringBuilder builder = new StringBuilder();
            builder.Append("Privileges = {");
            string consumeEidsStr = consumeEids != null ? string.Join(", ", consumeEids) : string.Empty;
            builder.Append("consumeEids: [" + consumeEidsStr + "], ");
            string produceEidsStr = produceEids != null ? string.Join(", ", produceEids) : string.Empty;
            builder.Append("produceEids: [" + produceEidsStr + "], ");
            // Services are joined using each ServicePermission's own ToString.
            string servicesStr = services != null ? string.Join(", ", services) : string.Empty;
            builder.Append("services: [" + servicesStr + "]");
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Assigns new list objects rather than clearing the old ones. A list reference taken
        /// before Reset keeps its old contents and is no longer attached to this object.
        /// </summary>
        private void Init()
        {
            consumeEids = new System.Collections.Generic.List<int>();
            produceEids = new System.Collections.Generic.List<int>();
            services = new System.Collections.Generic.List<ServicePermission>();
        }

        /// <summary>
        /// The attributes of this Sequence Type.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
			new AttributeInfo(ATTRIBUTE_ID_CONSUMEEIDS,
			                          1,
			                          "consumeEids",
			                          false,
			                          0,
			                          Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_PRODUCEEIDS,
			                          1,
			                          "produceEids",
			                          false,
			                          0,
			                          Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_SERVICES,
			                          0,
			                          "services",
			                          false,
			                          new ServicePermission(),
			                          Schema.Datatype.SEQUENCE),
		};

        /// <summary>
        /// Returns a new instance with its own empty lists.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Privileges();
        }

        /// <summary>
        /// Replaces all three lists by calling Init.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Any ID outside 0 to 2 throws ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONSUMEEIDS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMEEIDS];
                    }
                case ATTRIBUTE_ID_PRODUCEEIDS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCEEIDS];
                    }
                case ATTRIBUTE_ID_SERVICES:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICES];
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Hands the visitor the live list object, not a copy made here, together with its
        /// AttributeInfo. Returns 0, or throws for an unknown ID.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONSUMEEIDS:
                    {
                        visitor.visitAttribute(consumeEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMEEIDS]);
                        break;
                    }
                case ATTRIBUTE_ID_PRODUCEEIDS:
                    {
                        visitor.visitAttribute(produceEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCEEIDS]);
                        break;
                    }
                case ATTRIBUTE_ID_SERVICES:
                    {
                        visitor.visitAttribute(services,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICES]);
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits consumeEids, then produceEids, then services, in array order.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(consumeEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMEEIDS]);
            visitor.visitAttribute(produceEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCEEIDS]);
            visitor.visitAttribute(services,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICES]);
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is discarded, so it must work on the list it is given;
        /// returning a replacement list would have no effect on this object.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONSUMEEIDS:
                    {
                        manipulator.manipulateAttribute(consumeEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMEEIDS]);
                        break;
                    }
                case ATTRIBUTE_ID_PRODUCEEIDS:
                    {
                        manipulator.manipulateAttribute(produceEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCEEIDS]);
                        break;
                    }
                case ATTRIBUTE_ID_SERVICES:
                    {
                        manipulator.manipulateAttribute(services,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICES]);
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Handles all three lists in place, in array order, and returns 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(consumeEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMEEIDS]);
            manipulator.manipulateAttribute(produceEids,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCEEIDS]);
            manipulator.manipulateAttribute(services,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICES]);
            return 0;
        }

    }
}
