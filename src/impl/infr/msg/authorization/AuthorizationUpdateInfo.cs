/*
 * Holds one of two authorization update alternatives, a revoked value or a changed-permissions
 * value, as a choice tracked by d_selectionId. A make method, called directly or through
 * makeSelection, clears both slots, creates the chosen value and records its id. The typed
 * accessors then return it, and manipulateSelection and accessSelection pass it with its attribute
 * metadata to a manipulator or visitor. Until a selection is made, the id is
 * SELECTION_ID_UNDEFINED and those two methods return -1.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.authorization {


using System;//string

using Talrotrolp.Bravelor.impl.infr.io;//BufferUtilities
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

 
internal class AuthorizationUpdateInfo : EncodeableChoice, Encodeable, ICloneable {
  private AuthorizationRevokedValue d_revokedValue;
  private PermissionsChangedValue d_permissionsChangedValue;
  /// <summary>
  /// -1 when no alternative is selected, otherwise 0 or 1; only the slot matching it is non-null.
  /// </summary>
  private int             d_selectionId;
  
  public const int NUM_SELECTIONS = 2;

  public const int SELECTION_INDEX_REVOCKED_VALUE = 0;

  /// <summary>
  /// Indexed by selection index. Because the index and id constants share the values 0 and 1, the
  /// dispatch methods can index it using either.
  /// </summary>
  public static readonly AttributeInfo[]SELECTION_INFO_ARRAY = {
      new AttributeInfo(SELECTION_INDEX_REVOCKED_VALUE,
                              0, 
                              "revokedValue"
                              ), // data_type_id, data_type_version_id, attribute_name
      new AttributeInfo(SELECTION_INDEX_PERMISSION_CHANGED_VALUE,
                              0, 
                              "permissionChangedValue"
                              )      
  };
  public const int SELECTION_INDEX_PERMISSION_CHANGED_VALUE = 1;
  public const int SELECTION_INDEX_PRIVILEGECHANGE_INFO = 2;

  public const int SELECTION_ID_UNDEFINED = -1;
  public const int SELECTION_ID_REVOCKED_VALUE = 0;
  public const int SELECTION_ID_PERMISSION_CHANGED_VALUE = 1;

  public const string CLASS_NAME = "AuthorizationUpdateInfo";

  public AuthorizationUpdateInfo() {
    init();
  }

  /// <summary>
  /// Cloning is not supported, and every call throws.
  /// </summary>
  public Object Clone() {
    throw new System.NotSupportedException();
  }
  
  public void  reset() {
    init();
  }
  
  /// <summary>
  /// Maps a selection index to its attribute metadata; any other index, including
  /// SELECTION_INDEX_PRIVILEGECHANGE_INFO, returns null.
  /// </summary>
  public AttributeInfo lookupSelectionInfo(int id) {
    int _switch_id = id;
    switch(_switch_id) {
    case  SELECTION_INDEX_REVOCKED_VALUE:
        return SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCKED_VALUE];

    case  SELECTION_INDEX_PERMISSION_CHANGED_VALUE:
        return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE];
    
    default:
        return null;
    }
  }
  
  /// <summary>
  /// Returns 0 after switching to the requested alternative. An unknown id returns -1 and keeps the
  /// current selection.
  /// </summary>
  public int makeSelection(int selectionId) {
    int _switch_id1 = selectionId;
    switch(_switch_id1) {
    case  SELECTION_ID_REVOCKED_VALUE:
        makeRevokedValue();
        break;
    case  SELECTION_ID_PERMISSION_CHANGED_VALUE:
        makePermissionChangedValue();
        break;
    default:
        return -1;
    }
  
    return 0;
  }

  public void makeRevokedValue() {
    // reset drops any previous alternative, so switching the selection discards the old value.
    reset();
    d_revokedValue = new AuthorizationRevokedValue();
    d_selectionId = SELECTION_ID_REVOCKED_VALUE;
  }

  public void makePermissionChangedValue() {
    reset();
    d_permissionsChangedValue = new PermissionsChangedValue();
    d_selectionId = SELECTION_ID_PERMISSION_CHANGED_VALUE;
  }

  /// <summary>
  /// Passes the selected value and its metadata to the manipulator. rc stays 0, so the result is 0
  /// after dispatch and -1 when nothing is selected.
  /// </summary>
  public int manipulateSelection(AttributeManipulator manip) {
    int rc=0;
    switch (d_selectionId) {
    case SELECTION_ID_REVOCKED_VALUE: {
        Encodeable ptr = d_revokedValue;  
        manip.manipulateAttribute(ptr, SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCKED_VALUE]);
        break;
    }
    case SELECTION_ID_PERMISSION_CHANGED_VALUE: {
        Encodeable ptr = d_permissionsChangedValue; 
        manip.manipulateAttribute(ptr, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE]);
        break;
    }
    default:
        return -1;
    }

    return rc;
  }
  public int selectionId() {
    return d_selectionId;
  }
  
  /// <summary>
  /// Read-only counterpart of manipulateSelection, with the same return codes.
  /// </summary>
  public int accessSelection(AttributeVisitor visitor) {
    int rc=0;
    switch (d_selectionId) {
    case SELECTION_ID_REVOCKED_VALUE: {
      Encodeable ptr = d_revokedValue; 
      visitor.visitAttribute(ptr, SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCKED_VALUE]);
      break;
    }
    case SELECTION_ID_PERMISSION_CHANGED_VALUE: {
      Encodeable ptr = d_permissionsChangedValue;  
      visitor.visitAttribute(ptr, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE]);
      break;
    }
    default:
        return -1;
    }

    return rc;
  }

    /// <summary>
    /// Returns null when the other alternative is selected or none is, so a null result does not by
    /// itself say which case applies; selectionId does.
    /// </summary>
    public AuthorizationRevokedValue revokedValue()
    {
        if (d_selectionId == SELECTION_ID_REVOCKED_VALUE)
        {
            return d_revokedValue;
        }
        return null;
    }
    
    public PermissionsChangedValue permissionChangedValue()
    {
        if (d_selectionId == SELECTION_ID_PERMISSION_CHANGED_VALUE)
        {
            return d_permissionsChangedValue;
        }
        return null;
    }
  public void init() {
    d_selectionId = SELECTION_ID_UNDEFINED;
    d_revokedValue = null;
    d_permissionsChangedValue = null;
  }
}
}
