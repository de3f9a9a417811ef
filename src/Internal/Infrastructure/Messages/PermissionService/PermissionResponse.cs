using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService {
  /// <summary>
  /// Class holding the user permission information requested.
  /// </summary>
  internal class PermissionResponse : IEncodableSequence {

    /// <summary>
    /// The attribute ids
    /// </summary>
    public const int NUM_ATTRIBUTES = 1;
    public const int ATTRIBUTE_ID_PERMISSIONS = 0;

    /// <summary>
    /// The attribute index
    /// </summary>
    public const int ATTRIBUTE_INDEX_PERMISSIONS = 0;

    /// <summary> 
    /// Constructs a PermissionResponse object.  
    /// </summary>
    public PermissionResponse() {
      init();
    }

    /// <summary>
    /// CreateNewInstance method of IEncodable Interface
    /// </summary>
    /// <returns>new object</returns>
    public Object CreateNewInstance() {
      return new PermissionResponse();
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
      if (attributeId == ATTRIBUTE_ID_PERMISSIONS) {
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS];
      } else {
        return null;
      }
    }

    /// <summary>
    /// AccessAttribute method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
      if (attributeId == ATTRIBUTE_ID_PERMISSIONS) {
        // The list is passed to the visitor as it is, so an empty list is still visited.
        visitor.visitAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
      } else {
        throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// AccessAttribute method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttributes(AttributeVisitor visitor) {
      visitor.visitAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
      return 0;
    }

    /// <summary>
    /// Manipulate an attribute
    /// </summary>
    /// <param name="manipulator"></param>
    /// <param name="attributeId"></param>
    /// <returns></returns>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
      if (attributeId == ATTRIBUTE_ID_PERMISSIONS) {
        // The list is passed in place and the return value is ignored, so decoding has to add
        // entries to the existing list. Replacing it has no effect on d_permissions.
        manipulator.manipulateAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
      } else {
        throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// Manipulate all attributes to this object
    /// </summary>
    /// <param name="manipulator"></param>
    /// <returns></returns>
    public int ManipulateAttributes(AttributeManipulator manipulator) {
      manipulator.manipulateAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
      return 0;
    }

    /// <summary>
    /// Accesses the IList Permissions which is a permission mappings.
    /// </summary>
    /// <returns>list of permissions </returns>
    public IList<UserPermissions> permissions() {
      // Callers get the live list itself, not a copy, so changes they make go into the response.
      return d_permissions;
    }

    #region Private methods and members
    private IList<UserPermissions> d_permissions;

    void init() {
      // Reset swaps in a new empty list. A list obtained earlier from permissions() keeps the old
      // entries and is no longer the one encoded.
      d_permissions = new List<UserPermissions>();
    }

    public const string CLASS_NAME = "PermissionResponse";
    /// <summary>
    /// Permissions is a sequence whose elements are UserPermissions, and the UserPermissions
    /// instance given here is the prototype for new elements.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_PERMISSIONS, 
                Schema.Datatype.SEQUENCE,
                "Permissions",
                false,
                new UserPermissions(),
                Schema.Datatype.SEQUENCE) 
        };
    #endregion
  }
}
