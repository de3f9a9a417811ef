using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload {
  /// <summary>
  /// The response from the resolver containing either a download response or an error info. 
  /// </summary>
  internal class Response : IEncodableChoice {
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
      // Any id other than the three selection ids returns null, so callers must check the result
      // before using it.
      switch (selectionId) {
        // The id and the index of each selection happen to be equal here, but the lookup goes
        // through the index constants, so both sets of numbers must stay in step with the order of
        // SELECTION_INFO_ARRAY.
        case SELECTION_ID_DOWNLOAD_RESPONSE: return (SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_RESPONSE]);
        case SELECTION_ID_ERROR_RESPONSE: return (SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_RESPONSE]);
        case SELECTION_ID_RESOLVE_RESPONSE: return (SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_RESPONSE]);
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
      // An unknown id leaves the current selection and its value as they were and returns -1
      // (SELECTION_ID_UNDEFINED).
      switch (selectionId) {
        case SELECTION_ID_DOWNLOAD_RESPONSE: {
            makeDownloadResponse();
            break;
          }
        case SELECTION_ID_ERROR_RESPONSE: {
            makeErrorInfo();
            break;
          }
        case SELECTION_ID_RESOLVE_RESPONSE: {
            makeResolveResponse();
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
      // With no selection made, which is the state after construction or Reset, nothing is visited
      // and -1 is returned.
      switch (d_selectionId) {
        case SELECTION_ID_DOWNLOAD_RESPONSE: {
            visitor.visitAttribute(d_downloadResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_RESPONSE]);
            break;
          }
        case SELECTION_ID_ERROR_RESPONSE: {
            visitor.visitAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_RESPONSE]);
            break;
          }
        case SELECTION_ID_RESOLVE_RESPONSE: {
            visitor.visitAttribute(d_resolveResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_RESPONSE]);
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
      // The selected object is passed in place and the manipulator's result is not stored back, so
      // the manipulator has to fill the existing instance.
      switch (d_selectionId) {
        case SELECTION_ID_DOWNLOAD_RESPONSE: {
            manipulator.manipulateAttribute(d_downloadResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_DOWNLOAD_RESPONSE]);
            break;
          }
        case SELECTION_ID_ERROR_RESPONSE: {
            manipulator.manipulateAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_RESPONSE]);
            break;
          }
        case SELECTION_ID_RESOLVE_RESPONSE: {
            manipulator.manipulateAttribute(d_resolveResponse, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESOLVE_RESPONSE]);
            break;
          }
        default: return SELECTION_ID_UNDEFINED;
      }
      return 0;
    }

    /// <summary>
    /// Sets the current selection to "DownloadResponse".
    /// </summary> 
    public void makeDownloadResponse() {
      // Reset comes first so that only the newly chosen field is non-null; the getters and the
      // visitor both rely on at most one field being set.
      Reset();
      d_downloadResponse = new DownloadResponse();
      d_selectionId = SELECTION_ID_DOWNLOAD_RESPONSE;
    }

    /// <summary>
    /// Sets the current selection to "ErrorInfo".
    /// </summary> 
    public void makeErrorInfo() {
      Reset();
      d_errorInfo = new ErrorInfo();
      d_selectionId = SELECTION_ID_ERROR_RESPONSE;
    }

    /// <summary>
    /// Sets the current selection to "ResolveResponse".
    /// </summary> 
    public void makeResolveResponse() {
      Reset();
      d_resolveResponse = new ResolveResponse();
      d_selectionId = SELECTION_ID_RESOLVE_RESPONSE;
    }

    /// <summary>
    /// Get this Reponse instance as a DownloadReponse instance
    /// </summary>
    /// <returns>The object with the downloadResponse selection</returns>
    public DownloadResponse downloadResponse() {
      // Returns null whenever another selection, or none, is active, even if the field was filled
      // before.
      if (d_selectionId == SELECTION_ID_DOWNLOAD_RESPONSE) {
        return d_downloadResponse;
      } else return null;
    }

    /// <summary>
    /// Get this Reponse instance as an ErrorInfo instance
    /// </summary>
    /// <returns>The object with the errorInfo selection</returns>
    public ErrorInfo errorInfo() {
      if (d_selectionId == SELECTION_ID_ERROR_RESPONSE) {
        return d_errorInfo;
      } else return null;
    }

    /// <summary>
    /// Get this Reponse instance as a ResolveResponse instance
    /// </summary>
    /// <returns>The object with the resolveResponse selection</returns>
    public ResolveResponse resolveResponse() {
      if (d_selectionId == SELECTION_ID_RESOLVE_RESPONSE) {
        return d_resolveResponse;
      } else return null;
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_DOWNLOAD_RESPONSE is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_DOWNLOAD_RESPONSE is selected, false otherwise</returns>
    public bool isDownloadResponse() {
      return (d_selectionId == SELECTION_ID_DOWNLOAD_RESPONSE);
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_ERROR_RESPONSE is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_ERROR_RESPONSE is selected, false otherwise</returns>
    public bool isErrorInfo() {
      return (SELECTION_ID_ERROR_RESPONSE == d_selectionId);
    }

    /// <summary>
    /// Returns true if the selection with selectionId equal to SELECTION_ID_RESOLVE_RESPONSE is selected.
    /// </summary>
    /// <returns>True if the selection with selectionId equal to SELECTION_ID_RESOLVE_RESPONSE is selected, false otherwise</returns>
    public bool isResolveResponse() {
      return (SELECTION_ID_RESOLVE_RESPONSE == d_selectionId);
    }
    #region Private members
    private DownloadResponse d_downloadResponse;
    private ResolveResponse d_resolveResponse;
    private ErrorInfo d_errorInfo;
    private int d_selectionId;

    /// <summary>
    /// Constants
    /// </summary>
    public const int NUM_SELECTIONS = 3;
    /// <summary>
    /// The index constants give positions in SELECTION_INFO_ARRAY. The resolve response sits at
    /// index 1 and the error response at index 2, so any new entry has to keep this order.
    /// </summary>
    public const int SELECTION_INDEX_DOWNLOAD_RESPONSE = 0;
    public const int SELECTION_INDEX_RESOLVE_RESPONSE = 1;
    public const int SELECTION_INDEX_ERROR_RESPONSE = 2;
    public const int SELECTION_ID_UNDEFINED = -1;
    public const int SELECTION_ID_DOWNLOAD_RESPONSE = 0;
    public const int SELECTION_ID_RESOLVE_RESPONSE = 1;
    public const int SELECTION_ID_ERROR_RESPONSE = 2;

    public const string CLASS_NAME = "Response";
    /// <summary>
    /// This array is an instance field, not static, so every Response, including each one made by
    /// CreateNewInstance, builds its own three AttributeInfo objects.
    /// </summary>
    public AttributeInfo[] SELECTION_INFO_ARRAY = { 
            new AttributeInfo(
                SELECTION_ID_DOWNLOAD_RESPONSE, 
                Schema.Datatype.CHOICE, 
                "DownloadResponse"), 
            new AttributeInfo(
                SELECTION_ID_RESOLVE_RESPONSE, 
                Schema.Datatype.CHOICE, 
                "ResolveResponse"), 
            new AttributeInfo(
                SELECTION_ID_ERROR_RESPONSE, 
                Schema.Datatype.CHOICE, 
                "ErrorResponse") };

    /// <summary>
    /// The undefined selection (-1) marks an empty choice; accessSelection and manipulateSelection
    /// return -1 while the choice is in this state.
    /// </summary>
    void init() {
      d_selectionId = SELECTION_ID_UNDEFINED;
      d_downloadResponse = null;
      d_errorInfo = null;
      d_resolveResponse = null;
    }

    #endregion
  }
}
