/*
 * Models a two-way choice: a response carries either an error description or a list of resolve
 * results, and d_selectionId records which one is live. The make methods reset the object before
 * allocating the chosen member. As a result, the other member is null and switching the selection
 * discards earlier content. The codec drives the object through makeSelection, then
 * accessSelection or manipulateSelection, which dispatch on the current selection id. With no
 * selection made, these calls return -1 rather than throwing.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
  class ObjectIdResolveResponse : EncodeableChoice, Encodeable
  {
    #region Schema constants

    public const string CLASS_NAME                                = "ObjectIdResolveResponse";

    public const int NUM_SELECTIONS                               = 2;
    public const int SELECTION_INDEX_RESPONSE_ERROR               = 0;
    public const int SELECTION_INDEX_OBJECT_ID_RESOLVE_RESULT     = 1;

    public const int SELECTION_ID_UNDEFINED                       = -1;
    public const int SELECTION_ID_RESPONSE_ERROR                  = 0;
    public const int SELECTION_ID_OBJECT_ID_RESOLVE_RESULT        = 1;


    /// <summary>
    /// Alongside its name, the list selection's entry carries a fresh ObjectIdResolveResult and the
    /// SEQUENCE datatype, which matches the element type of d_objectIdResolveResult.
    /// </summary>
    public static AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[NUM_SELECTIONS] {
       new AttributeInfo(SELECTION_ID_RESPONSE_ERROR, 0,
           "responseError"),
       new AttributeInfo(SELECTION_ID_OBJECT_ID_RESOLVE_RESULT, 0,
           "list", false, new ObjectIdResolveResult(), Schema.Datatype.SEQUENCE)
    };
     #endregion

    #region Private fields

    private ErrorInfo              d_responseError;
    private List<ObjectIdResolveResult>     d_objectIdResolveResult;
    /// <summary>
    /// Holds SELECTION_ID_UNDEFINED (-1) until a make method runs, and decides which of the two
    /// fields above is non-null.
    /// </summary>
    private int                    d_selectionId;

    #endregion

    public ObjectIdResolveResponse()
    {
      init();
    }
    public virtual object Clone()
    {
      throw new Exception("Clone not supported");
    }

    public void reset()
    {
      init();
    }
    public AttributeInfo lookupSelectionInfo(int id)
    {
      switch (id) {
        case SELECTION_ID_OBJECT_ID_RESOLVE_RESULT: return SELECTION_INFO_ARRAY[SELECTION_INDEX_OBJECT_ID_RESOLVE_RESULT];
        case SELECTION_ID_RESPONSE_ERROR: return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESPONSE_ERROR];

        default: return null;
      }
    }

    /// <summary>
    /// Unknown ids, including SELECTION_ID_UNDEFINED, return -1 and leave the current selection and
    /// its content untouched.
    /// </summary>
    public int makeSelection(int selectionId)
    {
        switch( selectionId ) {
          case SELECTION_ID_OBJECT_ID_RESOLVE_RESULT:  makeObjectIdResolveResult(); break;
          case SELECTION_ID_RESPONSE_ERROR:            makeResponseError(); break;
          default: return -1;
        }
        return (int)StatusCode.BRAVELOR_OK;
    }

    public void makeObjectIdResolveResult()
    {
       // Clears both members and the selection id first, so a previously built error is dropped
       // when switching to the list.
       reset();
      d_objectIdResolveResult  = new List<ObjectIdResolveResult> ();
      d_selectionId            = SELECTION_ID_OBJECT_ID_RESOLVE_RESULT;
    }

    public void makeResponseError()
    {
      reset();
      d_responseError        = new ErrorInfo();
      d_selectionId          = SELECTION_ID_RESPONSE_ERROR;
    }

    public int manipulateSelection( AttributeManipulator manip)
    {
        switch ( d_selectionId ) {

            case SELECTION_ID_OBJECT_ID_RESOLVE_RESULT: {
                  // The list is passed by reference and the return value is ignored, so decoded
                  // results must be added to this same list in place.
                  manip.manipulateAttribute( d_objectIdResolveResult, SELECTION_INFO_ARRAY[SELECTION_INDEX_OBJECT_ID_RESOLVE_RESULT]); break;
            }
            case SELECTION_ID_RESPONSE_ERROR: {
                  manip.manipulateAttribute( d_responseError, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESPONSE_ERROR]); break;
            }

            default:
                return -1;
        }
        return (int)StatusCode.BRAVELOR_OK;
    }
    public int selectionId()
    {
      return d_selectionId;
    }

    public int accessSelection( AttributeVisitor visitor)
    {
          switch ( d_selectionId ) {
            case SELECTION_ID_OBJECT_ID_RESOLVE_RESULT: {
                  visitor.visitAttribute( d_objectIdResolveResult, SELECTION_INFO_ARRAY[SELECTION_INDEX_OBJECT_ID_RESOLVE_RESULT]); break;
            }
            case SELECTION_ID_RESPONSE_ERROR: {
                  visitor.visitAttribute( d_responseError, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESPONSE_ERROR]); break;
            }

            default:
                return -1;
        }
        return (int)StatusCode.BRAVELOR_OK;
    }

    public bool isResponseErrorValue()
    {
        return SELECTION_ID_RESPONSE_ERROR == d_selectionId;
    }

    public bool isObjectIdResolveResultValue()
    {
        return SELECTION_ID_OBJECT_ID_RESOLVE_RESULT == d_selectionId;
    }

    /// <summary>
    /// Checks the selection id. objectIdResolveResult does no such check, but it still returns null
    /// unless that selection is active, because init and makeResponseError both null the list.
    /// </summary>
    public ErrorInfo responseError()
    {
      if ( SELECTION_ID_RESPONSE_ERROR == d_selectionId ) {
          return d_responseError;
      }

      else {
          return null;
      }
    }

    public List<ObjectIdResolveResult> objectIdResolveResult()
    {
      return d_objectIdResolveResult;
    }

    /// <summary>
    /// The constructor and reset both call this. Afterwards the response has no selection and both
    /// members are null.
    /// </summary>
    public virtual void init()
    {
      d_selectionId              = SELECTION_ID_UNDEFINED;
      d_objectIdResolveResult    = null;
      d_responseError            = null;

    }
  }
}
