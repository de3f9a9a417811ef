using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService {
  /// <summary>
  /// Response to a permission request containing a response to a permission or resolution request. 
  /// </summary>
  internal class Response : IEncodableChoice {
    /// <summary>
    /// The selection ids and indexes
    /// </summary>
    public const int NUM_SELECTIONS = 3;
    public const int SELECTION_INDEX_PERMISSION_RESPONSE = 0;
    public const int SELECTION_INDEX_USER_LIST_RESPONSE = 1;
    public const int SELECTION_INDEX_ERROR_INFO = 2;
    public const int SELECTION_ID_UNDEFINED = -1;
    public const int SELECTION_ID_PERMISSION_RESPONSE = 0;
    public const int SELECTION_ID_USER_LIST_RESPONSE = 1;
    public const int SELECTION_ID_ERROR_INFO = 2;

    /// <summary>
    /// The selection information
    /// </summary>
    public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
            new AttributeInfo(
                SELECTION_ID_PERMISSION_RESPONSE, 
                Schema.Datatype.CHOICE, 
                "PermissionResponse"), 
            new AttributeInfo(
                SELECTION_ID_USER_LIST_RESPONSE, 
                Schema.Datatype.CHOICE, 
                "UserListResponse"), 
            new AttributeInfo(
                SELECTION_ID_ERROR_INFO, 
                Schema.Datatype.CHOICE, 
                "PermErrorInfo") };

    /// <summary> 
    /// Constructs a Response object.  
    /// </summary>
    public Response() {
      init();
    }


    /// <summary>
    /// CreateNewInstance method of IEncodable Interface
    /// </summary>
    /// <returns>new object</returns>
    public Object CreateNewInstance() {
      return new Response();
    }

    /// <summary>
    /// Reset method of IEncodable Interface
    /// </summary>
    public void Reset() {
      init();
    }

    /// <summary>
    /// Lookup the attribute information with the specified selectionId.
    /// </summary>
    /// <param name="selectionId"></param>
    /// <returns>the selection identified by selectionId</returns>
    public AttributeInfo lookupSelectionInfo(int selectionId) {
      switch (selectionId) {
        case (SELECTION_ID_PERMISSION_RESPONSE): {
            return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE];
          }
        case (SELECTION_ID_USER_LIST_RESPONSE): {
            return SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_LIST_RESPONSE];
          }
        case (SELECTION_ID_ERROR_INFO): {
            return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO];
          }
        default: return null;
      }
    }

    /// <summary>
    /// Return the selectionid for the choice
    /// </summary>
    public int selectionId() {
      return d_selectionId;
    }

    /// <summary>
    /// Make a selection as identified by selectionId.
    /// </summary>
    /// <param name="selectionId">selectionId to be selected</param>
    /// <returns> 0 on success, a negative value on error</returns>
    public int makeSelection(int selectionId) {
      // An unknown id returns -1 and keeps the current selection.
      switch (selectionId) {
        case (SELECTION_ID_PERMISSION_RESPONSE): {
            makePermissionResponse();
            break;
          }
        case (SELECTION_ID_USER_LIST_RESPONSE): {
            makeUserListResponse();
            break;
          }
        case (SELECTION_ID_ERROR_INFO): {
            makeErrorInfo();
            break;
          }
        default: return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Encode object as per the Bravelor Encoding Schema. The method visitor.visitXXX() is called for the current selected element.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns> 0 on success, a negative value on error</returns>
    public int accessSelection(AttributeVisitor visitor) {
      // With no selection, which is the state after construction or Reset, nothing is visited and
      // -1 is returned.
      switch (d_selectionId) {
        case (SELECTION_ID_PERMISSION_RESPONSE): {
            visitor.visitAttribute(d_permissionResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE]);
            break;
          }
        case (SELECTION_ID_USER_LIST_RESPONSE): {
            visitor.visitAttribute(d_userListResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_LIST_RESPONSE]);
            break;
          }
        case (SELECTION_ID_ERROR_INFO): {
            visitor.visitAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
            break;
          }
        default: return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Manipulate this choice by changing the currently selected element.
    /// </summary>
    /// <param name="manipulator"></param>
    /// <returns> 0 on success, a negative value on error</returns>
    public int manipulateSelection(AttributeManipulator manipulator) {
      // The selected object is handed over in place and the result is discarded, so decoding must
      // fill the instance that makeSelection created.
      switch (d_selectionId) {
        case (SELECTION_ID_PERMISSION_RESPONSE): {
            manipulator.manipulateAttribute(d_permissionResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE]);
            break;
          }
        case (SELECTION_ID_USER_LIST_RESPONSE): {
            manipulator.manipulateAttribute(d_userListResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_LIST_RESPONSE]);
            break;
          }
        case (SELECTION_ID_ERROR_INFO): {
            manipulator.manipulateAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
            break;
          }
        default: return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Sets the current selection to "PermissionResponse".
    /// </summary>    
    void makePermissionResponse() {
      // These make methods are private, so outside code selects only through makeSelection. Reset
      // first clears the other two fields, so only one selection is ever non-null.
      Reset();
      d_permissionResponse = new PermissionResponse();
      d_selectionId = SELECTION_ID_PERMISSION_RESPONSE;
    }

    /// <summary>
    /// Sets the current selection to "UserListResponse".
    /// </summary>   
    void makeUserListResponse() {
      Reset();
      d_userListResponse = new UserListResponse();
      d_selectionId = SELECTION_ID_USER_LIST_RESPONSE;
    }

    /// <summary>
    /// Sets the current selection to "PermErrorInfo".
    /// </summary> 
    void makeErrorInfo() {
      Reset();
      // A new PermErrorInfo starts with code 0, empty strings and a null subcategory.
      d_errorInfo = new PermErrorInfo();
      d_selectionId = SELECTION_ID_ERROR_INFO;
    }

    /// <summary>
    /// Get this Reponse instance as a PermissionResponse instance
    /// </summary>
    /// <returns>The object with the permissionResponse selection</returns>
    public PermissionResponse permissionResponse() {
      // Returns null unless this selection is active, so check isPermissionResponse first.
      if (d_selectionId == SELECTION_ID_PERMISSION_RESPONSE) {
        return d_permissionResponse;
      } else return null;
    }

    /// <summary>
    /// Get this Reponse instance as an UserListResponse instance
    /// </summary>
    /// <returns>The object with the userListResponse selection</returns>
    public UserListResponse userListResponse() {
      if (d_selectionId == SELECTION_ID_USER_LIST_RESPONSE) {
        return d_userListResponse;
      } else return null;
    }

    /// <summary>
    /// Get this Reponse instance as a PermErrorInfo instance
    /// </summary>
    /// <returns>The object with the errorInfo selection</returns>
    public PermErrorInfo errorInfo() {
      if (d_selectionId == SELECTION_ID_ERROR_INFO) {
        return d_errorInfo;
      } else return null;
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_PERMISSION_RESPONSE is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_PERMISSION_RESPONSE is selected, false otherwise</returns>
    public bool isPermissionResponse() {
      return (d_selectionId == SELECTION_ID_PERMISSION_RESPONSE);
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_USER_LIST_RESPONSE is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_USER_LIST_RESPONSE is selected, false otherwise</returns>
    public bool isUserListResponse() {
      return (SELECTION_ID_USER_LIST_RESPONSE == d_selectionId);
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_ERROR_INFO is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_ERROR_INFO is selected, false otherwise</returns>
    public bool isErrorInfo() {
      return (SELECTION_ID_ERROR_INFO == d_selectionId);
    }
    #region Private methods and members
    private PermissionResponse d_permissionResponse;
    private UserListResponse d_userListResponse;
    private PermErrorInfo d_errorInfo;
    private int d_selectionId;
    #endregion
    public const string CLASS_NAME = "Response";

    /// <summary>
    /// Clears all three possible selections and marks the choice as undefined (-1).
    /// </summary>
    void init() {
      d_selectionId = SELECTION_ID_UNDEFINED;
      d_permissionResponse = null;
      d_userListResponse = null;
      d_errorInfo = null;
    }

  }
}
