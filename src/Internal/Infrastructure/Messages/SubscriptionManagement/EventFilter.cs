namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    using System;
    using System.Collections.Generic;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    /// <summary>
    /// Class EventFilter
    /// </summary>
    internal sealed class EventFilter : IEncodableSequence
    {
        //
        // Members
        //

        /// <summary>
        /// Specifies list of EventType ids for events the client is interested in
		/// receiving.  If unspecified, all events are delivered
        /// This attribute is 'optional'.
        /// </summary>
        private List<int> d_permittedEventIds;

        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// ATTRIBUTE_INDEX_PERMITTEDEVENTIDS
        /// </summary>
        private const int ATTRIBUTE_INDEX_PERMITTEDEVENTIDS = 0;

        /// <summary>
        /// ATTRIBUTE_ID_PERMITTEDEVENTIDS
        /// </summary>
        private const int ATTRIBUTE_ID_PERMITTEDEVENTIDS = 0;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_PERMITTEDEVENTIDS, 
                        1,
                        "permittedEventIds",
                        false,
                        new Int32(),
                        Datatype.INT32)
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "EventFilter";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="EventFilter"/> class.
        /// </summary>
        public EventFilter()
        {
            // Starting with an empty list, never null, lets the manipulator fill it in place.
            init();
        }

        //
        // Methods
        //

        #region IEncodable Interface Implementation

        /// <summary>
        /// Creates a new instance of the specified class.
        /// </summary>
        /// <returns>Object</returns>
        public Object CreateNewInstance()
        {
            return new EventFilter();
        }

        /// <summary>
        /// Resets this <see cref="EventFilter"/>.
        /// </summary>
        public void Reset()
        {
            init();
        }

        #endregion

        #region IEncodableSequenceElement Interface Implementation

        /// <summary>
        /// Lookups the attribute info.
        /// </summary>
        /// <param name="id">Id to lookup</param>
        /// <returns>AttributeInfo</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_PERMITTEDEVENTIDS:
                    {
                        // The single attribute is a list of int values, marked by its Int32
                        // element type.
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMITTEDEVENTIDS];
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        #endregion

        #region IEncodableSequence Interface Implementation

        /// <summary>
        /// Manipulates the attributes using the specified Manip.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <returns>0</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The list is filled in place and never reassigned, so it must be non-null;
            // setPermittedEventIds with null breaks this.
            manip.manipulateAttribute(d_permittedEventIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMITTEDEVENTIDS]);
            return 0;
        }

        /// <summary>
        /// Manipulates the attribute having the specified id using the <paramref name="manip"/>.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <param name="attributeId">AttributeId</param>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PERMITTEDEVENTIDS:
                    {
                        manip.manipulateAttribute(d_permittedEventIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMITTEDEVENTIDS]);
                    }
                    break;
                default:
                    {
                        // Any id other than 0 throws, while LookupAttributeInfo returns null for
                        // it.
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }

            return 0;
        }

        /// <summary>
        /// Accesses the attribute having the specified id using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        /// <param name="attributeId">AttributeId</param>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PERMITTEDEVENTIDS:
                    {
                        visitor.visitAttribute(d_permittedEventIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMITTEDEVENTIDS]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Accesses the attributes using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_permittedEventIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMITTEDEVENTIDS]);
            return 0;
        }

        /// <summary>
        /// Sets the permitted event ids. 
        /// </summary>
        /// <value>PermittedEventIds</value>
        public void setPermittedEventIds(List<int> value)
        {
            // The list is stored as given, not copied, so later changes by the caller show up in
            // this filter.
            d_permittedEventIds = value;
        }

        /// <summary>
        /// Retrieves the permitted event ids.
        /// </summary>
        public List<int> permittedEventIds()
        {
            return d_permittedEventIds;
        } 
        #endregion

        /// <summary>
        /// Inits this <see cref="EventFilter"/>.
        /// </summary>
        private void init()
        {
            // Reset replaces the list with a new one instead of clearing it, so lists handed out
            // earlier keep their contents.
            d_permittedEventIds = new List<int>();
        }
    }
}
