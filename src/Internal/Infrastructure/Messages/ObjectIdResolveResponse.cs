/*
 * Holds a choice between an ErrorInfo and a list of ObjectIdResolveResult, with d_selectionId
 * recording which one is present (-1 when neither is). The make methods first call Reset, which
 * nulls both fields, then allocate one of them and set the selection. At most one field is
 * therefore non-null at a time. accessSelection and manipulateSelection look at the current
 * selection and hand that field, with its SELECTION_INFO_ARRAY entry, to the visitor or
 * manipulator. When nothing is selected they return -1 and do nothing, so a selection must be made
 * before data can be filled in.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
	internal class ObjectIdResolveResponse : IEncodableChoice
	{
        private ErrorInfo d_responseError;
        private List<ObjectIdResolveResult> d_objectIdResolveResult;
        private int d_selectionId;

        public const int NUM_SELECTIONS                   = 2;
        /// <summary>
        /// Indexed by the SELECTION_INDEX constants, whose values equal the matching SELECTION_ID
        /// constants, so an id can serve directly as an array index.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[]{
          new AttributeInfo(SELECTION_ID_RESPONSE_ERROR, 0, "responseError"),
          new AttributeInfo(SELECTION_ID_OBJECT_ID_RESOLVE_RESULT, 0, "list", false, new ObjectIdResolveResult(), Schema.Datatype.SEQUENCE)
    };
        public const int SELECTION_INDEX_RESPONSE_ERROR = 0;
        public const int SELECTION_INDEX_OBJECT_ID_RESOLVE_RESULT = 1;
        public const int SELECTION_ID_UNDEFINED           = -1;
        public const int SELECTION_ID_RESPONSE_ERROR      = 0;
        public const int SELECTION_ID_OBJECT_ID_RESOLVE_RESULT = 1;
        public const string CLASS_NAME                    = "ObjectIdResolveResponse";

        public ObjectIdResolveResponse()
        {
          init();
        }

        public virtual object CreateNewInstance()
        {
            return new ObjectIdResolveResponse();
        }

        public void Reset()
        {
          init();
        }

        /// <summary>
        /// Returns null for any id other than 0 or 1, including SELECTION_ID_UNDEFINED.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_RESPONSE_ERROR:
                    {
                        return SELECTION_INFO_ARRAY[0];
                    }
                case SELECTION_ID_OBJECT_ID_RESOLVE_RESULT:
                    {
                        return SELECTION_INFO_ARRAY[1];
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 once a selection is made. For an unknown id it returns -1 and leaves the
        /// current selection and data as they were.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            if (selectionId == SELECTION_ID_RESPONSE_ERROR)
            {
                makeResponseError();
            }
            else if (selectionId == SELECTION_ID_OBJECT_ID_RESOLVE_RESULT)
            {
                makeObjectIdResolveResult();
            }
            else
            {
                return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Reset runs first, so switching from an error drops the ErrorInfo. The result list starts
        /// empty.
        /// </summary>
        public void makeObjectIdResolveResult()
        {
            Reset();
            d_objectIdResolveResult = new List<ObjectIdResolveResult>();
            d_selectionId = SELECTION_ID_OBJECT_ID_RESOLVE_RESULT;
        }

        public void makeResponseError()
        {
            Reset();
            d_responseError = new ErrorInfo();
            d_selectionId = SELECTION_ID_RESPONSE_ERROR;
        }

        /// <summary>
        /// For example, right after makeObjectIdResolveResult, the manipulator gets the empty
        /// result list with SELECTION_INFO_ARRAY[1] and the method returns 0.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            int selectionId = d_selectionId;
            if (selectionId == SELECTION_ID_RESPONSE_ERROR)
            {
                manip.manipulateAttribute(d_responseError, SELECTION_INFO_ARRAY[0]);
            }
            else if (selectionId == SELECTION_ID_OBJECT_ID_RESOLVE_RESULT)
            {
                manip.manipulateAttribute(d_objectIdResolveResult, SELECTION_INFO_ARRAY[1]);
            }
            else
            {
                return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Same dispatch as manipulateSelection, but for reading. With nothing selected it returns
        /// -1 and the visitor is never called.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {
            int selectionId = d_selectionId;
            if (selectionId == SELECTION_ID_RESPONSE_ERROR)
            {
                visitor.visitAttribute(d_responseError, SELECTION_INFO_ARRAY[0]);
            }
            else if (selectionId == SELECTION_ID_OBJECT_ID_RESOLVE_RESULT)
            {
                visitor.visitAttribute(d_objectIdResolveResult, SELECTION_INFO_ARRAY[1]);
            }
            else
            {
                return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public bool isResponseErrorValue()
        {
            return d_selectionId == SELECTION_ID_RESPONSE_ERROR;
        }

        public bool isObjectIdResolveResultValue()
        {
            return SELECTION_ID_OBJECT_ID_RESOLVE_RESULT == d_selectionId;
        }

        /// <summary>
        /// Returns null unless the error is the current selection.
        /// </summary>
        public ErrorInfo responseError()
        {
            if (SELECTION_ID_RESPONSE_ERROR == d_selectionId)
            {
                return d_responseError;
            }

            return null;
        }

        /// <summary>
        /// Has no selection check. It is still null when the error or nothing is selected, because
        /// Reset nulls this field in both cases.
        /// </summary>
        public List<ObjectIdResolveResult> objectIdResolveResult()
        {
            return d_objectIdResolveResult;
        }

        /// <summary>
        /// Brings the object to the unselected state, with selection -1 and both fields null. The
        /// constructor, Reset and every make method depend on this.
        /// </summary>
        public void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_objectIdResolveResult = null;
            d_responseError = null;
        }
	}
}
