using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService {
  /// <summary>
  /// Permission request sent to the resolver requesting valid permissions for a list of users and/or a list of securities.
  /// </summary> 
  internal class Request : IEncodableChoice {
    /// <summary> 
    /// Constructs a Request object.  
    /// </summary>
    public Request() {
      init();
    }

    /// <summary>
    /// CreateNewInstance method of IEncodable Interface
    /// </summary>
    /// <returns>new object</returns>
    public Object CreateNewInstance() {
      return new Request();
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
      // PermissionRequest is the only selection, and any other id returns null.
      if (selectionId == SELECTION_ID_PERMISSION_REQUEST) {
        return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_REQUEST];
      } else {
        return null;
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
      // An unknown id returns -1 and leaves the current selection unchanged.
      if (selectionId == SELECTION_ID_PERMISSION_REQUEST) {
        makePermissionRequest();
      } else {
        return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Encode object as per the Bravelor Encoding Schema. The method visitor.visitXXX() is called for the current selected element.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns> 0 on success, a negative value on error</returns>
    public int accessSelection(AttributeVisitor visitor) {
      // Until makePermissionRequest or makeSelection(0) is called, nothing is visited and -1 is
      // returned.
      if (d_selectionId == SELECTION_ID_PERMISSION_REQUEST) {
        visitor.visitAttribute(d_permissionRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_REQUEST]);
      } else {
        return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Manipulate this choice by changing the currently selected element.
    /// </summary>
    /// <param name="manipulator"></param>
    /// <returns> 0 on success, a negative value on error</returns>
    public int manipulateSelection(AttributeManipulator manipulator) {
      if (d_selectionId == SELECTION_ID_PERMISSION_REQUEST) {
        manipulator.manipulateAttribute(d_permissionRequest, SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_REQUEST]);
      } else {
        return SELECTION_ID_UNDEFINED;
      }

      return 0;
    }

    /// <summary>
    /// Sets the current selection to "PermissionRequest".
    /// </summary> 
    public void makePermissionRequest() {
      // Reset clears any earlier request, so each call starts with a fresh PermissionRequest whose
      // fields are all null.
      Reset();
      d_permissionRequest = new PermissionRequest();
      d_selectionId = SELECTION_ID_PERMISSION_REQUEST;
    }

    /// <summary>
    /// Get this Request instance as a PermissionRequest instance
    /// </summary>
    /// <returns>The object with the permissionRequest selection</returns>
    public PermissionRequest permissionRequest() {
      if (d_selectionId == SELECTION_ID_PERMISSION_REQUEST) {
        return d_permissionRequest;
      } else return null;
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_PERMISSION_REQUEST is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_PERMISSION_REQUEST is selected, false otherwise</returns>
    public bool isPermissionRequest() {
      return (d_selectionId == SELECTION_ID_PERMISSION_REQUEST);
    }
    #region Private methods and members
    private PermissionRequest d_permissionRequest;
    private int d_selectionId;

    /// <summary>
    /// Constants
    /// </summary>
    public const int NUM_SELECTIONS = 1;
    public const int SELECTION_INDEX_PERMISSION_REQUEST = 0;
    public const int SELECTION_ID_UNDEFINED = -1;
    public const int SELECTION_ID_PERMISSION_REQUEST = 0;

    public const string CLASS_NAME = "Request";
    public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = { 
            new AttributeInfo(
                SELECTION_ID_PERMISSION_REQUEST, 
                Schema.Datatype.CHOICE, 
                "PermissionRequest") };

    /// <summary>
    /// -1 means no selection has been made; permissionRequest() returns null in this state.
    /// </summary>
    void init() {
      d_selectionId = SELECTION_ID_UNDEFINED;
      d_permissionRequest = null;
    }

    #endregion
  }

}
