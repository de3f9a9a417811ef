/*
 * Models a response that holds exactly one of two alternatives, an error record or a token string,
 * as an encodeable choice. d_selectionId records which alternative is current. makeSelection and
 * the make methods switch alternative by first calling reset, which drops the previous value, and
 * then installing a fresh default. The visitor and manipulator methods dispatch on the current
 * selection and return -1 (SELECTION_ID_UNDEFINED) instead of throwing when nothing is selected.
 * The typed getters return null unless their alternative is the selected one.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns {
	class GenerateTokenResponse : EncodeableChoice {
		public const int NUM_SELECTIONS = 2;
		public const int SELECTION_INDEX_ERROR_INFO = 0;
		public const int SELECTION_INDEX_TOKEN = 1;
		public const int SELECTION_ID_UNDEFINED = -1;
		public const int SELECTION_ID_ERROR_INFO = 0;
		public const int SELECTION_ID_TOKEN = 1;
		public const string CLASS_NAME = "GenerateTokenResponse";
		/// <summary>
		/// Slot order must match the SELECTION_INDEX constants: error info at 0 and token at 1.
		/// </summary>
		public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[] {new AttributeInfo(SELECTION_ID_ERROR_INFO, 0, "errorInfo"), new AttributeInfo(SELECTION_ID_TOKEN, (int)Datatype.STRING, "token")};

    		// PRIVATE DATA MEMBERS
		private ErrorInfo d_errorInfo;
		private String d_token;
		private int d_selectionId;

		public GenerateTokenResponse() {
			init();
		}
		
        public Object Clone() {
        	throw new System.NotSupportedException();
        }
        
        // MANIPULATORS

        public void reset() {
            init();
        }

        public AttributeInfo lookupSelectionInfo(int id) {
            switch (id) {
                case SELECTION_ID_ERROR_INFO:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO];
                case SELECTION_ID_TOKEN:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns 0 after switching, or -1 for an unknown id, in which case the current selection
        /// is left untouched. For example, makeSelection(1) clears any error info and leaves an
        /// empty token selected.
        /// </summary>
        public int makeSelection(int selectionId) {
            switch (selectionId) {
                case GenerateTokenResponse.SELECTION_ID_ERROR_INFO: {
                    makeErrorInfo();
                    break;
                }
                case GenerateTokenResponse.SELECTION_ID_TOKEN: {
                    makeToken();
                    break;
                }
                default: {
                    return GenerateTokenResponse.SELECTION_ID_UNDEFINED;
                }
            }
            return 0;
        }

        public void makeErrorInfo() {
            reset();
            d_errorInfo = new ErrorInfo();
            d_selectionId = GenerateTokenResponse.SELECTION_ID_ERROR_INFO;
        }

        public void makeToken() {
            reset();
            d_token = "";
            d_selectionId = GenerateTokenResponse.SELECTION_ID_TOKEN;
        }


        /// <summary>
        /// For the token, the manipulator's result replaces d_token. For error info the result is
        /// not stored, so the manipulator can only change the existing ErrorInfo object.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip) {
            switch (d_selectionId) {
                case GenerateTokenResponse.SELECTION_ID_ERROR_INFO: {
                    manip.manipulateAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
                    break;
                }
                case GenerateTokenResponse.SELECTION_ID_TOKEN: {
                    d_token = manip.manipulateAttribute(d_token, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN]);
                    break;
                }
                default: {
                    return GenerateTokenResponse.SELECTION_ID_UNDEFINED;
                }
            }
            return 0;
        }

        // ACCESSORS

        public int selectionId() {
            return d_selectionId;
        }

        public int accessSelection(AttributeVisitor visitor) {
            switch (d_selectionId) {
                case GenerateTokenResponse.SELECTION_ID_ERROR_INFO: {
                    visitor.visitAttribute(d_errorInfo, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR_INFO]);
                    break;
                }
                case GenerateTokenResponse.SELECTION_ID_TOKEN: {
                    visitor.visitAttribute(d_token, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOKEN]);
                    break;
                }
                default: {
                    return GenerateTokenResponse.SELECTION_ID_UNDEFINED;
                }
            }
            return 0;
        }
        
        public ErrorInfo errorInfo() {
            if (GenerateTokenResponse.SELECTION_ID_ERROR_INFO == d_selectionId) {
                return d_errorInfo;
            }
            return null;
        }

        /// <summary>
        /// After init d_token is an empty string, yet this still returns null until makeToken or
        /// makeSelection(1) selects the token.
        /// </summary>
        public String token() {
            if (GenerateTokenResponse.SELECTION_ID_TOKEN == d_selectionId) {
                return d_token;
            }
            return null;
        }

        /// <summary>
        /// Clears both alternatives and marks nothing selected; every make method runs this first
        /// through reset.
        /// </summary>
        public void init() {
            d_selectionId = GenerateTokenResponse.SELECTION_ID_UNDEFINED;            
            d_errorInfo = null;            
            d_token = "";            
        }
        
        public bool isErrorInfoValue() {
            return GenerateTokenResponse.SELECTION_ID_ERROR_INFO == d_selectionId;
        }

        public bool isTokenValue() {
            return GenerateTokenResponse.SELECTION_ID_TOKEN == d_selectionId;            
        }

        public bool isUndefinedValue() {
            return GenerateTokenResponse.SELECTION_ID_UNDEFINED == d_selectionId;
        }

		/// <summary>
		/// Sets the token without changing d_selectionId, so the value is visible through token()
		/// only once the token alternative has been selected.
		/// </summary>
		internal void setToken(String token) {
			d_token = token;
		}
	}
}
