/*
 * Holds a user's permission data as an encodable sequence of ten attributes: a service name, two
 * optional integer values and seven lists, the last of which holds ServiceInformation entries. The
 * scalar fields reach the framework only through visitors and manipulators, and each manipulator's
 * return value is stored back into the field. Lists are passed by reference and must be changed in
 * place. init sets the scalars to null and allocates empty lists, and it runs from both the
 * constructor and Reset. Outside code reads the lists through the accessor methods and
 * ServiceInfos, which return the live lists.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService
{
    /// <summary>
    /// <c>UserPermissions</c> Sequence.
    /// </summary>
    internal class UserPermissions : IEncodableSequence
    {
        /// <summary>
        /// Metadata in id order. For the list entries the fifth argument is -1 for the Int32 eid
        /// and app lists, 0u for the UInt32 service lists, and a ServiceInformation instance
        /// alongside Datatype.SEQUENCE for ServiceInfos.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo( ATTRIBUTE_ID_SERVICE_NAME, 4, "ServiceName" ),
                new AttributeInfo( ATTRIBUTE_ID_UPDATE_TIME, 1, "UpdateTime", true ),
                new AttributeInfo( ATTRIBUTE_ID_NO_UPDATE_REQUIRED, 1, "NoUpdateRequired" ),
                new AttributeInfo( ATTRIBUTE_ID_CONSUME_EIDS, 0, "ConsumeEids", false, -1, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_PUBLISH_EIDS, 0, "PublishEids", false, -1, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_CONSUME_APPS, 0, "ConsumeApps", false, -1, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_PUBLISH_APPS, 0, "PublishApps", false, -1, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_CONSUME_SERVICES, 0, "ConsumeServices", true, 0u, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_PUBLISH_SERVICES, 0, "PublishServices", true, 0u, Datatype.INT32 ),
                new AttributeInfo( ATTRIBUTE_ID_SERVICE_INFOS, 0, "ServiceInfos", false, new ServiceInformation(), Datatype.SEQUENCE ),
            };

        /// <summary>
        /// Must equal the length of ATTRIBUTE_INFO_ARRAY; ids 0 to 9 match their indices one for
        /// one.
        /// </summary>
        public const int NUM_ATTRIBUTES = 10;
        public const int ATTRIBUTE_ID_SERVICE_NAME = 0;
        public const int ATTRIBUTE_ID_UPDATE_TIME = 1;
        public const int ATTRIBUTE_ID_NO_UPDATE_REQUIRED = 2;
        public const int ATTRIBUTE_ID_CONSUME_EIDS = 3;
        public const int ATTRIBUTE_ID_PUBLISH_EIDS = 4;
        public const int ATTRIBUTE_ID_CONSUME_APPS = 5;
        public const int ATTRIBUTE_ID_PUBLISH_APPS = 6;
        public const int ATTRIBUTE_ID_CONSUME_SERVICES = 7;
        public const int ATTRIBUTE_ID_PUBLISH_SERVICES = 8;
        public const int ATTRIBUTE_ID_SERVICE_INFOS = 9;

        public const int ATTRIBUTE_INDEX_SERVICE_NAME = 0;
        public const int ATTRIBUTE_INDEX_UPDATE_TIME = 1;
        public const int ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED = 2;
        public const int ATTRIBUTE_INDEX_CONSUME_EIDS = 3;
        public const int ATTRIBUTE_INDEX_PUBLISH_EIDS = 4;
        public const int ATTRIBUTE_INDEX_CONSUME_APPS = 5;
        public const int ATTRIBUTE_INDEX_PUBLISH_APPS = 6;
        public const int ATTRIBUTE_INDEX_CONSUME_SERVICES = 7;
        public const int ATTRIBUTE_INDEX_PUBLISH_SERVICES = 8;
        public const int ATTRIBUTE_INDEX_SERVICE_INFOS = 9;

        public const string CLASS_NAME = "UserPermissions";

        private string d_serviceName;
        /// <summary>
        /// Nullable, so an unset value stays null instead of 0; init starts both of these as null.
        /// </summary>
        private Int32? d_updateTime;
        private Int32? d_noUpdateRequired;
        private IList<Int32> d_consumeEids;
        private IList<Int32> d_publishEids;
        private IList<Int32> d_consumeApps;
        private IList<Int32> d_publishApps;
        /// <summary>
        /// Unsigned element type, unlike the Int32 lists above.
        /// </summary>
        private IList<UInt32> d_consumeServices;
        private IList<UInt32> d_publishServices;

        /// <summary>
        /// The private setter means only init replaces this list; visitors and manipulators are
        /// handed the same instance.
        /// </summary>
        public IList<ServiceInformation> ServiceInfos { get; private set; }

        public UserPermissions()
        {
            init();
        }

        /// <summary>
        /// The new object is empty and shares no lists with this one.
        /// </summary>
        public object CreateNewInstance()
        {
            return new UserPermissions();
        }

        /// <summary>
        /// Allocates new lists instead of clearing the old ones, so lists obtained earlier from the
        /// accessors keep their contents and are no longer part of this object.
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Unknown ids give null rather than an exception.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME];
                case ATTRIBUTE_ID_UPDATE_TIME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME];
                case ATTRIBUTE_ID_NO_UPDATE_REQUIRED:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED];
                case ATTRIBUTE_ID_CONSUME_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS];
                case ATTRIBUTE_ID_PUBLISH_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS];
                case ATTRIBUTE_ID_CONSUME_APPS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS];
                case ATTRIBUTE_ID_PUBLISH_APPS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS];
                case ATTRIBUTE_ID_CONSUME_SERVICES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES];
                case ATTRIBUTE_ID_PUBLISH_SERVICES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES];
                case ATTRIBUTE_ID_SERVICE_INFOS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_INFOS];
            }
            return null;
        }

        /// <summary>
        /// Passes the field itself, including a null scalar or an empty list. Ids outside 0..9
        /// throw ArgumentException.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    break;
                case ATTRIBUTE_ID_UPDATE_TIME:
                    visitor.visitAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
                    break;
                case ATTRIBUTE_ID_NO_UPDATE_REQUIRED:
                    visitor.visitAttribute(d_noUpdateRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
                    break;
                case ATTRIBUTE_ID_CONSUME_EIDS:
                    visitor.visitAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_EIDS:
                    visitor.visitAttribute(d_publishEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
                    break;
                case ATTRIBUTE_ID_CONSUME_APPS:
                    visitor.visitAttribute(d_consumeApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_APPS:
                    visitor.visitAttribute(d_publishApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
                    break;
                case ATTRIBUTE_ID_CONSUME_SERVICES:
                    visitor.visitAttribute(d_consumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_SERVICES:
                    visitor.visitAttribute(d_publishServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
                    break;
                case ATTRIBUTE_ID_SERVICE_INFOS:
                    visitor.visitAttribute(ServiceInfos, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_INFOS]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits all ten attributes in id order, matching ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
            visitor.visitAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
            visitor.visitAttribute(d_noUpdateRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
            visitor.visitAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            visitor.visitAttribute(d_publishEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
            visitor.visitAttribute(d_consumeApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
            visitor.visitAttribute(d_publishApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
            visitor.visitAttribute(d_consumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
            visitor.visitAttribute(d_publishServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
            visitor.visitAttribute(ServiceInfos, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_INFOS]);
            return 0;
        }

        /// <summary>
        /// The string and the two nullable fields cannot be changed through the value handed over,
        /// so they are reassigned from the manipulator's result. For lists the result is ignored,
        /// so the manipulator must change the list it receives.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    d_serviceName = manipulator.manipulateAttribute(d_serviceName,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    break;
                case ATTRIBUTE_ID_UPDATE_TIME:
                    // d_updateTime may be null when handed in, and whatever the manipulator
                    // returns, null included, becomes the new value.
                    d_updateTime = manipulator.manipulateAttribute(d_updateTime,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
                    break;
                case ATTRIBUTE_ID_NO_UPDATE_REQUIRED:
                    d_noUpdateRequired = manipulator.manipulateAttribute(d_noUpdateRequired,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
                    break;
                case ATTRIBUTE_ID_CONSUME_EIDS:
                    manipulator.manipulateAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_EIDS:
                    manipulator.manipulateAttribute(d_publishEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
                    break;
                case ATTRIBUTE_ID_CONSUME_APPS:
                    manipulator.manipulateAttribute(d_consumeApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_APPS:
                    manipulator.manipulateAttribute(d_publishApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
                    break;
                case ATTRIBUTE_ID_CONSUME_SERVICES:
                    manipulator.manipulateAttribute(d_consumeServices,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
                    break;
                case ATTRIBUTE_ID_PUBLISH_SERVICES:
                    manipulator.manipulateAttribute(d_publishServices,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
                    break;
                case ATTRIBUTE_ID_SERVICE_INFOS:
                    manipulator.manipulateAttribute(ServiceInfos,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_INFOS]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Same handling as ManipulateAttribute, applied to all ten attributes in id order.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_serviceName = manipulator.manipulateAttribute(d_serviceName,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
            d_updateTime = manipulator.manipulateAttribute(d_updateTime,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
            d_noUpdateRequired = manipulator.manipulateAttribute(d_noUpdateRequired,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
            manipulator.manipulateAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            manipulator.manipulateAttribute(d_publishEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
            manipulator.manipulateAttribute(d_consumeApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
            manipulator.manipulateAttribute(d_publishApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
            manipulator.manipulateAttribute(d_consumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
            manipulator.manipulateAttribute(d_publishServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
            manipulator.manipulateAttribute(ServiceInfos, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_INFOS]);
            return 0;
        }

        /// <summary>
        /// The scalar accessors are private, so code outside the class reaches these fields only
        /// through visitors and manipulators.
        /// </summary>
        private void serviceName(string serviceName)
        {
            d_serviceName = serviceName;
        }

        private string getServiceName()
        {
            return d_serviceName;
        }

        private void setUpdateTime(Int32? updateTime)
        {
            d_updateTime = updateTime;
        }

        private Int32? updateTime()
        {
            return d_updateTime;
        }

        private void setNoUpdateRequired(Int32? noUpdateRequired)
        {
            d_noUpdateRequired = noUpdateRequired;
        }

        private Int32? noUpdateRequired()
        {
            return d_noUpdateRequired;
        }

        /// <summary>
        /// Each list accessor returns the stored list itself, so a caller's changes appear in later
        /// visits until Reset replaces the list.
        /// </summary>
        public IList<Int32> consumeEids()
        {
            return d_consumeEids;
        }

        public IList<Int32> publishEids()
        {
            return d_publishEids;
        }

        public IList<Int32> consumeApps()
        {
            return d_consumeApps;
        }

        public IList<Int32> publishApps()
        {
            return d_publishApps;
        }

        public IList<UInt32> consumeServices()
        {
            return d_consumeServices;
        }

        public IList<UInt32> publishServices()
        {
            return d_publishServices;
        }

        /// <summary>
        /// Restores the empty state: no service name, both optional values null, and every list
        /// empty.
        /// </summary>
        private void init()
        {
            d_serviceName = null;
            d_updateTime = null;
            d_noUpdateRequired = null;
            // Each call allocates fresh lists, so every object gets its own list storage.
            d_consumeEids = new List<Int32>();
            d_publishEids = new List<Int32>();
            d_consumeApps = new List<Int32>();
            d_publishApps = new List<Int32>();
            d_consumeServices = new List<UInt32>();
            d_publishServices = new List<UInt32>();
            ServiceInfos = new List<ServiceInformation>();
        }
    }
}
