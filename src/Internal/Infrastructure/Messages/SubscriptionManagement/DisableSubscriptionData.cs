namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    using System;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

    /// <summary>
    /// Class DisableSubscriptionData
    /// </summary>
    internal sealed class DisableSubscriptionData : IEncodableSequence
    {
        //
        // Members
        //


        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 0;
        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "DisableSubscriptionData";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="DisableSubscriptionData"/> class.
        /// </summary>
        public DisableSubscriptionData()
        {
            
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
            // The type carries no fields, so a new instance is the whole of its state.
            return new DisableSubscriptionData();
        }

        /// <summary>
        /// Resets this <see cref="DisableSubscriptionData"/>.
        /// </summary>
        public void Reset()
        {
            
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
            // With no attributes, every id is unknown and gives null.
            return null;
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
            // Nothing is encoded or decoded; the message is just its type, with an empty body.
            return 0;
        }

        /// <summary>
        /// Manipulates the attribute having the specified id using the <paramref name="manip"/>.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <param name="attributeId">AttributeId</param>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            // Every id is invalid because NUM_ATTRIBUTES is 0 and the info array is empty.
            throw new ArgumentException("Invalid attributeid: " + attributeId);
            
        }

        /// <summary>
        /// Accesses the attribute having the specified id using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        /// <param name="attributeId">AttributeId</param>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // For the same reason every single-attribute visit throws, while AccessAttributes
            // returns without visiting anything.
            throw new ArgumentException("Invalid attributeid: " + attributeId);
            
        }

        /// <summary>
        /// Accesses the attributes using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            return 0;
        }

        #endregion

    }
}
