/*
 * Message type holding a user's permissions for one service: a service name, two optional
 * integers, and six integer lists for consumed and published eids, apps and services. The nine
 * attributes are exposed to the codec through visitor and manipulator calls, with ids 0 to 8 equal
 * to their indexes in ATTRIBUTE_INFO_ARRAY. The bulk methods walk all nine in that order. The
 * single-id methods throw ArgumentException on an unknown id, while LookupAttributeInfo returns
 * null. Scalars are reassigned from the manipulator's result, whereas lists are passed as objects
 * and must be changed in place.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.permsvc {
    internal class UserPermissions : EncodeableSequence {
        /// <summary>
        /// Each attribute has an id and an index with the same value. Adding one needs both
        /// constants, an array entry at that index and a case in every switch below.
        /// </summary>
        public const int NUM_ATTRIBUTES = 9;
        public const int ATTRIBUTE_ID_SERVICE_NAME = 0;
        public const int ATTRIBUTE_ID_UPDATE_TIME = 1;
        public const int ATTRIBUTE_ID_NO_UPDATE_REQUIRED = 2;
        public const int ATTRIBUTE_ID_CONSUME_EIDS = 3;
        public const int ATTRIBUTE_ID_PUBLISH_EIDS = 4;
        public const int ATTRIBUTE_ID_CONSUME_APPS = 5;
        public const int ATTRIBUTE_ID_PUBLISH_APPS = 6;
        public const int ATTRIBUTE_ID_CONSUME_SERVICES = 7;
        public const int ATTRIBUTE_ID_PUBLISH_SERVICES = 8;
        public const int ATTRIBUTE_INDEX_SERVICE_NAME = 0;
        public const int ATTRIBUTE_INDEX_UPDATE_TIME = 1;
        public const int ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED = 2;
        public const int ATTRIBUTE_INDEX_CONSUME_EIDS = 3;
        public const int ATTRIBUTE_INDEX_PUBLISH_EIDS = 4;
        public const int ATTRIBUTE_INDEX_CONSUME_APPS = 5;
        public const int ATTRIBUTE_INDEX_PUBLISH_APPS = 6;
        public const int ATTRIBUTE_INDEX_CONSUME_SERVICES = 7;
        public const int ATTRIBUTE_INDEX_PUBLISH_SERVICES = 8;
        public const String CLASS_NAME = "UserPermissions";
        /// <summary>
        /// Entries are in index order, so position n must describe attribute id n. The six list
        /// entries differ only in id and name and all declare INT32 elements.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
			new AttributeInfo(
					ATTRIBUTE_ID_SERVICE_NAME, Schema.Datatype.STRING,"ServiceName"),
			new AttributeInfo(ATTRIBUTE_ID_UPDATE_TIME,
					Schema.Datatype.INT32, "UpdateTime", true),
			new AttributeInfo(ATTRIBUTE_ID_NO_UPDATE_REQUIRED,
					Schema.Datatype.INT32, "NoUpdateRequired"),
			new AttributeInfo(ATTRIBUTE_ID_CONSUME_EIDS,
					Schema.Datatype.SEQUENCE, "ConsumeEids", false,
					-1, Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_PUBLISH_EIDS,
					Schema.Datatype.SEQUENCE, "PublishEids", false,
					-1, Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_CONSUME_APPS,
					Schema.Datatype.SEQUENCE, "ConsumeApps", false,
					-1, Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_PUBLISH_APPS,
					Schema.Datatype.SEQUENCE, "PublishApps", false,
					-1, Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_CONSUME_SERVICES,
					Schema.Datatype.SEQUENCE, "ConsumeServices", false,
					-1, Schema.Datatype.INT32),
			new AttributeInfo(ATTRIBUTE_ID_PUBLISH_SERVICES,
					Schema.Datatype.SEQUENCE, "PublishServices", false,
					-1, Schema.Datatype.INT32) };

        /// <summary>
        /// Null until set; init resets it to null rather than to an empty string.
        /// </summary>
        private String d_serviceName;
        /// <summary>
        /// Nullable, so a missing value is kept apart from 0. Both int? fields start null and
        /// change only through the manipulator or the private setters.
        /// </summary>
        private int? d_updateTime;
        private int? d_noUpdateRequired;
        /// <summary>
        /// The six lists are created empty by init and handed out live by the public getters, so
        /// callers add ids to them directly.
        /// </summary>
        private IList<int> d_consumeEids;
        private IList<int> d_publishEids;
        private IList<int> d_consumeApps;
        private IList<int> d_publishApps;
        private IList<int> d_consumeServices;
        private IList<int> d_publishServices;

        public UserPermissions() {
            init();
        }

        public object Clone() {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces every list with a new one, so lists fetched earlier keep their contents but no
        /// longer belong to this object.
        /// </summary>
        public void reset() {
            init();
        }

        /// <summary>
        /// Unknown ids return null here instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId) {
		    switch (attributeId) {
		    case ATTRIBUTE_ID_SERVICE_NAME: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME];
		    }
		    case ATTRIBUTE_ID_UPDATE_TIME: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME];
		    }
		    case ATTRIBUTE_ID_NO_UPDATE_REQUIRED: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED];
		    }
		    case ATTRIBUTE_ID_CONSUME_EIDS: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS];
		    }
		    case ATTRIBUTE_ID_PUBLISH_EIDS: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS];
		    }
		    case ATTRIBUTE_ID_CONSUME_APPS: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS];
		    }
		    case ATTRIBUTE_ID_PUBLISH_APPS: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS];
		    }
		    case ATTRIBUTE_ID_CONSUME_SERVICES: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES];
		    }
		    case ATTRIBUTE_ID_PUBLISH_SERVICES: {
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES];
		    }
		    }
		    return null;
	    }		

	    /// <summary>
	    /// The getters used below return the same field references that AccessAttributes passes
	    /// directly, so both paths visit the same objects.
	    /// </summary>
	    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
		    switch (attributeId) {
		    case ATTRIBUTE_ID_SERVICE_NAME: {
			    visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
			    break;
		    }
		    case ATTRIBUTE_ID_UPDATE_TIME: {
			    visitor.visitAttribute(updateTime(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
			    break;
		    }
		    case ATTRIBUTE_ID_NO_UPDATE_REQUIRED: {
			    visitor.visitAttribute(d_noUpdateRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_EIDS: {
			    visitor.visitAttribute(consumeEids(),	ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
			    break;
		    }
		    case ATTRIBUTE_ID_PUBLISH_EIDS: {
			    visitor.visitAttribute(publishEids(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_APPS: {
			    visitor.visitAttribute(consumeApps(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
			    break;
		    }
		    case ATTRIBUTE_ID_PUBLISH_APPS: {
			    visitor.visitAttribute(publishApps(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_SERVICES: {
			    visitor.visitAttribute(consumeServices(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
			    break;
		    }
		    case ATTRIBUTE_ID_PUBLISH_SERVICES: {
			    visitor.visitAttribute(publishServices(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
			    break;
		    }
		    // Any id outside 0 to 8, such as 9 or -1, is rejected here.
		    default:
			    throw new ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

	    /// <summary>
	    /// Visits all nine attributes in id order 0 to 8 and returns 0 whatever the visitor does.
	    /// </summary>
	    public int AccessAttributes(AttributeVisitor visitor) {
            visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
            visitor.visitAttribute(updateTime(), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
            visitor.visitAttribute(d_noUpdateRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
			visitor.visitAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
			visitor.visitAttribute(d_publishEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
			visitor.visitAttribute(d_consumeApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
			visitor.visitAttribute(d_publishApps, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
			visitor.visitAttribute(d_consumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
			visitor.visitAttribute(d_publishServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
            return 0;
		}

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
		    switch (attributeId) {
		    case ATTRIBUTE_ID_SERVICE_NAME: {
			    // Scalars take the manipulator's return value, so the manipulator can replace
			    // them, including with null for the int? fields.
			    d_serviceName = manipulator.manipulateAttribute(d_serviceName,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
			    break;
		    }
		    case ATTRIBUTE_ID_UPDATE_TIME: {
			    d_updateTime = manipulator.manipulateAttribute(d_updateTime,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
			    break;
		    }
		    case ATTRIBUTE_ID_NO_UPDATE_REQUIRED: {
			    d_noUpdateRequired = manipulator.manipulateAttribute(d_noUpdateRequired,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_EIDS: {
			    // The result is discarded, so the manipulator must fill or change the list it is
			    // given; returning a new list would have no effect.
			    manipulator.manipulateAttribute(d_consumeEids,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
			    break;
		    }
		    case ATTRIBUTE_ID_PUBLISH_EIDS: {
			    manipulator.manipulateAttribute(d_publishEids,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_APPS: {
			    manipulator.manipulateAttribute(d_consumeApps,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
                break;
			}
		    case ATTRIBUTE_ID_PUBLISH_APPS: {
			    manipulator.manipulateAttribute(d_publishApps,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
			    break;
		    }
		    case ATTRIBUTE_ID_CONSUME_SERVICES: {
			    manipulator.manipulateAttribute(d_consumeServices,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
			    break;
		    }
		    case ATTRIBUTE_ID_PUBLISH_SERVICES: {
			    manipulator.manipulateAttribute(d_publishServices,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
			    break;
		    }
		    default:
			    throw new ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

        /// <summary>
        /// Uses the same order as AccessAttributes and the descriptor array.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator) {
		    d_serviceName = manipulator.manipulateAttribute(d_serviceName,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
		    d_updateTime = manipulator.manipulateAttribute(d_updateTime,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATE_TIME]);
		    d_noUpdateRequired = manipulator.manipulateAttribute(d_noUpdateRequired,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NO_UPDATE_REQUIRED]);
		    manipulator.manipulateAttribute(d_consumeEids,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
		    manipulator.manipulateAttribute(d_publishEids,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_EIDS]);
		    manipulator.manipulateAttribute(d_consumeApps,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_APPS]);
		    manipulator.manipulateAttribute(d_publishApps,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_APPS]);
		    manipulator.manipulateAttribute(d_consumeServices,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SERVICES]);
		    manipulator.manipulateAttribute(d_publishServices,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PUBLISH_SERVICES]);
		    return 0;
	    }

	    /// <summary>
	    /// Private accessors for the scalars, so from outside this class the name and both int?
	    /// values are reached only through the visitor and manipulator methods.
	    /// </summary>
	    private void serviceName(String serviceName) {
		    d_serviceName = serviceName;
	    }

	    private String getServiceName() {
		    return d_serviceName;
	    }

	    private void setUpdateTime(int? updateTime) { 
		    d_updateTime = updateTime; 
	    }

	    private int? updateTime() { 
		    return d_updateTime; 
	    }

	    private void setNoUpdateRequired(int? noUpdateRequired) {
		    d_noUpdateRequired = noUpdateRequired; 
	    }

	    private int? noUpdateRequired() { 
		    return d_noUpdateRequired; 
	    }

	    /// <summary>
	    /// Each getter returns the live list, not a copy.
	    /// </summary>
	    public IList<int> consumeEids() { return d_consumeEids; }
	    public IList<int> publishEids() {  return d_publishEids; }
	    public IList<int> consumeApps() { return d_consumeApps; }
	    public IList<int> publishApps() { return d_publishApps; }
	    public IList<int> consumeServices() { return d_consumeServices; }
	    public IList<int> publishServices() { return d_publishServices; }

	    /// <summary>
	    /// Called by the constructor and reset. Afterwards the name and both int? values are null
	    /// and every list is empty, so a visitor on a fresh object sees null scalars and empty
	    /// lists.
	    /// </summary>
	    private void init() {
		    d_serviceName = null;
            d_updateTime = null;
            d_noUpdateRequired = null;
		    d_consumeEids  = new List<int>();
		    d_publishEids = new List<int>();
		    d_consumeApps	 = new List<int>();
		    d_publishApps = new List<int>();
		    d_consumeServices = new List<int>();
		    d_publishServices = new List<int>();
	    }
    }
}
