/*
 * Carries one string attribute, the credentials, for the encodeable codec. Visitors read the
 * value, and manipulators supply its new value through their return value. Attribute id and index
 * are both 0. Any other id throws ArgumentException, except in LookupAttributeInfo, which returns
 * null.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class AuthorizationRequest:EncodeableSequence, Encodeable, ICloneable
    {
    public const int     NUM_ATTRIBUTES           = 1;
    //attribute indexes
    public const int     ATTRIBUTE_INDEX_CREDENTIALS    = 0;
    public const int     ATTRIBUTE_ID_CREDENTIALS       = 0;

    public const string CLASS_NAME = "AuthorizationRequest";

    /// <summary>
    /// The single entry describes a non-array attribute sized as Constants.SIZE_STRING, with no
    /// default value or native type given.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY ={
         new AttributeInfo(
            ATTRIBUTE_INDEX_CREDENTIALS,
            Constants.SIZE_STRING,
             "resultText",
             /*isArray=*/ false),
     };

    //PRIVATE ATTRIBUTES
    private string d_credentials;

       public AttributeInfo LookupAttributeInfo(int id)
       {
           switch (id)
           {
               case ATTRIBUTE_INDEX_CREDENTIALS:
                   {
                       return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS];
                   }
           }

           return null;
       }

    // CREATORS
    public AuthorizationRequest() { init(); }
    /// <summary>
    /// Always throws NotSupportedException, so requests cannot be copied through ICloneable.
    /// </summary>
    public object Clone()
    {
        throw new NotSupportedException();
    }

    // MANIPULATORS
    public void reset()
    {
        init();
    }

    public int ManipulateAttributes(AttributeManipulator manip)
    {
        // The returned object is cast to string and replaces d_credentials, so whatever the
        // manipulator returns, null included, becomes the new credentials.
        d_credentials = (string)manip.manipulateAttribute(
            d_credentials, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);

        return 0;
    }

    public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
    {
        switch (attributeId)
        {
            case ATTRIBUTE_ID_CREDENTIALS:
                {
                    // Same replacement as in ManipulateAttributes, reached only for id 0.
                    d_credentials = (string)manip.manipulateAttribute(
                    d_credentials, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);
                }
                break;

            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId + ".");
                }
        }
       return 0;
    }

    // MUTATORS

    public void  setCredentials(string credentials)
    {
        this.d_credentials = credentials;
    }

    // ACCESSORS

    public int AccessAttribute(AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId)
        {
            case ATTRIBUTE_ID_CREDENTIALS:
                {
                    visitor.visitAttribute(
                        d_credentials,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);
                }
                break;

            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId + ".");
                }
        }

        return 0;
    }

    public int AccessAttributes(AttributeVisitor visitor)
    {
        visitor.visitAttribute(
            d_credentials,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CREDENTIALS]);

        return 0;
    }

    public string credentials()
    {
        return d_credentials;
    }

    /// <summary>
    /// Credentials start as an empty string rather than null, both after construction and after
    /// reset.
    /// </summary>
    private void init()
    {
        d_credentials = "";
    }
    }
}
