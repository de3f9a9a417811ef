/*
 * Defines three codec message types: a two-way choice between an SslAuthSuccess and an ErrorInfo,
 * a sequence of two longs, and a sequence of an entry list, an optional priority and a name. Each
 * type keeps a static AttributeInfo table, and every interface method maps an attribute or
 * selection id to a slot in that table before handing the field and its descriptor to an
 * AttributeVisitor or AttributeManipulator. The choice starts with no selection, and its access
 * and manipulate calls throw until makeSelection or a Make method has created the active member.
 * In the sequences, scalar fields take back the manipulator's return value, while the list is
 * passed in and not reassigned, so it is filled in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Api
{
    /// <summary>
    /// Holds at most one non-null member at a time, and d_SelectionId names which one; the
    /// accessors, access and manipulate calls all switch on that id.
    /// </summary>
    internal sealed class SslAuthResponse : IEncodableChoice
    {
        // CONSTANTS
        public const int NUM_SELECTIONS = 2;
        /// <summary>
        /// -1 matches no case in the switches, so accessSelection and manipulateSelection throw
        /// while it is set, and both accessors return null.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_AUTHSUCCESS = 0;
        private const int SELECTION_ID_AUTHERROR = 1;

        /// <summary>
        /// Index constants locate entries in SELECTION_INFO_ARRAY and are kept apart from the ids;
        /// every lookup goes through a switch, so an id need not equal its position.
        /// </summary>
        private const int SELECTION_INDEX_AUTHSUCCESS = 0;
        private const int SELECTION_INDEX_AUTHERROR = 1;

        /// <summary>
        /// The entry order must match the SELECTION_INDEX constants: authSuccess at 0 and authError
        /// at 1.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[2]
        {

			new AttributeInfo(
				SELECTION_ID_AUTHSUCCESS,
				0, 
				"authSuccess",
				false),
          
			new AttributeInfo(
				SELECTION_ID_AUTHERROR,
				0, 
				"authError",
				false)
        };

        // DATA
        private SslAuthSuccess d_authSuccess;
        private ErrorInfo d_authError;

        /// <summary>
        /// Current selection: -1 after construction or Reset, otherwise 0 or 1 as set by the Make
        /// methods.
        /// </summary>
        private int d_SelectionId;

        public SslAuthResponse() 
        {
            this.Init();
        }

        /// <summary>
        /// Both members are printed whatever the selection; string.Format renders a null argument
        /// as an empty string, so an inactive member shows as "authSuccess: , ".
        /// </summary>
        public override String ToString()
        {
            StringBuilder tmp = new StringBuilder();
            tmp.Append("SslAuthResponse = {");
            tmp.Append(string.Format("authSuccess: {0}, ", this.d_authSuccess));
            tmp.Append(string.Format("authError: {0}", this.d_authError));
            tmp.Append("}");
            return tmp.ToString();
        }

        /// <summary>
        /// Shared by the constructor and Reset, and run at the start of each Make method, so a new
        /// selection never leaves the old member in place.
        /// </summary>
        private void Init()
        {
            this.d_SelectionId = SELECTION_ID_UNDEFINED;
            this.d_authSuccess = null;
            this.d_authError = null;
        }
		
		//IEncodable methods
        #region IEncodable methods
        Object IEncodable.CreateNewInstance()
        {
            // Returns a new, unselected instance; no member or selection carries over from this
            // one.
            return new SslAuthResponse();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }
        #endregion

        //IEncodableChoice methods
        #region IEncodableChoice methods

        AttributeInfo IEncodableChoice.lookupSelectionInfo(int selectionId)
        {
            // Maps a selection id to its descriptor; any id other than 0 or 1 throws
            // ArgumentOutOfRangeException.
            switch (selectionId)
            {
				case SELECTION_ID_AUTHSUCCESS:
					return SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHSUCCESS];
				case SELECTION_ID_AUTHERROR:
					return SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHERROR];
                default:
                    throw new ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
        }

        int IEncodableChoice.selectionId()
        {
            return d_SelectionId;
        }

        int IEncodableChoice.makeSelection(int selectionId)
        {
            // Dispatches to the matching Make method, which discards any current member; e.g.
            // makeSelection(1) on an instance holding authSuccess leaves authSuccess null and
            // authError a fresh ErrorInfo. A valid id always returns 0.
            switch (selectionId)
            {
				case SELECTION_ID_AUTHSUCCESS:
					this.MakeAuthSuccess();
					break;
				case SELECTION_ID_AUTHERROR:
					this.MakeAuthError();
					break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
            return 0;
        }


        // accessors

		public SslAuthSuccess authSuccess()
		{
            // Returns null rather than throwing when the other member, or no member, is selected.
            return (d_SelectionId == SELECTION_ID_AUTHSUCCESS) ? this.d_authSuccess
													 : null;
		}

		public SslAuthSuccess MakeAuthSuccess()
		{
            ((IEncodable)this).Reset();
			// The id is set after Reset, because Reset puts it back to -1.
			this.d_SelectionId = SELECTION_ID_AUTHSUCCESS;
			this.d_authSuccess = new SslAuthSuccess();

	        // The new, empty member is returned so the caller can fill it directly.
	        return this.d_authSuccess;
		}

		public bool IsAuthSuccess()
		{
			// True only after MakeAuthSuccess or makeSelection(0), until Reset or the other Make
			// method.
			return d_SelectionId == SELECTION_ID_AUTHSUCCESS;
		}

		public ErrorInfo authError()
		{
            // Same rule as authSuccess(): null unless authError is the current selection.
            return (d_SelectionId == SELECTION_ID_AUTHERROR) ? this.d_authError
													 : null;
		}

		public ErrorInfo MakeAuthError()
		{
            ((IEncodable)this).Reset();
			// Set after Reset for the same reason as in MakeAuthSuccess.
			this.d_SelectionId = SELECTION_ID_AUTHERROR;
			this.d_authError = new ErrorInfo();

	        return this.d_authError;
		}

		public bool IsAuthError()
		{
			return d_SelectionId == SELECTION_ID_AUTHERROR;
		}


        // MANIPULATORS

        int IEncodableChoice.accessSelection(AttributeVisitor visitor)
        {
            // Passes only the active member with its descriptor; an unselected object throws
            // InvalidOperationException instead of visiting nothing.
            switch (d_SelectionId)
            {
                case SELECTION_ID_AUTHSUCCESS:
                    visitor.visitAttribute(
                        d_authSuccess, SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHSUCCESS]);
                	break;

                case SELECTION_ID_AUTHERROR:
                    visitor.visitAttribute(
                        d_authError, SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHERROR]);
                	break;
                default:
                    throw new InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }

        int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator)
        {
            // The manipulator's return value is not stored, so changes reach this object only
            // through the member object itself. makeSelection must run first so that member
            // exists; otherwise this throws.
            switch (d_SelectionId)
            {
                case SELECTION_ID_AUTHSUCCESS:
                    manipulator.manipulateAttribute(
                        d_authSuccess, SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHSUCCESS]);
                	break;

                case SELECTION_ID_AUTHERROR:
                    manipulator.manipulateAttribute(
                        d_authError, SELECTION_INFO_ARRAY[SELECTION_INDEX_AUTHERROR]);
                	break;
                default:
                    throw new InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Fixed two-field sequence of longs, both 0 after construction or Reset.
    /// </summary>
    internal sealed class SslAuthSuccess : IEncodableSequence
    {
        // CONSTANTS
        public const int NUM_ATTRIBUTES = 2;

        private const int ATTRIBUTE_ID_ASID = 0;
        private const int ATTRIBUTE_ID_ASIDSN = 1;

        private const int ATTRIBUTE_INDEX_ASID = 0;
        private const int ATTRIBUTE_INDEX_ASIDSN = 1;

        /// <summary>
        /// Entry order must match the ATTRIBUTE_INDEX constants: asId at 0 and asIdSn at 1.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[2]
        {
            new AttributeInfo(
                ATTRIBUTE_ID_ASID,
                1,
                "asId",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_ASIDSN,
                1,
                "asIdSn",
                false)
        };

        // CREATORS
        public SslAuthSuccess() 			
        {
            this.Init();
        }

        public override String ToString()
        {
            StringBuilder tmp = new StringBuilder();
            tmp.Append("SslAuthSuccess = {");
            tmp.Append(string.Format("asId: {0}, ", this.d_asId));
            tmp.Append(string.Format("asIdSn: {0}", this.d_asIdSn));
            tmp.Append("}");
            return tmp.ToString();
        }


        // Data
        private long d_asId;
        private long d_asIdSn;

        /// <summary>
        /// Zeroes both fields; the constructor and Reset use it.
        /// </summary>
        private void Init()
        {
            this.d_asId = 0;
            this.d_asIdSn = 0;
        }
		
		//IEncodable methods
        #region IEncodable methods
        Object IEncodable.CreateNewInstance()
        {
            return new SslAuthSuccess();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }
        #endregion

        // ACCESSORS
        public long asId()
        {
            return this.d_asId;
        }

        public void SetAsId(long asId)
        {
            this.d_asId = asId;
        }

        public long asIdSn()
        {
            return this.d_asIdSn;
        }

        public void SetAsIdSn(long asIdSn)
        {
            this.d_asIdSn = asIdSn;
        }

        // MANIPULATORS

        #region IEncodableSequence methods
        AttributeInfo IEncodableSequence.LookupAttributeInfo(
            int attributeId)
        {
            // Maps attribute id 0 or 1 to its descriptor; any other id throws
            // ArgumentOutOfRangeException.
            switch (attributeId)
            {
				case ATTRIBUTE_ID_ASID:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASID];
				case ATTRIBUTE_ID_ASIDSN:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASIDSN];
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        int IEncodableSequence.AccessAttribute(
                AttributeVisitor visitor,
                int attributeId)
        {
            // Visits one field chosen by id; unknown ids throw rather than returning a non-zero
            // status.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ASID:
                    visitor.visitAttribute(
                        d_asId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASID]);
       				break;
                case ATTRIBUTE_ID_ASIDSN:
                    visitor.visitAttribute(
                        d_asIdSn, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASIDSN]);
       				break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visits asId and then asIdSn in this fixed order.
            visitor.visitAttribute(
                d_asId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASID]);
            visitor.visitAttribute(
                d_asIdSn, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASIDSN]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(
                AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ASID:
                	// The result is assigned back because a long is passed by value, so the
                	// manipulator cannot change the field any other way.
                	d_asId = manipulator.manipulateAttribute(
                        d_asId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASID]);
                    break;
                case ATTRIBUTE_ID_ASIDSN:
                	d_asIdSn = manipulator.manipulateAttribute(
                        d_asIdSn,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASIDSN]);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(
                AttributeManipulator manipulator)
        {
            // Same order as AccessAttributes: asId first, then asIdSn, each taking the returned
            // value.
            d_asId = manipulator.manipulateAttribute(
                                       d_asId,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASID]);
            d_asIdSn = manipulator.manipulateAttribute(
                                       d_asIdSn,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ASIDSN]);
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Three-attribute sequence: an entry list, an optional priority and a service name.
    /// </summary>
    internal sealed class RegisterRequestServiceRequest : IEncodableSequence
    {
        // CONSTANTS
        public const int NUM_ATTRIBUTES = 3;

        private const int ATTRIBUTE_ID_LIST = 0;
        private const int ATTRIBUTE_ID_PRIORITY = 1;
        private const int ATTRIBUTE_ID_SERVICENAME = 2;
		
        private const int ATTRIBUTE_INDEX_LIST = 0;
        private const int ATTRIBUTE_INDEX_PRIORITY = 1;
        private const int ATTRIBUTE_INDEX_SERVICENAME = 2;
        /// <summary>
        /// Unlike the other two entries, the list entry also carries a
        /// RegisterRequestServiceRequestEntry instance and the SEQUENCE datatype.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[3]
        {
			new AttributeInfo(
				ATTRIBUTE_ID_LIST,
				0,
				"list",
				false,
                new RegisterRequestServiceRequestEntry(),
                Schema.Datatype.SEQUENCE),
			new AttributeInfo(
				ATTRIBUTE_ID_PRIORITY,
				1, 
				"priority",
				false),
			new AttributeInfo(
				ATTRIBUTE_ID_SERVICENAME,
				4, 
				"ServiceName",
				false)
        };

		//CREATORS
        public RegisterRequestServiceRequest()
        {
            this.Init();
        }

		/// <summary>
		/// Public setters mean callers can replace or null the list; Init restores an empty one.
		/// </summary>
		public List<RegisterRequestServiceRequestEntry> list { get; set; }
		public int? priority { get; set; }
		public string ServiceName { get; set; }

        public override String ToString()
        {
            StringBuilder tmp = new StringBuilder();
            tmp.Append("RegisterRequestServiceRequest = {");
            // A null list prints as "[]"; two entries print joined by ", " inside the brackets.
            string listValue = this.list == null ? string.Empty : string.Join(", ",this.list);
            tmp.Append("list: " + "[" + listValue + "], ");
            tmp.Append(string.Format("priority: {0}, ", this.priority));
            tmp.Append("ServiceName: " + this.ServiceName);
            tmp.Append("}");
            return tmp.ToString();
        }

        private void Init()
        {
			// A new list on each Init, so Reset does not empty a list a caller may still hold.
			this.list = new List<RegisterRequestServiceRequestEntry>();
            // new int?() is null, so priority has no value until it is set or decoded.
            this.priority = new int? ();
            this.ServiceName = null;
        }
		
		//IEncodable methods
        #region IEncodable methods
        Object IEncodable.CreateNewInstance()
        {
            return new RegisterRequestServiceRequest();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }
        #endregion

        #region IEncodableSequence methods
        AttributeInfo IEncodableSequence.LookupAttributeInfo(
            int attributeId)
        {
            switch (attributeId)
            {
				case ATTRIBUTE_ID_LIST:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
				case ATTRIBUTE_ID_PRIORITY:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
				case ATTRIBUTE_ID_SERVICENAME:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME];
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        int IEncodableSequence.AccessAttribute(
                AttributeVisitor visitor,
                int attributeId)
        {
            // Visits one field by id; unknown ids throw ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                   visitor.visitAttribute<RegisterRequestServiceRequestEntry>(
                       this.list,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                   break;

				case ATTRIBUTE_ID_PRIORITY:
                    visitor.visitAttribute(this.priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
       				break;
				case ATTRIBUTE_ID_SERVICENAME:
                    visitor.visitAttribute(this.ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
       				break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
           	// Fixed order: list, then priority, then ServiceName.
           	visitor.visitAttribute<RegisterRequestServiceRequestEntry>(
               this.list,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            visitor.visitAttribute(this.priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            visitor.visitAttribute(this.ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(
                AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    // The list is not reassigned: entries reach this object only by being added to
                    // the list instance passed in, while priority and ServiceName take the
                    // returned value.
                    manipulator.manipulateAttribute<RegisterRequestServiceRequestEntry>(
                        this.list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;

				case ATTRIBUTE_ID_PRIORITY:
                	this.priority = manipulator.manipulateAttribute(
                        this.priority, 
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                    break;
				case ATTRIBUTE_ID_SERVICENAME:
                	this.ServiceName = manipulator.manipulateAttribute(
                        this.ServiceName, 
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(
                AttributeManipulator manipulator)
        {
            // Same order as AccessAttributes, and the same in-place rule for the list.
            manipulator.manipulateAttribute<RegisterRequestServiceRequestEntry>(
                       this.list,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
          	this.priority = manipulator.manipulateAttribute(
                       this.priority,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
          	this.ServiceName = manipulator.manipulateAttribute(
                       this.ServiceName,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            return 0;
        }
        #endregion
    }
}
