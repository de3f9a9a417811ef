/*
 * Carries two strings for a logon, the user name and the domain name, and lets the codec read and
 * write them through the shared attribute info array. Whole-object visits and manipulations handle
 * the user name first, then the domain name. Single-attribute calls pick the field by id and throw
 * ArgumentException for any other id. Both fields start as empty strings rather than null.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns {
  /// <summary>
  /// This class represents the user and domain name the API client
  /// identifies itself with when logging on
  /// </summary>
  internal sealed class LogonInfo : EncodeableSequence, Encodeable
  {

    #region Attribute indexes and ids

    public const int NUM_ATTRIBUTES     = 2;
    public const int ATTRIBUTE_INDEX_USERNAME = 0;
    public const int ATTRIBUTE_INDEX_DOMAINNAME = 1;

    public const int ATTRIBUTE_ID_USERNAME = 0;
    public const int ATTRIBUTE_ID_DOMAINNAME = 1;

    /// <summary>
    /// Indexed by the ATTRIBUTE_INDEX constants. LookupAttributeInfo maps ids onto these positions
    /// and returns null for ids it does not know.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY
      = new AttributeInfo[NUM_ATTRIBUTES] {
        new AttributeInfo( ATTRIBUTE_ID_USERNAME, 4,
          "userName", false ),
        new AttributeInfo( ATTRIBUTE_ID_DOMAINNAME, 4,
          "domainName", false )
    };

    public AttributeInfo LookupAttributeInfo( int id )
    {
      switch ( id ) {
      case ATTRIBUTE_ID_USERNAME: return ATTRIBUTE_INFO_ARRAY[
                                                       ATTRIBUTE_INDEX_USERNAME];
      case ATTRIBUTE_ID_DOMAINNAME: return ATTRIBUTE_INFO_ARRAY[
                                                     ATTRIBUTE_INDEX_DOMAINNAME];
      }
      return null;
    }

    #endregion

    public const string CLASS_NAME = "LogonInfo";

    public LogonInfo( )
    {
      init();
    }

    public object Clone( )
    {
      throw new NotSupportedException();
    }

    public void reset()
    {
      init();
    }

    public int ManipulateAttributes( AttributeManipulator manip )
    {
      // The result is read back with as string, so a manipulator that returns anything other than
      // a string leaves the field null instead of throwing.
      d_userName = manip.manipulateAttribute(
        d_userName,
        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]) as string;

      d_domainName = manip.manipulateAttribute(
        d_domainName,
        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]) as string;

      return (int)StatusCode.BRAVELOR_OK;
    }

    public int ManipulateAttribute( AttributeManipulator manip, int attributeId )
    {
      switch ( attributeId ) {
      case ATTRIBUTE_ID_USERNAME:
        d_userName = manip.manipulateAttribute(
          d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]) as string;
        break;

      case ATTRIBUTE_ID_DOMAINNAME:
        d_domainName = manip.manipulateAttribute(
          d_domainName,
          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]) as string;
        break;

      default:
        throw new ArgumentException("Invalid attributeid: " + attributeId);
      }

      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// The value is stored without checks, so null can end up here even though init never produces
    /// it.
    /// </summary>
    public void setUserName( string value )
    {
      d_userName = value;
    }

    public void setDomainName( string value )
    {
      d_domainName = value;
    }

    /// <summary>
    /// Unknown ids throw here, whereas LookupAttributeInfo returns null for them.
    /// </summary>
    public int AccessAttribute( AttributeVisitor visitor, int attributeId )
    {
      switch ( attributeId ) {
      case ATTRIBUTE_ID_USERNAME:
        visitor.visitAttribute(
          d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
        break;
      case ATTRIBUTE_ID_DOMAINNAME:
        visitor.visitAttribute(
          d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME] );
        break;
      default:
        throw new ArgumentException("Invalid attributeid: " + attributeId);
      }
      return (int)StatusCode.BRAVELOR_OK;
    }

    public int AccessAttributes(AttributeVisitor visitor)
    {
      visitor.visitAttribute(
        d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);

      visitor.visitAttribute(
        d_domainName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOMAINNAME]);

      return (int)StatusCode.BRAVELOR_OK;
    }

    public string userName()
    {
      return d_userName;
    }

    public string domainName()
    {
      return d_domainName;
    }

    /// <summary>
    /// Uses empty strings, not null, so a freshly built or reset LogonInfo visits two non-null
    /// values. The permission request type in the permission service messages starts its strings as
    /// null instead.
    /// </summary>
    private void init()
    {
      d_userName    = "";
      d_domainName  = "";
    }

    private string  d_userName;
    private string  d_domainName;

  } // class LogonInfo

} // namespace
