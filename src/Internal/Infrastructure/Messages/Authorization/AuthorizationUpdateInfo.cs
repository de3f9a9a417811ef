/*
 * Holds exactly one of two authorization-update alternatives, a revoked value or a
 * permissions-changed value, and exposes it to the codec through IEncodableChoice. A caller first
 * picks an alternative with makeSelection or one of the make methods. That call resets the object
 * and allocates a fresh, empty instance of the chosen type. manipulateSelection and
 * accessSelection then pass that single instance to a manipulator or visitor, together with its
 * entry from SELECTION_INFO_ARRAY. d_selectionId decides which field is live, and the typed
 * accessors return null for the alternative not chosen.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // <summary>
    //  Class to encode AuthorizationUpdateInfo Choice type
    // </summary>
    internal class AuthorizationUpdateInfo : IEncodableChoice
    {
        /// <summary>
        /// Metadata for each alternative, indexed by the SELECTION_INDEX constants. The selection
        /// ids and indexes share the values 0 and 1, but every lookup maps one to the other through
        /// a switch statement, so a change to either set of constants must be carried into those
        /// switches.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new [] {   
                                                                  new AttributeInfo(SELECTION_INDEX_REVOKED_VALUE,0,"revokedValue")                               
                                                                , new AttributeInfo(SELECTION_INDEX_PERMISSION_CHANGED_VALUE,0,"permissionChangedValue")
                                                                }; 
        
        private AuthorizationRevokedValue   d_revokedValue;         
        private PermissionsChangedValue     d_permissionsChangedValue;   

        /// <summary>
        /// Set to SELECTION_ID_UNDEFINED (-1) by init, and to 0 or 1 only by the two make methods;
        /// every dispatching method switches on it.
        /// </summary>
        private int d_selectionId;

        // CONSTANTS
        public   const int NUM_SELECTIONS = 2;

        public   const int SELECTION_INDEX_REVOKED_VALUE = 0;
        public   const int SELECTION_INDEX_PERMISSION_CHANGED_VALUE = 1;
        public   const int SELECTION_INDEX_PRIVILEGECHANGE_INFO = 2;
        public   const int SELECTION_ID_UNDEFINED = -1;

        public   const int SELECTION_ID_REVOKED_VALUE = 0;
        public   const int SELECTION_ID_PERMISSION_CHANGED_VALUE = 1;
        public   const string CLASS_NAME =  "AuthorizationUpdateInfo";

        // CONSTRUCTOR   

        public AuthorizationUpdateInfo()
        {   
            init();
        }

        // IEncodable    
        public Object CreateNewInstance()
        {
            return new AuthorizationUpdateInfo();
        }
   
        public void Reset()
        {
            init();
        }
   
        // IEncodableChoice 

        public AttributeInfo lookupSelectionInfo(int id)
        {
            // Unknown ids, including SELECTION_ID_UNDEFINED, fall through and yield null rather
            // than throwing.
            switch (id) {
            case SELECTION_ID_REVOKED_VALUE : return SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOKED_VALUE];
            case SELECTION_ID_PERMISSION_CHANGED_VALUE : return SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE];
            }
            return null;   
        }

        /// <summary>
        /// Returns 0 after making the selection, and SELECTION_ID_UNDEFINED for any other id, in
        /// which case the current selection and its value stay untouched. Example: makeSelection(1)
        /// resets, allocates a new PermissionsChangedValue and leaves selectionId() at 1.
        /// </summary>
        public int makeSelection(int selectionId)
        {                
            switch (selectionId) {
            case SELECTION_ID_REVOKED_VALUE : makeRevokedValue(); break;
            case SELECTION_ID_PERMISSION_CHANGED_VALUE : makePermissionChangedValue(); break;
            default: return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public void makeRevokedValue()
        {    
            // Reset runs first so the other alternative's field is nulled, keeping at most one
            // field non-null at a time; the id is written last, after the new value exists.
            Reset();
            d_revokedValue = new AuthorizationRevokedValue();
            d_selectionId = SELECTION_ID_REVOKED_VALUE;
        }

        public void makePermissionChangedValue()
        {    
            Reset();
            d_permissionsChangedValue = new PermissionsChangedValue();
            d_selectionId = SELECTION_ID_PERMISSION_CHANGED_VALUE;
        }

        public int manipulateSelection(AttributeManipulator manip)
        {
            // With no selection made (id -1) the manipulator is never called and -1 is returned,
            // so a decoder must call makeSelection before this method.
            switch(d_selectionId) {
                case SELECTION_ID_REVOKED_VALUE: manip.manipulateAttribute(d_revokedValue,SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOKED_VALUE]);break;
                case SELECTION_ID_PERMISSION_CHANGED_VALUE: manip.manipulateAttribute(d_permissionsChangedValue,SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE]);break;
                default: return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public int selectionId()
        {   
            return d_selectionId;
        }

        public int accessSelection(AttributeVisitor visitor)
        {   
            switch(d_selectionId) {
                case SELECTION_ID_REVOKED_VALUE: visitor.visitAttribute(d_revokedValue,SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOKED_VALUE]);break;
                case SELECTION_ID_PERMISSION_CHANGED_VALUE: visitor.visitAttribute(d_permissionsChangedValue,SELECTION_INFO_ARRAY[SELECTION_INDEX_PERMISSION_CHANGED_VALUE]);break;
                default: return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public AuthorizationRevokedValue revokedValue()
        {   
            // Guarded by the selection id, so asking for the alternative not chosen, or asking
            // before any choice, yields null.
            return (d_selectionId == SELECTION_ID_REVOKED_VALUE) ? d_revokedValue : null;
        }

        public PermissionsChangedValue permissionChangedValue()
        {   
            return (d_selectionId == SELECTION_ID_PERMISSION_CHANGED_VALUE) ? d_permissionsChangedValue : null;	
        }

        public void init()
        {               
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_revokedValue = null;
            d_permissionsChangedValue = null;           
        }
    }
}
