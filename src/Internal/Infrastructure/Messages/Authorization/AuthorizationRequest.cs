/*
 * Holds a single string attribute, the credentials, and exposes it to generic attribute-walking
 * code through the IEncodableSequence members. Visitors receive the current value through
 * AccessAttribute or AccessAttributes. Manipulators return a value that replaces the field through
 * ManipulateAttribute or ManipulateAttributes. The constructor and Reset both run init, so a new
 * or reset request holds an empty string, and setCredentials and credentials set and read the
 * field directly.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    internal class AuthorizationRequest : IEncodableSequence
    {
        /// <summary>
        /// Starts as an empty string, but setCredentials or a manipulator can store any string,
        /// including null.
        /// </summary>
        private string d_credentials;

        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_INDEX_CREDENTIALS = 0;

        public const int ATTRIBUTE_ID_CREDENTIALS = 0;

        public const string CLASS_NAME = "AuthorizationRequest";

        /// <summary>
        /// Has one entry, located by ATTRIBUTE_INDEX_CREDENTIALS. The id and the index are both 0
        /// here but are used separately: the id is what callers pass and the index is the array
        /// slot.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_CREDENTIALS,
                4,
                "resultText", false)
        };

        /// <summary>
        /// Returns null for an unknown id, whereas ManipulateAttribute and AccessAttribute throw
        /// ArgumentException for the same input.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_CREDENTIALS)
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS];
            else
                return null;
        }

        public AuthorizationRequest()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new AuthorizationRequest();
        }

        public void Reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The manipulator's result is cast back to string and replaces the field; a result of
            // any other type throws InvalidCastException.
            d_credentials = (string)manip.manipulateAttribute(
                d_credentials,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CREDENTIALS:
                    d_credentials = (string) manip.manipulateAttribute(
                        d_credentials, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);
                    break;

                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        /// <summary>
        /// Sets the credentials attribute value in this authorization
        /// request to the specified "credentials".
        /// </summary>
        /// <param name="credentials">The credentials to store.</param>
        public void setCredentials(string credentials)
        {
            d_credentials = credentials;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CREDENTIALS:
                    visitor.visitAttribute(d_credentials, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);
                    break;

                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_credentials, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);

            return 0;
        }

        public string credentials()
        {
            return d_credentials;
        }

        private void init()
        {
            d_credentials = "";
        }
    }
}
