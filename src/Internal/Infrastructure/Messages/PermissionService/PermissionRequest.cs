/*
 * Holds the five values of a permission request, four strings and a nullable integer, and exposes
 * them to the codec through the IEncodableSequence members. Each value has an attribute id, and
 * the switch statements map that id to a slot in ATTRIBUTE_INFO_ARRAY. The visitor or manipulator
 * is then handed both the field and that slot's AttributeInfo. AccessAttributes and
 * ManipulateAttributes walk all five fields in index order, while the single-attribute forms pick
 * one field by id. Both the constructor and Reset go through init, so a fresh or reset request has
 * every field null.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService {
  /// <summary>
  /// A permission request sent to the permission service.
  /// </summary>
  internal class PermissionRequest : IEncodableSequence {
    /// <summary> 
    /// Constructs a PermissionRequest object.  
    /// </summary>
    public PermissionRequest() {
      // The starting state comes from init, which Reset also uses, so the defaults only need
      // changing in that one place.
      init();
    }

    /// <summary>
    /// CreateNewInstance method of IEncodable Interface
    /// </summary>
    /// <returns>new object</returns>
    public Object CreateNewInstance() {
      // Returns a new empty instance; no field of this object is carried over to it.
      return new PermissionRequest();
    }

    /// <summary>
    /// Reset method of IEncodable Interface
    /// </summary>
    public void Reset() {
      init();
    }

    /// <summary>
    /// Lookup the attribute information with the specified AttributeId.
    /// </summary>
    /// <param name="attributeId"></param>
    /// <returns>the attribute identified by attributeId</returns>
    public AttributeInfo LookupAttributeInfo(int attributeId) {
      // Unknown ids give null here, unlike the ArgumentException thrown by AccessAttribute and
      // ManipulateAttribute, so a caller can probe an id without catching. For example, id 3
      // returns slot 3, the ServiceName entry, and id 5 returns null.
      switch (attributeId) {
        case (ATTRIBUTE_ID_CANONICALNAME): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME];
          }
        case (ATTRIBUTE_ID_USERNAME): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME];
          }
        case (ATTRIBUTE_ID_APPNAME): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME];
          }
        case (ATTRIBUTE_ID_SERVICENAME): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME];
          }
        case (ATTRIBUTE_ID_UPDATETIME): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME];
          }
        default: return null;
      }
    }

    /// <summary>
    /// AccessAttribute method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
      switch (attributeId) {
        case (ATTRIBUTE_ID_CANONICALNAME): {
            visitor.visitAttribute(d_canonicalName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME]);
            break;
          }
        case (ATTRIBUTE_ID_USERNAME): {
            visitor.visitAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
            break;
          }
        case (ATTRIBUTE_ID_APPNAME): {
            visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            break;
          }
        case (ATTRIBUTE_ID_SERVICENAME): {
            visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            break;
          }
        case (ATTRIBUTE_ID_UPDATETIME): {
            visitor.visitAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME]);
            break;
          }
        // Any id outside 0 to 4 is rejected with an exception, so the 0 below is returned only
        // after a valid id was visited.
        default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// AccessAttributes method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttributes(AttributeVisitor visitor) {
      // Fields are visited in the same order as their slots, CanonicalName first and UpdateTime
      // last.
      visitor.visitAttribute(d_canonicalName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME]);
      visitor.visitAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
      visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
      visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
      visitor.visitAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME]);
      return 0;
    }

    /// <summary>
    /// Manipulate an attribute
    /// </summary>
    /// <param name="manipulator"></param>
    /// <param name="attributeId"></param>
    /// <returns></returns>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
      switch (attributeId) {
        case (ATTRIBUTE_ID_CANONICALNAME): {
            // The manipulator's return value is stored back into the field because a string or
            // int? field cannot be changed in place; this assignment is how a new value reaches
            // the object.
            d_canonicalName = manipulator.manipulateAttribute(d_canonicalName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME]);
            break;
          }
        case (ATTRIBUTE_ID_USERNAME): {
            d_userName = manipulator.manipulateAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
            break;
          }
        case (ATTRIBUTE_ID_APPNAME): {
            d_appName = manipulator.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            break;
          }
        case (ATTRIBUTE_ID_SERVICENAME): {
            d_serviceName = manipulator.manipulateAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            break;
          }
        case (ATTRIBUTE_ID_UPDATETIME): {
            d_updateTime = manipulator.manipulateAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME]);
            break;
          }
        default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// Manipulate all attributes to this object
    /// </summary>
    /// <param name="manipulator"></param>
    /// <returns></returns>
    public int ManipulateAttributes(AttributeManipulator manipulator) {
      // All five fields are rewritten in index order, and 0 is returned whatever the manipulator
      // does.
      d_canonicalName = manipulator.manipulateAttribute(d_canonicalName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANONICALNAME]);
      d_userName = manipulator.manipulateAttribute(d_userName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERNAME]);
      d_appName = manipulator.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
      d_serviceName = manipulator.manipulateAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
      d_updateTime = manipulator.manipulateAttribute(d_updateTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UPDATETIME]);
      return 0;
    }

    /// <summary>
    /// Set the CanonicalName field
    /// </summary>
    public void setCanonicalName(String canonicalName) {
      d_canonicalName = canonicalName;
    }

    /// <summary>
    /// Get the CanonicalName field
    /// </summary>
    public String canonicalName() {
      // Returns the stored value as it is, which is null if it was never set or after Reset.
      return d_canonicalName;
    }

    /// <summary>
    /// Set the UserName field
    /// </summary>
    public void setUserName(String userName) {
      d_userName = userName;
    }

    /// <summary>
    /// Get the UserName field
    /// </summary>
    public String userName() {
      return d_userName;
    }

    /// <summary>
    /// Set the AppName field
    /// </summary>
    public void setAppName(String appName) {
      d_appName = appName;
    }

    /// <summary>
    /// Get the AppName field
    /// </summary>
    public String appName() {
      return d_appName;
    }

    /// <summary>
    /// Set the ServiceName field
    /// </summary>
    public void setServiceName(String serviceName) {
      d_serviceName = serviceName;
    }

    /// <summary>
    /// Get the ServiceName field
    /// </summary>
    public String serviceName() {
      return d_serviceName;
    }

    /// <summary>
    /// Set the UpdateTime field
    /// </summary>
    public void setUpdateTime(int? updateTime) {
      // Null means no update time is set, which is kept distinct from an update time of 0.
      d_updateTime = updateTime;
    }

    /// <summary>
    /// Get the UpdateTime field
    /// </summary>
    public int? updateTime() {
      return d_updateTime;
    }
    #region Private members
    /// <summary>
    /// Backing fields for the five attributes; init sets every one of them to null.
    /// </summary>
    private string d_canonicalName;
    private string d_userName;
    private string d_appName;
    private string d_serviceName;
    private int? d_updateTime;

    /// <summary>
    /// Each id equals its index, so the switches pair id N with slot N of ATTRIBUTE_INFO_ARRAY.
    /// Changing an id without its index, or reordering the array, would pair a field with the wrong
    /// name and datatype.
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

    public const string CLASS_NAME = "PermissionRequest";
    /// <summary>
    /// This array is shared by every instance, and its entries must stay in index order. Only the
    /// UpdateTime entry is typed INT32 and passes a fourth argument of false, which the string
    /// entries omit.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_CANONICALNAME, 
                Schema.Datatype.STRING,
                "CanonicalName"),
            new AttributeInfo(
                ATTRIBUTE_ID_USERNAME, 
                Schema.Datatype.STRING,
                "UserName"),
            new AttributeInfo(
                ATTRIBUTE_ID_APPNAME, 
                Schema.Datatype.STRING,
                "AppName"),
            new AttributeInfo(
                ATTRIBUTE_ID_SERVICENAME, 
                Schema.Datatype.STRING,
                "ServiceName"),
            new AttributeInfo(
                ATTRIBUTE_ID_UPDATETIME, 
                Schema.Datatype.INT32,
                "UpdateTime",
                false) 
        };

    /// <summary>
    /// Sets all five fields to null; because Reset reuses this, a reused request keeps no values
    /// from its earlier use.
    /// </summary>
    void init() {
      d_canonicalName = null;
      d_userName = null;
      d_appName = null;
      d_serviceName = null;
      d_updateTime = null;
    }
    #endregion
  }
}
