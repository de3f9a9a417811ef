/*
 * Holds the fields of a service registration request (a service name, a list of service codes, a
 * maximum pending request count, a load value and a list of properties) and exposes them to
 * generic encode and decode code through attribute ids. Each id from 0 to 4 selects one field and
 * the ATTRIBUTE_INFO_ARRAY entry at the matching index, and the visitor and manipulator methods
 * pass that field together with its entry. init sets an empty name, zero counts and fresh lists,
 * and is run both by the constructor and by reset.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// All five attribute methods follow the same id-to-field mapping, and the bulk methods visit
    /// the fields in ascending id order.
    /// </summary>
    class RegistrationRequest : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// Entry order must match the ATTRIBUTE_INDEX constants, which every lookup uses as the
        /// array index. The two list attributes carry an extra false flag and an instance of their
        /// element type, ServiceCodeEntry or ServiceProperty.
        /// </summary>
        public static new AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_NAME, 4, "ServiceName"),
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODES, 0, "ServiceCodes",
    				false, new ServiceCodeEntry()),
            new AttributeInfo(ATTRIBUTE_ID_MAX_PENDING_REQUESTS, 1, "MaxPendingRequests"),
            new AttributeInfo(ATTRIBUTE_ID_LOAD, 1, "Load"),
            new AttributeInfo(ATTRIBUTE_ID_PROPERTIES, 0, "Properties",
    				false, new ServiceProperty())
             };

        /// <summary>
        /// Equals the number of entries in ATTRIBUTE_INFO_ARRAY and the number of cases in each
        /// switch below, so adding an attribute means changing all of them together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        /// <summary>
        /// Indexes and ids share the values 0 to 4, so id n reads entry n; the switches still go
        /// through the index constants, so each id keeps its own entry even if the two sets of
        /// values diverge.
        /// </summary>
        public const int ATTRIBUTE_INDEX_SERVICE_NAME = 0;
        public const int ATTRIBUTE_INDEX_SERVICE_CODES = 1;
        public const int ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS = 2;
        public const int ATTRIBUTE_INDEX_LOAD = 3;
        public const int ATTRIBUTE_INDEX_PROPERTIES = 4;
        public const int ATTRIBUTE_ID_SERVICE_NAME = 0;
        public const int ATTRIBUTE_ID_SERVICE_CODES = 1;
        public const int ATTRIBUTE_ID_MAX_PENDING_REQUESTS = 2;
        public const int ATTRIBUTE_ID_LOAD = 3;
        public const int ATTRIBUTE_ID_PROPERTIES = 4;

        public const String CLASS_NAME = "RegistrationRequest";

        //Service Name attribute: This is the uri of the service
        private String d_serviceName;
        //Service Codes attribute
        private ArrayList d_serviceCodes;

        //Max Pending Requests attribute
        private int d_maxPendingRequests;

        private int d_load;

        private ArrayList d_properties;

        /**
         * default constructor
         */
        public RegistrationRequest() {
            // Runs the same initialisation as reset, so a new request and a reset one have
            // identical state.
            init();
        }

        /**
         * Get the service name for this request. This is the uri of the service.
         */
        public String serviceName() {
            return d_serviceName;
        }

        /**
         * set the service name for this request.
         *
         * @param name
         */
        public void setServiceName(String name) {
            d_serviceName = name;
        }

        /**
         * Get the serviceCodes
         */
        public ArrayList serviceCodes() {
            // Returns the stored list itself, so changes made through it alter this request.
            return d_serviceCodes;
        }

        /**
         * Set the service codes
         *
         * @param codes
         */
        public void setServiceCodes(ArrayList codes) {
            // Stores the caller's list without copying; a null argument is kept as is, and the
            // attribute methods then pass null to the visitor or manipulator.
            d_serviceCodes = codes;
        }

        public int load() {
            return d_load;
        }

        public void setLoad(int load) {
            d_load = load;
        }

        public int maxPendingRequests() {
            return d_maxPendingRequests;
        }

        public void setMaxPendingRequests(int count) {
            d_maxPendingRequests = count;
        }

        public ArrayList properties() {
            return d_properties;
        }

        /// <summary>
        /// Like setServiceCodes, keeps a reference to the caller's list.
        /// </summary>
        public void setProperties(ArrayList properties) {
            d_properties = properties;
        }

        //---------------------------------
        //----- Encodeable interface ------
        //---------------------------------

        public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
            // An id outside 0 to 4 matches no case: the visitor is not called and 0 is still
            // returned.
            switch (attributeId) {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    {
                        visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    }
                    break;
                case ATTRIBUTE_ID_SERVICE_CODES:
                    {
                        visitor.visitAttribute(
                                        d_serviceCodes,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODES]);
                    }
                    break;
                case ATTRIBUTE_ID_MAX_PENDING_REQUESTS:
                    {
                        visitor.visitAttribute(
                                        d_maxPendingRequests,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS]);
                    }
                    break;
                case ATTRIBUTE_ID_LOAD:
                    {
                        visitor.visitAttribute(
                                        d_load,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LOAD]);

                    }
                    break;
                case ATTRIBUTE_ID_PROPERTIES:
                    {
                        visitor.visitAttribute(
                                        d_properties,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTIES]);
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Visits all five fields in ascending id order, each with its matching info entry, and
        /// always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor) {
            visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);

            visitor.visitAttribute(d_serviceCodes, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODES]);

            visitor.visitAttribute(d_maxPendingRequests, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS]);

            visitor.visitAttribute(d_load, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LOAD]);

            visitor.visitAttribute(d_properties, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTIES]);

            return 0;
        }

        /// <summary>
        /// Returns null for an unknown id, unlike the access and manipulate methods, which return 0
        /// either way.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId) {
            switch (attributeId) {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME];
                case ATTRIBUTE_ID_SERVICE_CODES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODES];
                case ATTRIBUTE_ID_MAX_PENDING_REQUESTS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS];
                case ATTRIBUTE_ID_LOAD:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LOAD];
                case ATTRIBUTE_ID_PROPERTIES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTIES];
            }

            //no attribute associated with the given tag...
            return null;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {

            // Scalar fields are replaced by the manipulator's return value. The two lists are
            // passed as references and the return value is discarded, so a manipulator must change
            // the existing list object in place.
            switch (attributeId) {
                case ATTRIBUTE_ID_SERVICE_NAME:
                    {
                        d_serviceName =
                            manipulator.manipulateAttribute(d_serviceName,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    }
                    break;
                case ATTRIBUTE_ID_SERVICE_CODES:
                    {
                        manipulator.manipulateAttribute(
                                                d_serviceCodes,
                                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODES]);
                    }
                    break;
                case ATTRIBUTE_ID_MAX_PENDING_REQUESTS:
                    {
                        d_maxPendingRequests =
                                        manipulator.manipulateAttribute(
                                                d_maxPendingRequests,
                                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS]);
                    }
                    break;
                case ATTRIBUTE_ID_LOAD:
                    {
                        d_load =
                            manipulator.manipulateAttribute(
                                d_load,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LOAD]);
                    }
                    break;
                case ATTRIBUTE_ID_PROPERTIES:
                    {
                        manipulator.manipulateAttribute(
                                                d_properties,
                                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTIES]);
                    }
                    break;
            }

            //no special cleanup, so just return success
            return 0;
        }

        /// <summary>
        /// Same order and same rules as ManipulateAttribute, applied to every field in turn.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator) {
            d_serviceName =
                    manipulator.manipulateAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);

            manipulator.manipulateAttribute(d_serviceCodes, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODES]);

            d_maxPendingRequests =
                    manipulator.manipulateAttribute(d_maxPendingRequests,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MAX_PENDING_REQUESTS]);

            d_load = manipulator.manipulateAttribute(d_load, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LOAD]);

            manipulator.manipulateAttribute(d_properties, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTIES]);

            return 0;
        }

        //---------------------------------
        //------- ManagedObject ----------
        //---------------------------------

        public void reset() {
            // Replaces both lists with new empty ones instead of clearing them, so a list obtained
            // earlier through serviceCodes or properties no longer belongs to this request.
            init();
        }

        private void init() {
            // The name starts empty rather than null and both lists exist, so the attribute
            // methods never see a null here unless a setter supplied one.
            d_serviceName = "";
            d_maxPendingRequests = 0;
            d_load = 0;
            d_serviceCodes = new ArrayList();
            d_properties = new ArrayList();
        }

        //---------------------------------
        //------- ClassCloneable ----------
        //---------------------------------

        public Object Clone() {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
