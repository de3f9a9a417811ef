/*
 * Defines the permission service message types. Request is a choice with a single possible
 * selection, PermissionRequest is the five-field sequence that selection carries, and
 * PermissionResponse is a sequence holding a list of UserPermissions. Each type publishes its
 * schema through a static info array and hands fields to codec visitors and manipulators together
 * with the matching entry. Request starts with no selection, so makePermissionRequest must run,
 * directly or through makeSelection, before its payload can be visited, manipulated or read.
 * PermissionRequest fields all start null, while PermissionResponse holds a list that is empty
 * after construction or reset.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.permsvc {
  /// <summary>
  /// Represents the requests sent by the permission service client to
  /// to the permission service server
  /// </summary>
  class Request : EncodeableChoice, Encodeable
  {
    /// <summary>
    /// With only one selection, the choice has exactly two states: undefined (-1) and permission
    /// request (0).
    /// </summary>
    public const int NUM_SELECTIONS = 1;
    public const int SELECTION_INDEX_PERMISSION_REQUEST = 0;

    public const int SELECTION_ID_UNDEFINED = -1;
    public const int SELECTION_ID_PERMISSION_REQUEST = 0;

    /// <summary>
    /// Holds the single selection's entry at SELECTION_INDEX_PERMISSION_REQUEST.
    /// lookupSelectionInfo, accessSelection and manipulateSelection all read it from there.
    /// </summary>
    public static readonly AttributeInfo[] SELECTION_INFO_ARRAY
      = new AttributeInfo[NUM_SELECTIONS] {
      new AttributeInfo(SELECTION_ID_PERMISSION_REQUEST, 0,
                       "PermissionRequest")
    };

    public const string CLASS_NAME = "Request";

    public Request()
    {
      init();
    }

    /// <exception cref="NotSupportedException">This is not supported for this object.</exception>
    public object Clone()
    {
      throw new NotSupportedException();
    }

    public void reset()
    {
      init();
    }

    /// <summary>
    /// Returns null for any id except SELECTION_ID_PERMISSION_REQUEST, including the undefined id
    /// -1.
    /// </summary>
    public AttributeInfo lookupSelectionInfo(int selectionId)
    {
      switch (selectionId) {
        case SELECTION_ID_PERMISSION_REQUEST: 
          return SELECTION_INFO_ARRAY[
                                    SELECTION_INDEX_PERMISSION_REQUEST];
       default:
         return null;
      }
    }

    /// <summary>
    /// Returns either SELECTION_ID_UNDEFINED or SELECTION_ID_PERMISSION_REQUEST, since init and
    /// makePermissionRequest are the only writers of the field.
    /// </summary>
    public int selectionId()
    {
      return d_selectionId;
    }

    /// <summary>
    /// An unknown id returns -1 and leaves the current selection and payload as they were. A valid
    /// id replaces the payload with a new empty PermissionRequest, even if one was already
    /// selected.
    /// </summary>
    public int makeSelection( int selectionId )
    {
      switch( selectionId ) {
        case SELECTION_ID_PERMISSION_REQUEST: makePermissionRequest(); break;
        default : return -1;
      }
      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// With no selection made, nothing is visited and -1 is returned instead of BRAVELOR_OK.
    /// </summary>
    public int accessSelection( AttributeVisitor visitor )
    {
      switch( d_selectionId ) {
        case SELECTION_ID_PERMISSION_REQUEST: 
          visitor.visitAttribute( d_permissionRequest,
                                  SELECTION_INFO_ARRAY[
                                    SELECTION_INDEX_PERMISSION_REQUEST] );
          break;
        default : return -1;
      }

      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// The payload object is passed and the manipulator's return value is not stored, so decoding
    /// has to fill the existing PermissionRequest in place. As in accessSelection, having no
    /// selection gives -1.
    /// </summary>
    public int manipulateSelection( AttributeManipulator manipulator )
    {
      switch( d_selectionId ) {
        case SELECTION_ID_PERMISSION_REQUEST: 
          manipulator.manipulateAttribute( d_permissionRequest,
                                  SELECTION_INFO_ARRAY[
                                    SELECTION_INDEX_PERMISSION_REQUEST] );
          break;
        default : return -1;
      }

      return (int)StatusCode.BRAVELOR_OK;
    }

    public void makePermissionRequest()
    {
      // reset nulls the old payload first, so calling this again discards any fields already set
      // on an earlier PermissionRequest.
      reset();
      d_permissionRequest = new PermissionRequest();
      d_selectionId = SELECTION_ID_PERMISSION_REQUEST;
    }

    /// <summary>
    /// Returns null while no selection is made, so callers must check for null or call
    /// isPermissionRequest first.
    /// </summary>
    public PermissionRequest permissionRequest()
    {
      if ( SELECTION_ID_PERMISSION_REQUEST == d_selectionId ) {
        return d_permissionRequest;
      }
      return null;
    }

    /// <summary>
    /// Uses the same test as permissionRequest(), so a true result means that method returns a
    /// non-null object.
    /// </summary>
    public bool isPermissionRequest()
    {
      return ( SELECTION_ID_PERMISSION_REQUEST == d_selectionId );
    }

    private void init()
    {
      d_selectionId = SELECTION_ID_UNDEFINED;
      d_permissionRequest       = null;
    }

    /// <summary>
    /// -1 after construction or reset, and set to 0 only by makePermissionRequest.
    /// </summary>
    private int             d_selectionId;

    /// <summary>
    /// Non-null exactly when the selection id is SELECTION_ID_PERMISSION_REQUEST.
    /// </summary>
    private PermissionRequest         d_permissionRequest;
  } // class Request

  /// <summary>
  /// Represents the value for the PermissionRequest selection of the
  /// PermissionRequest.Request sequence
  /// </summary>
  internal class PermissionRequest : EncodeableSequence, Encodeable
  {
    /// <summary>
    /// Indexes and ids are equal for all five fields. The info array is laid out in index order,
    /// and the switches translate ids to those positions.
    /// </summary>
    public const int NUM_ATTRIBUTES = 5;
    public const int ATTRIBUTE_INDEX_CANONICALNAME = 0;
    public const int ATTRIBUTE_INDEX_USERNAME = 1;
    public const int ATTRIBUTE_INDEX_APPNAME = 2;
    public const int ATTRIBUTE_INDEX_SERVICENAME = 3;
    public const int ATTRIBUTE_INDEX_UPDATETIME = 4;

    public const int ATTRIBUTE_ID_CANONICALNAME = 0;
    public const int ATTRIBUTE_ID_USERNAME = 1;
    public const int ATTRIBUTE_ID_APPNAME = 2;
    public const int ATTRIBUTE_ID_SERVICENAME = 3;
    public const int ATTRIBUTE_ID_UPDATETIME = 4;

    /// <summary>
    /// The entry order here is the order in which AccessAttributes and ManipulateAttributes handle
    /// the fields: canonical name, user name, app name, service name, update time.
    /// </summary>
    public static readonly AttributeInfo [] ATTRIBUTE_INFO_ARRAY
     = new AttributeInfo[NUM_ATTRIBUTES] {
        new AttributeInfo(ATTRIBUTE_ID_CANONICALNAME,
                          4,
                          "CanonicalName"),
        new AttributeInfo(ATTRIBUTE_ID_USERNAME,
                          4,
                          "UserName"),
        new AttributeInfo(ATTRIBUTE_ID_APPNAME,
                          4,
                          "AppName"),
       new AttributeInfo(ATTRIBUTE_ID_SERVICENAME,
                          4,
                          "ServiceName"),
       new AttributeInfo(ATTRIBUTE_ID_UPDATETIME,
                          1,
                          "UpdateTime", false)
     };

    public const string CLASS_NAME = "PermissionRequest";

    public PermissionRequest()
    {
      init();
    }

    /// <exception cref="NotSupportedException">This is not supported for this object.</exception>
    public object Clone()
    {
      throw new NotSupportedException();
    }

    public void reset()
    {
      init();
    }

    /// <summary>
    /// Returns null for unknown ids. The access and manipulate methods throw ArgumentException for
    /// the same ids.
    /// </summary>
    public AttributeInfo LookupAttributeInfo(int attributeId)
    {
      switch (attributeId) {
        case ATTRIBUTE_ID_CANONICALNAME:
         return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME];
        case ATTRIBUTE_ID_USERNAME:
         return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME];
        case ATTRIBUTE_ID_APPNAME:
         return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME];
        case ATTRIBUTE_ID_SERVICENAME:
         return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME];
        case ATTRIBUTE_ID_UPDATETIME:
         return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME];
        default:
         return null;
      }
    }
    public int AccessAttribute(AttributeVisitor visitor, int attributeId)
    {
      switch( attributeId ) {
        case ATTRIBUTE_ID_CANONICALNAME:
          visitor.visitAttribute( d_canonicalName,
                                  ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_CANONICALNAME] );
          break;
        case ATTRIBUTE_ID_USERNAME:
          visitor.visitAttribute( d_userName,
                                  ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_USERNAME] );
          break;
        case ATTRIBUTE_ID_APPNAME:
          visitor.visitAttribute( d_appName,
                                  ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_APPNAME] );
         break;
        case ATTRIBUTE_ID_SERVICENAME:
           visitor.visitAttribute( d_serviceName,
                                  ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_SERVICENAME] );
          break;
        case ATTRIBUTE_ID_UPDATETIME:
          visitor.visitAttribute( d_updateTime,
                                  ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_UPDATETIME] );
          break;
        default:
          throw new ArgumentException(
                                  "Invalid attributeid: " + attributeId );
      }
      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// Visits all five fields in index order, including null values, because nothing here skips an
    /// unset field.
    /// </summary>
    public int AccessAttributes(AttributeVisitor visitor)
    {
        visitor.visitAttribute( d_canonicalName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_CANONICALNAME] );
        visitor.visitAttribute( d_userName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_USERNAME] );
        visitor.visitAttribute( d_appName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_APPNAME] );
        visitor.visitAttribute( d_serviceName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_SERVICENAME] );
        visitor.visitAttribute( d_updateTime,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_UPDATETIME] );
      return (int)StatusCode.BRAVELOR_OK;
    }

    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
    {
      switch( attributeId ) {
        case ATTRIBUTE_ID_CANONICALNAME:
          // Each string field takes the manipulator's result through as string, so any non-string
          // result leaves the field null.
          d_canonicalName =
                    manipulator.manipulateAttribute( d_canonicalName,
                                  ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_CANONICALNAME] )
                                                                as string;
          break;
        case ATTRIBUTE_ID_USERNAME:
          d_userName =
                      manipulator.manipulateAttribute( d_userName,
                                    ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_USERNAME] )
                                                                as string;
          break;
        case ATTRIBUTE_ID_APPNAME:
          d_appName =
                      manipulator.manipulateAttribute( d_appName,
                                  ATTRIBUTE_INFO_ARRAY[
                                                ATTRIBUTE_INDEX_APPNAME] )
                                                                 as string;
         break;
        case ATTRIBUTE_ID_SERVICENAME:
          d_serviceName =
                      manipulator.manipulateAttribute( d_serviceName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_SERVICENAME] )
                                                                as string;
          break;
        case ATTRIBUTE_ID_UPDATETIME:
          // The update time is the one non-string field. It takes the result through an explicit
          // int? cast instead of as, and a null result leaves it unset.
          d_updateTime = (int?)
                      manipulator.manipulateAttribute( d_updateTime,
                                ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_UPDATETIME] );
          break;
        default:
          throw new ArgumentException(
                                  "Invalid attributeid: " + attributeId );
      }
      return (int)StatusCode.BRAVELOR_OK;
    }

    public int ManipulateAttributes(AttributeManipulator manipulator)
    {
        // Uses the same field order and conversions as ManipulateAttribute, applied to all five
        // fields in one pass.
        d_canonicalName =
                    manipulator.manipulateAttribute( d_canonicalName,
                                  ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_CANONICALNAME] )
                                                                as string;
        d_userName =
                      manipulator.manipulateAttribute( d_userName,
                                    ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_USERNAME] )
                                                                as string;
        d_appName =
                      manipulator.manipulateAttribute( d_appName,
                                  ATTRIBUTE_INFO_ARRAY[
                                                ATTRIBUTE_INDEX_APPNAME] )
                                                                 as string;
        d_serviceName =
                      manipulator.manipulateAttribute( d_serviceName,
                                ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_SERVICENAME] )
                                                                as string;
        d_updateTime = (int?)
                      manipulator.manipulateAttribute( d_updateTime,
                                ATTRIBUTE_INFO_ARRAY[
                                              ATTRIBUTE_INDEX_UPDATETIME] );
      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// Each setter stores the given value as is, including null, with no validation.
    /// </summary>
    public void setCanonicalName(string canonicalName)
    {
      d_canonicalName = canonicalName;
    }

    public string canonicalName()
    {
      return d_canonicalName;
    }

    public void setUserName(string userName)
    {
      d_userName = userName;
    }

    public string userName()
    {
      return d_userName;
    }

    public void setAppName(string appName)
    {
      d_appName = appName;
    }

    public string appName()
    {
      return d_appName;
    }

    public void setServiceName(string serviceName)
    {
      d_serviceName = serviceName;
    }

    public string serviceName()
    {
      return d_serviceName;
    }

    /// <summary>
    /// Null means no update time, while zero is a distinct value that counts as set.
    /// </summary>
    public void setUpdateTime(int? updateTime)
    {
      d_updateTime = updateTime;
    }

    public int? updateTime()
    {
      return d_updateTime;
    }

    /// <summary>
    /// Every field returns to null, so a reset request visits five null values until the setters or
    /// a manipulator fill it.
    /// </summary>
    private void init()
    {
      d_canonicalName   = null;
      d_userName        = null;
      d_appName         = null;
      d_serviceName     = null;
      d_updateTime      = null;
    }

    private string             d_canonicalName;

    private string             d_userName;

    private string             d_appName;

    private string             d_serviceName;

    private int?               d_updateTime;
  } // class PermissionRequest

  /// <summary>
  /// This class represents the received response from the permission service.
  /// </summary>
  internal class PermissionResponse : EncodeableSequence, Encodeable
  {
    public const int NUM_ATTRIBUTES = 1;
    public const int ATTRIBUTE_ID_PERMISSIONS = 0;
    public const int ATTRIBUTE_INDEX_PERMISSIONS = 0;

    /// <summary>
    /// The single entry carries a fresh UserPermissions and the SEQUENCE datatype, which matches
    /// the element type of the permissions list.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY
        = new AttributeInfo[NUM_ATTRIBUTES] {
        new AttributeInfo(ATTRIBUTE_ID_PERMISSIONS,
                          0,
                          "Permissions", false, new UserPermissions(),
                          Schema.Datatype.SEQUENCE )
    };

    public const string CLASS_NAME = "PermissionResponse";

    public PermissionResponse()
    {
      init();
    }

    /// <exception cref="NotSupportedException">This is not supported for this object.</exception>
    public object Clone()
    {
      throw new NotSupportedException();
    }

    public void reset()
    {
      init();
    }

    public AttributeInfo LookupAttributeInfo(int attributeId)
    {
      switch ( attributeId ) {
        case ATTRIBUTE_ID_PERMISSIONS: return ATTRIBUTE_INFO_ARRAY[
                                                     ATTRIBUTE_INDEX_PERMISSIONS];
        default : return null;
      }
    }

    /// <summary>
    /// Throws for any id but 0, where LookupAttributeInfo returns null instead.
    /// </summary>
    public int AccessAttribute( AttributeVisitor visitor, int attributeId)
    {
      switch ( attributeId ) {
        case ATTRIBUTE_ID_PERMISSIONS:
            visitor.visitAttribute(
                    d_permissions,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
            break;
        default : throw new ArgumentException(
                                    "Invalid attributeid: " + attributeId );
      }
      return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// Visits the list object as a whole. Walking its UserPermissions entries is up to the visitor.
    /// </summary>
    public int AccessAttributes( AttributeVisitor visitor )
    {
      visitor.visitAttribute(
                      d_permissions,
                      ATTRIBUTE_INFO_ARRAY[ ATTRIBUTE_INDEX_PERMISSIONS ] );
      return (int)StatusCode.BRAVELOR_OK;
    }

    public int ManipulateAttribute( AttributeManipulator manipulator,
                                  int attributeId )
    {
      switch ( attributeId ) {
        case ATTRIBUTE_ID_PERMISSIONS:
          // The list is passed and the return value dropped, so a manipulator must add decoded
          // UserPermissions entries to the existing list.
          manipulator.manipulateAttribute(
                      d_permissions,
                      ATTRIBUTE_INFO_ARRAY[
                                      ATTRIBUTE_INDEX_PERMISSIONS]);
          break;
        default : throw new ArgumentException(
                                    "Invalid attributeid: " + attributeId );
      }
     return (int)StatusCode.BRAVELOR_OK;
    }

    public int ManipulateAttributes( AttributeManipulator manipulator )
    {
      manipulator.manipulateAttribute(
                      d_permissions,
                      ATTRIBUTE_INFO_ARRAY[
                                      ATTRIBUTE_INDEX_PERMISSIONS]) ;
     return (int)StatusCode.BRAVELOR_OK;
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers are what the next visit sees.
    /// It is never null after construction or reset.
    /// </summary>
    public IList<UserPermissions> permissions()
    {
      return d_permissions;
    }

    /// <summary>
    /// Replaces the list instead of clearing it. An IList obtained from permissions() before a
    /// reset keeps its old entries and is no longer attached to this response.
    /// </summary>
    private void init()
    {
      d_permissions = new List<UserPermissions>();
    }

    private IList<UserPermissions> d_permissions;

  } // class PermissionResponse
} // namespace
