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
    /// Class DataSet
    /// </summary>
    internal sealed class DataSet : IEncodableSequence
    {
        //
        // Members
        //

        /// <summary>
        /// Adaptation of uts for subscriptions
        /// </summary>
        private string d_uts;

        /// <summary>
        /// Optional information used for processing events received on topics
        /// associated with the subscription identifier.
        /// </summary>
        private EventFilter d_eventFilter;

        /// <summary>
        /// This specifies a transformation to apply to a stream's content.
        /// This attribute is 'optional'.
        /// </summary>
        private ContentTransform d_contentTransform;

        /// <summary>
        /// List of permissions that should be applied to each subscription.
        /// </summary>
        private List<Permissions> d_permissionsList;

        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        /// <summary>
        /// ATTRIBUTE_INDEX_UTS
        /// </summary>
        private const int ATTRIBUTE_INDEX_UTS = 0;

        /// <summary>
        /// ATTRIBUTE_INDEX_EVENTFILTER
        /// </summary>
        private const int ATTRIBUTE_INDEX_EVENTFILTER = 1;

        /// <summary>
        /// ATTRIBUTE_INDEX_CONTENTTRANSFORM
        /// </summary>
        private const int ATTRIBUTE_INDEX_CONTENTTRANSFORM = 2;

        /// <summary>
        /// ATTRIBUTE_INDEX_PERMISSIONSLIST
        /// </summary>
        private const int ATTRIBUTE_INDEX_PERMISSIONSLIST = 3;

        /// <summary>
        /// ATTRIBUTE_ID_UTS
        /// </summary>
        private const int ATTRIBUTE_ID_UTS = 0;

        /// <summary>
        /// ATTRIBUTE_ID_EVENTFILTER
        /// </summary>
        private const int ATTRIBUTE_ID_EVENTFILTER = 1;

        /// <summary>
        /// ATTRIBUTE_ID_CONTENTTRANSFORM
        /// </summary>
        private const int ATTRIBUTE_ID_CONTENTTRANSFORM = 2;

        /// <summary>
        /// ATTRIBUTE_ID_PERMISSIONSLIST
        /// </summary>
        private const int ATTRIBUTE_ID_PERMISSIONSLIST = 3;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_UTS, 
                        4,
                        "uts",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_EVENTFILTER, 
                        0,
                        "eventFilter",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_CONTENTTRANSFORM, 
                        0,
                        "contentTransform",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_PERMISSIONSLIST, 
                        0,
                        "permissionsList",
                        false,
                        new Permissions(),
                        Datatype.SEQUENCE)
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "DataSet";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSet"/> class.
        /// </summary>
        public DataSet()
        {
            // The constructor and Reset share init, so a fresh instance and a reset one start from
            // the same state: empty uts, no filter, no transform, empty permissions list.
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
            // Returns a blank instance, not a copy; callers that need the current values must copy
            // the fields themselves.
            return new DataSet();
        }

        /// <summary>
        /// Resets this <see cref="DataSet"/>.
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
            // Ids and array indexes are equal here, but the lookup goes through both constants so
            // that either numbering can change without the other.
            switch (id)
            {
                case ATTRIBUTE_ID_UTS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS];
                    }
                case ATTRIBUTE_ID_EVENTFILTER:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTFILTER];
                    }
                case ATTRIBUTE_ID_CONTENTTRANSFORM:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTENTTRANSFORM];
                    }
                case ATTRIBUTE_ID_PERMISSIONSLIST:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONSLIST];
                    }
                default:
                    {
                        // An unknown id gives null rather than an exception, unlike
                        // ManipulateAttribute and AccessAttribute, which throw for the same id.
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
            // Only uts is reassigned from the manipulator's return value; the filter, transform
            // and list are passed by reference and filled in place, so they must be non-null
            // objects before this call.
            d_uts = manip.manipulateAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            // After init or Reset this is null, so a new event filter is created unless one was
            // set.
            if (d_eventFilter == null)
            {
                d_eventFilter = new EventFilter();
            }
            manip.manipulateAttribute(d_eventFilter, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTFILTER]);
            if (d_contentTransform == null)
            {
                d_contentTransform = new ContentTransform();
            }
            manip.manipulateAttribute(d_contentTransform, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTENTTRANSFORM]);
            // The list is filled in place, so it must exist; init always creates it, and
            // setPermissionsList with null would remove that guarantee.
            manip.manipulateAttribute(d_permissionsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONSLIST]);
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
                case ATTRIBUTE_ID_UTS:
                    {
                        d_uts = manip.manipulateAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
                    }
                    break;
                case ATTRIBUTE_ID_EVENTFILTER:
                    {
                        // A fresh filter is made before each single-field manipulation, so any
                        // filter set earlier, and any reference callers held to it, is replaced
                        // rather than updated.
                        d_eventFilter = new EventFilter();
                        manip.manipulateAttribute(d_eventFilter, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTFILTER]);
                    }
                    break;
                case ATTRIBUTE_ID_CONTENTTRANSFORM:
                    {
                        d_contentTransform = new ContentTransform();
                        manip.manipulateAttribute(d_contentTransform, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTENTTRANSFORM]);
                    }
                    break;
                case ATTRIBUTE_ID_PERMISSIONSLIST:
                    {
                        manip.manipulateAttribute(d_permissionsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONSLIST]);
                    }
                    break;
                default:
                    {
                        // An id outside 0 to 3 throws here, while LookupAttributeInfo returns null
                        // for the same id.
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
                case ATTRIBUTE_ID_UTS:
                    {
                        visitor.visitAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
                    }
                    break;
                case ATTRIBUTE_ID_EVENTFILTER:
                    {
                        visitor.visitAttribute(d_eventFilter, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTFILTER]);
                    }
                    break;
                case ATTRIBUTE_ID_CONTENTTRANSFORM:
                    {
                        visitor.visitAttribute(d_contentTransform, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTENTTRANSFORM]);
                    }
                    break;
                case ATTRIBUTE_ID_PERMISSIONSLIST:
                    {
                        visitor.visitAttribute(d_permissionsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONSLIST]);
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
            visitor.visitAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            visitor.visitAttribute(d_eventFilter, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTFILTER]);
            visitor.visitAttribute(d_contentTransform, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTENTTRANSFORM]);
            visitor.visitAttribute(d_permissionsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONSLIST]);
            return 0;
        }

        /// <summary>
        /// Sets the uts. 
        /// </summary>
        /// <value>UTS</value>
        public void setUts(String value)
        {
            d_uts = value;
        }

        /// <summary>
        /// Retrieves the uts.
        /// </summary>
        public String uts()
        {
            return d_uts;
        }

        /// <summary>
        /// Sets the event filter. 
        /// </summary>
        /// <value>EventFilter</value>
        public void setEventFilter(EventFilter value)
        {
            d_eventFilter = value;
        }

        /// <summary>
        /// Retrieves the event filter.
        /// </summary>
        public EventFilter eventFilter()
        {
            return d_eventFilter;
        }

        /// <summary>
        /// Sets the content transform. 
        /// </summary>
        /// <value>ContentTransform</value>
        public void setContentTransform(ContentTransform value)
        {
            d_contentTransform = value;
        }

        /// <summary>
        /// Retrieves the content transform.
        /// </summary>
        public ContentTransform contentTransform()
        {
            return d_contentTransform;
        }

        /// <summary>
        /// Sets the permissions list. 
        /// </summary>
        /// <value>PermissionsList</value>
        public void setPermissionsList(List<Permissions> value)
        {
            d_permissionsList = value;
        }

        /// <summary>
        /// Retrieves the permissions list.
        /// </summary>
        public List<Permissions> permissionsList()
        {
            return d_permissionsList;
        }

        /// <summary>
        /// Strings this instance.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // Only uts is shown; the filter, transform and permissions never appear in the text.
            return "UTS = " + d_uts;
        } 
        #endregion

        /// <summary>
        /// Inits this <see cref="DataSet"/>.
        /// </summary>
        private void init()
        {
            d_uts = "";
            d_eventFilter = null;
            d_contentTransform = null;
            // The list starts empty rather than null because the manipulators fill it in place.
            d_permissionsList = new List<Permissions>();
        }

    }
}
