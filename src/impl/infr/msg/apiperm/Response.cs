/*
 * Holds a choice message with three alternatives: a ResultCode, an Int32 no-update-required value
 * and a PermissionResponse. d_selectionId records the active alternative, and only that
 * alternative's field is non-null. makeSelection clears every field and builds a fresh default
 * value for the chosen alternative. accessSelection and manipulateSelection pass only that value
 * to a visitor or manipulator. The typed getters return null unless their alternative is the one
 * selected.
 */
using System;

using Ber.Impl.Codec.Encodeble;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.apiperm
{
    internal class Response : EncodeableChoice, Encodeable, System.ICloneable
    {
        /// <summary>
        /// Matches the three entries of SELECTION_INFO_ARRAY; each selection id equals its array
        /// index.
        /// </summary>
        public const int NUM_SELECTIONS = 3;
        public const int SELECTION_INDEX_RESULT_CODE = 0;
        public const int SELECTION_INDEX_NO_UPDATE_REQUIRED = 1;
        public const int SELECTION_INDEX_PERMISSION_RESPONSE = 2;


        /// <summary>
        /// Marks that no alternative is chosen; init sets it, and the dispatch methods return it
        /// for ids they don't handle.
        /// </summary>
        public const int SELECTION_ID_UNDEFINED = -1;
        public const int SELECTION_ID_RESULT_CODE = 0;
        public const int SELECTION_ID_NO_UPDATE_REQUIRED = 1;
        public const int SELECTION_ID_PERMISSION_RESPONSE = 2;

        /// <summary>
        /// Indexed by the SELECTION_INDEX_* constants; each entry pairs a selection id with its
        /// datatype and name.
        /// </summary>
        public static AttributeInfo[] SELECTION_INFO_ARRAY = {
            new AttributeInfo(SELECTION_ID_RESULT_CODE, Datatype.SEQUENCE, "ResultCode"),
            new AttributeInfo(SELECTION_ID_NO_UPDATE_REQUIRED, Datatype.INT32, "NoUpdateRequired"),
            new AttributeInfo(SELECTION_ID_PERMISSION_RESPONSE, Datatype.SEQUENCE, "PermissionResponse")};

        public const string CLASS_NAME = "Response";

        private ResultCode d_resultCode;
        private Int32? d_noUpdateRequired;
        private PermissionResponse d_permissionResponse;

        /// <summary>
        /// Decides which of the three fields above is meaningful.
        /// </summary>
        private Int32 d_selectionId;

        public Response()
        {
            init();
        }

        /// <summary>
        /// Always throws, so callers can't copy a Response through ICloneable.
        /// </summary>
        public object Clone()
        {
            throw new Exception("Clone not supported");
        }

        /// <summary>
        /// Drops any selection and its value, returning to the undefined state.
        /// </summary>
        public void reset()
        {
            init();
        }

        /// <summary>
        /// An id outside 0..2, such as 5, gets null rather than an exception.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_RESULT_CODE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESULT_CODE];
                case SELECTION_ID_NO_UPDATE_REQUIRED:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_NO_UPDATE_REQUIRED];
                case SELECTION_ID_PERMISSION_RESPONSE:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE];
            }
            return null;
        }

        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Returns 0 on success and -1 for an unknown id. An unknown id leaves the current
        /// selection untouched, because no make* method runs. Selecting the same id again still
        /// replaces the value with a new default.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_RESULT_CODE:
                    makeResultCode();
                    break;
                case SELECTION_ID_NO_UPDATE_REQUIRED:
                    makeNoUpdateRequired();
                    break;
                case SELECTION_ID_PERMISSION_RESPONSE:
                    makePermissionResponse();
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// With no selection made yet, this returns -1 and never calls the visitor.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {

            switch (d_selectionId)
            {
                case SELECTION_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode
                                      , SELECTION_INFO_ARRAY
                                                  [SELECTION_INDEX_RESULT_CODE]);
                    break;
                case SELECTION_ID_NO_UPDATE_REQUIRED:
                    visitor.visitAttribute(d_noUpdateRequired
                                     , SELECTION_INFO_ARRAY
                                                  [SELECTION_INDEX_NO_UPDATE_REQUIRED]);
                    break;
                case SELECTION_ID_PERMISSION_RESPONSE:
                    visitor.visitAttribute(d_permissionResponse
                                     , SELECTION_INFO_ARRAY
                                                  [SELECTION_INDEX_PERMISSION_RESPONSE]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public int manipulateSelection(AttributeManipulator manipulator)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_RESULT_CODE:
                    manipulator.manipulateAttribute(d_resultCode,
                        SELECTION_INFO_ARRAY[SELECTION_INDEX_RESULT_CODE]);
                    break;
                case SELECTION_ID_NO_UPDATE_REQUIRED:
                    // Int32? is a value type, so the manipulated value has to be assigned back.
                    // For the two object alternatives the return value is not stored, so only
                    // changes made through the passed object remain.
                    d_noUpdateRequired = manipulator.manipulateAttribute(
                                                      d_noUpdateRequired,
                                                      SELECTION_INFO_ARRAY[ 
                                                    SELECTION_INDEX_NO_UPDATE_REQUIRED]);
                    break;
                case SELECTION_ID_PERMISSION_RESPONSE:
                    manipulator.manipulateAttribute(d_permissionResponse,
                       SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_RESPONSE]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        private void makeResultCode()
        {
            // Reset first so the previous alternative's field is nulled, keeping a single
            // populated field.
            reset();
            d_resultCode = new ResultCode();
            d_selectionId = SELECTION_ID_RESULT_CODE;
        }

        private void makeNoUpdateRequired()
        {
            reset();
            // A fresh selection of this alternative starts at 0.
            d_noUpdateRequired = 0;
            d_selectionId = SELECTION_ID_NO_UPDATE_REQUIRED;
        }

        private void makePermissionResponse()
        {
            reset();
            d_permissionResponse = new PermissionResponse();
            d_selectionId = SELECTION_ID_PERMISSION_RESPONSE;
        }

        /// <summary>
        /// Returns null when another alternative, or none, is selected; it does not throw.
        /// </summary>
        public ResultCode resultCode()
        {
            if (d_selectionId == SELECTION_ID_RESULT_CODE)
            {
                return d_resultCode;
            }
            return null;
        }

        /// <summary>
        /// Returns null when this alternative is not selected, which callers can tell apart from a
        /// selected value of 0.
        /// </summary>
        public Int32? noUpdateRequired()
        {
            if (d_selectionId == SELECTION_ID_NO_UPDATE_REQUIRED)
            {
                return d_noUpdateRequired;
            }
            return null;
        }

        public PermissionResponse permissionResponse()
        {
            if (d_selectionId == SELECTION_ID_PERMISSION_RESPONSE)
            {
                return d_permissionResponse;
            }
            return null;
        }

        public Boolean isResultCode()
        {
            return SELECTION_ID_RESULT_CODE == d_selectionId;
        }

        public Boolean isNoUpdateRequired()
        {
            return SELECTION_ID_NO_UPDATE_REQUIRED == d_selectionId;
        }

        public Boolean isPermissionResponse()
        {
            return SELECTION_ID_PERMISSION_RESPONSE == d_selectionId;
        }

        /// <summary>
        /// Shared by the constructor and reset(), and called by every make* method before it sets
        /// its field.
        /// </summary>
        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_resultCode = null;
            d_noUpdateRequired = null;
            d_permissionResponse = null;
        }

    }
}
