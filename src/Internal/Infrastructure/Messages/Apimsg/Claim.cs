namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg
{
    using System;
    using System.Text;

    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

    
#region Classes

    /// <summary>
    ///  Class <c>Claim</c> Each claim item consists of a key and value. It is used to specify permissions for the application. /// </summary>
    internal sealed class Claim : IEncodableSequence
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// Create an object of type <c>Claim</c>.
        /// </summary>
        public Claim ()
        {
            // Key and value start as empty strings so a new claim can be encoded or printed
            // without setting either.
            Init();
        }

        #endregion
        #region IEncodableSequence implementation
        
        object IEncodable.CreateNewInstance()
        {
            // Factory for the decoder; it always returns a blank Claim.
            return new Claim();
        }
        
        void IEncodable.Reset()
        {
            // Reset puts both strings back to empty, so no claim data survives reuse.
            Init();
        }
        #endregion
        #region Application Properties


        /// <summary>
        /// The claim key(i.e. "giddo-k")
        /// </summary>
        public string key
        {
            get;
            set;
        }
        
        /// <summary>
        /// The claim value(i.e. "true")
        /// </summary>
        public string value
        {
            get;
            set;
        }

        #endregion
        #region Utility

        /// <summary>
        /// Provides attribute information.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Id 0 is key and id 1 is value; any other id throws below.
            if (attributeId == ATTRIBUTE_ID_KEY)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY];
            }

            if (attributeId == ATTRIBUTE_ID_VALUE)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE];
            }

            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }

        /// <summary>
        /// Access the value of the attribute with id <c>attributeId</c> in this object
        /// by calling a suitable overload of the visit() method on <c>visitor</c>.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_KEY)
            {
                visitor.visitAttribute(key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            }
            else if (attributeId == ATTRIBUTE_ID_VALUE)
            {
                visitor.visitAttribute(value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }

            return 0;
        }

        /// <summary>
        ///     Invoke <c>visitor</c> on 
        ///     all ATTRIBUTES of this object passing the AttributeId as a parameter.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Key is visited before value, matching id order and ATTRIBUTE_INFO_ARRAY.
            visitor.visitAttribute(key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            visitor.visitAttribute(value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            return 0;
        }

        /// <summary>
        /// Reference to a attribute manipulator which will manipulate this object
        /// to request to increment the item context for each contained CHOICE or SEQUENCE.  If attributeId
        /// is not the id of an attribute of this class a ArgumentOutOfRangeException will be thrown.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            // Both properties take the manipulator's return value, since strings are replaced and
            // not changed in place.
            if (attributeId == ATTRIBUTE_ID_KEY)
            {
                key = manipulator.manipulateAttribute(key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            }
            else if (attributeId == ATTRIBUTE_ID_VALUE)
            {
                value = manipulator.manipulateAttribute(value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Reference to an attribute manipulator which will manipulate this object
        /// to request to increment the item context for any contained CHOICE or SEQUENCE for all ATTRIBUTES
        /// of this object.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // The order key, value must stay the same as in AccessAttributes.
            key = manipulator.manipulateAttribute(key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            value = manipulator.manipulateAttribute(value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            return 0;
        }

        public override string ToString()
        {
            StringBuilder stringRep = new StringBuilder();
            stringRep.Append("Claim = {");
            stringRep.Append("key: " + key + ", ");
            stringRep.Append("value: " + value);
            stringRep.Append("}");
            return stringRep.ToString();
        }

        /// <summary>
        /// Set all attributes of this Object to their default value.
        /// </summary>
        private void Init()
        {
            key = string.Empty;
            value = string.Empty;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Must match the two entries of ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;

        private const int ATTRIBUTE_ID_KEY = 0;
        private const int ATTRIBUTE_ID_VALUE = 1;

        private const int ATTRIBUTE_INDEX_KEY = 0;
        private const int ATTRIBUTE_INDEX_VALUE = 1;

        /// <summary>
        /// Entries sit at the index equal to their id, 0 for key and 1 for value.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                        ATTRIBUTE_ID_KEY,
                        4,
                        "key",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_VALUE,
                        4,
                        "value",
                        false) // not optional
        };

        #endregion
    }

#endregion

}
