/*
 * Holds a permission service name and a list of integer eids as a two-attribute encodable
 * sequence. Attribute ids map one-to-one to positions in ATTRIBUTE_INFO_ARRAY. The codec's
 * visitors and manipulators reach the two fields either through the id switches or through the
 * all-attributes methods, which handle permissionService first and eids second. A new instance,
 * like one after Reset, starts with an empty string and an empty list.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class Entitlement : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_PERMISSION_SERVICE = 0;
        public const int ATTRIBUTE_ID_EIDS = 1;
        public const int ATTRIBUTE_INDEX_PERMISSION_SERVICE = 0;
        public const int ATTRIBUTE_INDEX_EIDS = 1;
        /// <summary>
        /// Each entry's position must equal its ATTRIBUTE_INDEX_* constant, because the access and
        /// lookup methods index this array by those constants rather than searching by id. The eids
        /// entry also carries Schema.Datatype.INT32 for its elements.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_PERMISSION_SERVICE,
                          4,
                          "permissionService"),
            new AttributeInfo(ATTRIBUTE_ID_EIDS,
                          0,
                          "eids", false, 0, Schema.Datatype.INT32)
        };

        public const string CLASS_NAME = "Entitlement";

        private List<int> d_eids;

        private string d_permissionService;

        public Entitlement()
        {
            init();
        }

        public new object CreateNewInstance()
        {
            return new Entitlement();
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers that add or remove elements change
        /// this object's state.
        /// </summary>
        public List<int>
        eids()
        {
            return d_eids;
        }

        public string permissionService()
        {
            return d_permissionService;
        }

        // Implement 'Encodable' interface
        public int AccessAttribute(AttributeVisitor visitor,
                           int attributeId)
        {
            // An id other than the two known ones falls through the switch: no visitor call is
            // made and 0 is still returned.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PERMISSION_SERVICE:
                    {
                        visitor.visitAttribute(d_permissionService,
                                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);
                    }
                    break;
                case ATTRIBUTE_ID_EIDS:
                    {
                        visitor.visitAttribute<int>(d_eids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
                    }
                    break;
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_permissionService,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);
            visitor.visitAttribute<int>(d_eids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);

            return 0;
        }

        //set functions
        public void
        setEids(List<int> eids)
        {
            // Stores the caller's list reference itself, so later changes made through either
            // reference are seen by both.
            d_eids = eids;
        }

        public void
        setPermissionService(string permissioService)
        {
            d_permissionService = permissioService;
        }

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PERMISSION_SERVICE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE];
                case ATTRIBUTE_ID_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS];
            }
            // Unknown ids give null rather than an exception, so callers must check the result.
            return null;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                               int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PERMISSION_SERVICE:
                    {
                        d_permissionService = manipulator.manipulateAttribute(
                                                         d_permissionService,
                                                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);

                    }
                    break;
                case ATTRIBUTE_ID_EIDS:
                    {
                        // The manipulator's return value is not assigned back, so d_eids keeps
                        // pointing at the same list object and any change has to be made on that
                        // list.
                        manipulator.manipulateAttribute<int>(d_eids,
                                                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);

                        
                    }
                    break;
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_permissionService = manipulator.manipulateAttribute(d_permissionService,
                                     ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);
            manipulator.manipulateAttribute<int>(d_eids,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
            return 0;
        }

        // MANIPULATORS
        public virtual void Reset()
        {
            // Replaces the list with a fresh one instead of clearing it, so a list obtained
            // earlier from eids() keeps its old contents.
            init();
        }

        // PRIVATE MANIPULATORS
        private void init()
        {
            d_permissionService = "";
            d_eids = new List<int>();
        }

        // ACCESSORS
        public string toString()
        {
            // Builds a space-separated dump: for permissionService "svc" and eids [3, 7] the
            // result is "PermissionService = svc; eids = 3 7", and an empty list ends the text at
            // "eids =". This lowercase toString does not override Object.ToString.
            StringBuilder printedElements = new StringBuilder();
            printedElements.Append("PermissionService = ");
            printedElements.Append(d_permissionService);
            printedElements.Append("; eids =");
            for (int i = 0; i < d_eids.Count; i++)
            {
                printedElements.Append(" ");
                printedElements.Append(d_eids[i]);
            }

            return printedElements.ToString();
        }
    }
}
