namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    /// <summary>
    /// Class IgnoredConnectivity
    /// </summary>
    internal sealed class IgnoredConnectivity : IEncodableSequence
    {
        //
        // Members
        //

        /// <summary>
        /// List of PointOfPresence ids on which the consumer
		/// could be possibly connected on for subscription.
        /// This attribute is 'optional'.
        /// </summary>
        private List<String> d_pointOfPresenceIdList;

        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST
        /// </summary>
        private const int ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST = 0;

        /// <summary>
        /// ATTRIBUTE_ID_POINTOFPRESENCEIDLIST
        /// </summary>
        private const int ATTRIBUTE_ID_POINTOFPRESENCEIDLIST = 0;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_POINTOFPRESENCEIDLIST, 
                        4,
                        "pointOfPresenceIdList",
                        false,
                        "",
                        Datatype.STRING)
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "IgnoredConnectivity";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoredConnectivity"/> class.
        /// </summary>
        public IgnoredConnectivity()
        {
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
            return new IgnoredConnectivity();
        }

        /// <summary>
        /// Resets this <see cref="IgnoredConnectivity"/>.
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
                case ATTRIBUTE_ID_POINTOFPRESENCEIDLIST:
                    {
                        // The single attribute is a list of strings, marked by its STRING element
                        // type and empty-string prototype.
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST];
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
            // The list is filled in place and never reassigned, so it must exist before this call.
            manip.manipulateAttribute(d_pointOfPresenceIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST]);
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
                case ATTRIBUTE_ID_POINTOFPRESENCEIDLIST:
                    {
                        manip.manipulateAttribute(d_pointOfPresenceIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST]);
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
        /// Accesses the attribute having the specified id using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        /// <param name="attributeId">AttributeId</param>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_POINTOFPRESENCEIDLIST:
                    {
                        visitor.visitAttribute(d_pointOfPresenceIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST]);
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
            visitor.visitAttribute(d_pointOfPresenceIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_POINTOFPRESENCEIDLIST]);
            return 0;
        }

        /// <summary>
        /// Sets the point of presence id list. 
        /// </summary>
        /// <value>PointOfPresenceIdList</value>
        public void setPointOfPresenceIdList(List<String> value)
        {
            // The list is stored as given, not copied; setting null makes ToString and in-place
            // decoding fail.
            d_pointOfPresenceIdList = value;
        }

        /// <summary>
        /// Retrieves the point of presence id list.
        /// </summary>
        public List<String> pointOfPresenceIdList()
        {
            return d_pointOfPresenceIdList;
        }

        /// <summary>
        /// Strings this instance.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            
            text.Append("{");
            // This loop throws if the list has been set to null; an empty list gives "{}".
            foreach (String point in d_pointOfPresenceIdList)
            {
                // Two ids "a" and "b" give "{ [a]  [b] }", with two spaces between items.
                text.Append(" [" + point + "] ");
            }
            text.Append("}");

            return text.ToString();
        } 
        #endregion

        /// <summary>
        /// Inits this <see cref="IgnoredConnectivity"/>.
        /// </summary>
        private void init()
        {
            // Reset gives a new empty list, so lists handed out earlier keep their contents.
            d_pointOfPresenceIdList = new List<String>();
        }

    }
}
