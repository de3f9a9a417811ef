/*
 * A choice type that holds at most one of three alternatives: a permission response, a user list
 * response or an error info. d_selectionId records which one is live. makeSelection resets
 * everything and creates a fresh instance of the chosen alternative, so the other two fields stay
 * null. accessSelection and manipulateSelection dispatch on the current selection and return -1
 * when nothing is selected. The typed getters return null unless their alternative is the selected
 * one.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.permsvc
{
using System;

using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;
using EncodeableChoice = Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableChoice;
using AttributeInfo = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo;
using AttributeManipulator = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator;
using AttributeVisitor = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor;

internal class Response : EncodeableChoice, Encodeable
{
    private PermissionResponse d_permissionResponse;
    private UserListResponse d_userListResponse;
    private PermErrorInfo d_errorInfo;
    private int d_selectionId;


    // CONSTANTS
    public const int NUM_SELECTIONS = 3;

    public const int SELECTION_INDEX_PERMISSION_RESPONSE = 0;
    public const int SELECTION_INDEX_USER_LIST_RESPONSE = 1;
    public const int SELECTION_INDEX_ERROR_INFO = 2;

    /// <summary>
    /// Marks the state where nothing is selected, and is also the value returned for an unknown id
    /// or a missing selection.
    /// </summary>
    public const int SELECTION_ID_UNDEFINED = -1;
    public const int SELECTION_ID_PERMISSION_RESPONSE = 0;
    public const int SELECTION_ID_USER_LIST_RESPONSE = 1;
    public const int SELECTION_ID_ERROR_INFO = 2;

    /// <summary>
    /// Shared by all instances; each alternative is described by its id, a second argument of 0 and
    /// its name.
    /// </summary>
    public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[]
    {
        new AttributeInfo(SELECTION_ID_PERMISSION_RESPONSE,
                          0,
                          "PermissionResponse"),
        new AttributeInfo(SELECTION_ID_USER_LIST_RESPONSE,
                          0,
                          "UserListResponse"),
        new AttributeInfo(SELECTION_ID_ERROR_INFO,
                          0,
                          "PermErrorInfo")
    };

    public const string CLASS_NAME = "Response";

    public Response()
    {
        init();
    }

    // MANIPULATORS
    public object Clone()
    {
        throw new System.NotSupportedException();
    }

    public void reset()
    {
        init();
    }

    /// <summary>
    /// An unknown selection id gives null.
    /// </summary>
    public AttributeInfo lookupSelectionInfo(int selectionId)
    {
        switch (selectionId) {
            case SELECTION_ID_PERMISSION_RESPONSE: {
                return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE];
            }
            case SELECTION_ID_USER_LIST_RESPONSE: {
                return SELECTION_INFO_ARRAY[SELECTION_INDEX_USER_LIST_RESPONSE];
            }
            case SELECTION_ID_ERROR_INFO: {
                return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO];
            }

            default:
                return null;
        }
    }

    public int selectionId()
    {
        return this.d_selectionId;
    }

    /// <summary>
    /// Returns 0 on success. An unknown id returns -1 and leaves the current selection untouched,
    /// while choosing the current selection again replaces its instance with a new one.
    /// </summary>
    public int makeSelection(int selectionId)
    {
        switch (selectionId) {
            case SELECTION_ID_PERMISSION_RESPONSE: {
                makePermissionResponse();
                return 0;
            }
            case SELECTION_ID_USER_LIST_RESPONSE: {
                makeUserListResponse();
                return 0;
            }
            case SELECTION_ID_ERROR_INFO: {
                makeErrorInfo();
                return 0;
            }

            default:
                return SELECTION_ID_UNDEFINED;
        }
    }


    // ACCESSORS
    public int accessSelection(AttributeVisitor visitor)
    {
        // With nothing selected the visitor is not called and -1 is returned.
        switch (this.d_selectionId) {
            case SELECTION_ID_PERMISSION_RESPONSE: {
                visitor.visitAttribute(this.d_permissionResponse,
                                       SELECTION_INFO_ARRAY
                                           [SELECTION_INDEX_PERMISSION_RESPONSE]);
                return 0;
            }
            case SELECTION_ID_USER_LIST_RESPONSE: {
                visitor.visitAttribute(this.d_userListResponse,
                                       SELECTION_INFO_ARRAY
                                           [SELECTION_INDEX_USER_LIST_RESPONSE]);
                return 0;
            }
            case SELECTION_ID_ERROR_INFO: {
                visitor.visitAttribute(this.d_errorInfo,
                                       SELECTION_INFO_ARRAY
                                           [SELECTION_INDEX_ERROR_INFO]);
                return 0;
            }

            default:
                return SELECTION_ID_UNDEFINED;
        }
    }

    public int manipulateSelection(AttributeManipulator manipulator)
    {
        switch (this.d_selectionId) {
            case SELECTION_ID_PERMISSION_RESPONSE: {
                // The manipulator's result is ignored, so it must fill the alternative created by
                // makeSelection in place.
                manipulator.manipulateAttribute(this.d_permissionResponse,
                                                SELECTION_INFO_ARRAY
                                                    [
                                                    SELECTION_INDEX_PERMISSION_RESPONSE]);
                return 0;
            }
            case SELECTION_ID_USER_LIST_RESPONSE: {
                manipulator.manipulateAttribute(this.d_userListResponse,
                                                SELECTION_INFO_ARRAY
                                                    [
                                                    SELECTION_INDEX_USER_LIST_RESPONSE]);

                return 0;
            }
            case SELECTION_ID_ERROR_INFO: {
                manipulator.manipulateAttribute(this.d_errorInfo,
                                                SELECTION_INFO_ARRAY
                                                    [SELECTION_INDEX_ERROR_INFO]);
                return 0;
            }

            default:
                return SELECTION_ID_UNDEFINED;
        }
    }

    private void makePermissionResponse()
    {
        // Reset first so the previously chosen alternative is dropped and only one field is
        // non-null at a time.
        reset();
        this.d_permissionResponse = new PermissionResponse();
        this.d_selectionId = SELECTION_ID_PERMISSION_RESPONSE;
    }

    private void makeUserListResponse()
    {
        reset();
        this.d_userListResponse = new UserListResponse();
        this.d_selectionId = SELECTION_ID_USER_LIST_RESPONSE;
    }

    private void makeErrorInfo()
    {
        reset();
        this.d_errorInfo = new PermErrorInfo();
        this.d_selectionId = SELECTION_ID_ERROR_INFO;
    }

    public PermissionResponse permissionResponse()
    {
        // Returns null while another alternative, or none, is selected.
        return SELECTION_ID_PERMISSION_RESPONSE == this.d_selectionId
                   ? this.d_permissionResponse
                   : null;
    }

    public UserListResponse userListResponse()
    {
        return SELECTION_ID_USER_LIST_RESPONSE == this.d_selectionId
                   ? this.d_userListResponse
                   : null;
    }

    public PermErrorInfo errorInfo()
    {
        return SELECTION_ID_ERROR_INFO == this.d_selectionId
                   ? this.d_errorInfo
                   : null;
    }

    public bool isPermissionResponse()
    {
        return (SELECTION_ID_PERMISSION_RESPONSE == this.d_selectionId);
    }

    public bool isUserListResponse()
    {
        return (SELECTION_ID_USER_LIST_RESPONSE == this.d_selectionId);
    }

    public bool isErrorInfo()
    {
        return (SELECTION_ID_ERROR_INFO == this.d_selectionId);
    }

    /// <summary>
    /// Clears all three alternatives and marks the selection undefined, the state a new or reset
    /// Response starts in.
    /// </summary>
    private void init()
    {
        this.d_permissionResponse = null;
        this.d_userListResponse = null;
        this.d_errorInfo = null;
        this.d_selectionId = SELECTION_ID_UNDEFINED;
    }
}
}
