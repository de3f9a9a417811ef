/*
 * Defines data records that a generic codec reads and fills through one static AttributeInfo table
 * per type. Sequences hold a fixed set of fields, and choices hold at most one of two
 * alternatives. An OpenResponse carries a list of OpenResult, each pairing an int id with an
 * OpenResultChoice that is either an Opened or an Error; Reachable wraps a ReachableChoice and an
 * optional priority; Permissions pairs a string with an int list, and ResolutionFieldException
 * pairs a string list with an Error. Every type builds its defaults in init, which both the
 * constructor and Reset call, and codec callers address fields by attribute id, which each switch
 * maps to a slot in the table. A choice must first be selected with a make method or
 * makeSelection, because the manipulate and access calls act only on the current selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Schema = Talrotrolp.Bravelor.Schema;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    /// <summary>
    /// Sequence with a single attribute, a list of OpenResult. The constructor and Reset both go
    /// through init, so a reset instance matches a freshly built one: an empty list, not null.
    /// </summary>
    internal sealed class OpenResponse :
           IEncodableSequence
    {


        public OpenResponse()
        {
            init();
        }


        /// <summary>
        /// Returns a new default instance, not a copy of this one, so its result list starts empty
        /// whatever this object holds.
        /// </summary>
        public Object CreateNewInstance()
        {
            return new OpenResponse();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// init assigns a new empty list instead of clearing the old one, so a list obtained
        /// earlier through resultList() keeps its elements after Reset and is no longer attached to
        /// this object.
        /// </summary>
        private void init()
        {
            d_resultList = new List<OpenResult>();
            return;
        }


        /// <summary>
        /// Maps an attribute id to its table entry. Unknown ids yield null here, while
        /// ManipulateAttribute and AccessAttribute throw for them; for example id 0 gives entry 0
        /// and id 1 gives null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_RESULTLIST)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST];
            }
            return null;
        }

        /// <summary>
        /// The manipulator's return value is ignored because the list is a reference, so any change
        /// has to be made on that list object itself. The method always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            return 0;
        }
        /// <summary>
        /// Only id 0 is accepted; any other id throws ArgumentException with the id in the message,
        /// for example "Invalid attributeid: 3".
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_RESULTLIST)
            {
                manip.manipulateAttribute(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Read-only counterpart of ManipulateAttribute: the visitor gets the current list and its
        /// table entry, and the same id check applies.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_RESULTLIST)
            {
                visitor.visitAttribute(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            return 0;
        }
        /// <summary>
        /// Stores the reference as given, with no copy, so later changes the caller makes to that
        /// list show through this object.
        /// </summary>
        public void setResultList(List<OpenResult> value)
        {
            d_resultList = value;
        }
        public List<OpenResult> resultList()
        { return d_resultList; }
        /// <summary>
        /// Elements are appended back to back using each OpenResult's own ToString with no
        /// separator. An empty list gives "ResultList = {}", and a single result with id 3 gives
        /// "ResultList = {OpenId = '3' Choice = '...' }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ResultList = {");
            foreach (OpenResult element in d_resultList)
            {
                builder.Append(element);
            }
            builder.Append("}");
            return builder.ToString();
        }
        /// <summary>
        /// The null initializer is overwritten right away, since field initializers run before the
        /// constructor body, which calls init.
        /// </summary>
        private List<OpenResult> d_resultList = null;
        public const int NUM_ATTRIBUTES = 1;
        /// <summary>
        /// The table is indexed by the ATTRIBUTE_INDEX constants while each entry carries its
        /// ATTRIBUTE_ID, so entry order here must match those index values. This entry takes two
        /// extra arguments, a fresh OpenResult and Schema.Datatype.SEQUENCE, matching the list's
        /// element type.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {  new AttributeInfo(ATTRIBUTE_ID_RESULTLIST,
                                                    0 /* flags */,
                                                    "resultList",
                                                    false /*not array*/,
                                                    new OpenResult(),
                                                    Schema.Datatype.SEQUENCE) };

        /// <summary>
        /// Index and id are both 0 here but kept apart: the id is what callers pass in, the index
        /// is the slot in ATTRIBUTE_INFO_ARRAY that the lookups read.
        /// </summary>
        private const int ATTRIBUTE_INDEX_RESULTLIST = 0;

        private const int ATTRIBUTE_ID_RESULTLIST = 0;

        public const string CLASS_NAME = "OpenResponse";
    }


    /// <summary>
    /// Sequence pairing an int id with an OpenResultChoice. By default the id is 0 and the choice
    /// has nothing selected.
    /// </summary>
    internal sealed class OpenResult :
           IEncodableSequence
    {


        public OpenResult()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new OpenResult();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// init builds a new choice object, so a choice obtained earlier through choice() is
        /// detached from this instance after Reset.
        /// </summary>
        private void init()
        {
            d_openId = 0;
            d_choice = new OpenResultChoice();
            return;
        }


        /// <summary>
        /// Ids 0 and 1 map to entries 0 and 1; any other id yields null rather than an exception.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_OPENID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENID];
                    }
                case ATTRIBUTE_ID_CHOICE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// The int is passed by value, so the new value has to come back through the return and be
        /// reassigned; the choice is a reference updated in place, and its return is dropped.
        /// Fields are handled in table order, openId then choice.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_openId = manip.manipulateAttribute(d_openId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENID]);
            manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }
        /// <summary>
        /// Same per-field handling as ManipulateAttributes, limited to one id; an unknown id throws
        /// ArgumentException instead of returning a status.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_OPENID:
                    {
                        d_openId = manip.manipulateAttribute(d_openId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENID]);
                        break;
                    }
                case ATTRIBUTE_ID_CHOICE:
                    {
                        manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_OPENID:
                    {
                        visitor.visitAttribute(d_openId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENID]);
                        break;
                    }
                case ATTRIBUTE_ID_CHOICE:
                    {
                        visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Visits both attributes in table order without changing either; always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_openId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENID]);
            visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }
        public void setOpenId(int value)
        {
            d_openId = value;
        }
        public int openId()
        { return d_openId; }
        /// <summary>
        /// Stores the given reference without copying; later manipulate and access calls work on
        /// exactly that object.
        /// </summary>
        public void setChoice(OpenResultChoice value)
        {
            d_choice = value;
        }
        public OpenResultChoice choice()
        { return d_choice; }
        /// <summary>
        /// Nests the choice's own text. For example, openId 7 with an error selected prints "OpenId
        /// = '7' Choice = 'Error = '...' ' ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(String.Format("OpenId = '{0}' ", d_openId));
            builder.Append(String.Format("Choice = '{0}' ", d_choice));
            return builder.ToString();
        }
        private int d_openId = 0;
        private OpenResultChoice d_choice = null;
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// Neither entry passes the extra element and datatype arguments that the list-valued
        /// entries elsewhere in this namespace use.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {  new AttributeInfo(ATTRIBUTE_ID_OPENID,
                                                    1 /* flags */,
                                                    "openId",
                                                    false /*not array*/),
                                   new AttributeInfo(ATTRIBUTE_ID_CHOICE,
                                                    65536 /* flags */,
                                                    "choice",
                                                    false /*not array*/) };

        private const int ATTRIBUTE_INDEX_OPENID = 0;
        private const int ATTRIBUTE_INDEX_CHOICE = 1;

        private const int ATTRIBUTE_ID_OPENID = 0;
        private const int ATTRIBUTE_ID_CHOICE = 1;

        public const string CLASS_NAME = "OpenResult";
    }


    /// <summary>
    /// Choice holding at most one alternative, an Opened or an Error, with d_selectionId recording
    /// which; -1 means nothing is selected. Because each make method resets first, at most one of
    /// d_opened and d_error is non-null at any time.
    /// </summary>
    internal sealed class OpenResultChoice :
           IEncodableChoice
    {

        public OpenResultChoice()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new OpenResultChoice();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// Clears both alternatives and marks the selection undefined. Every make method calls
        /// Reset first, so switching from error to opened drops the earlier Error object.
        /// </summary>
        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_opened = null;
            d_error = null;
            return;
        }


        /// <summary>
        /// Looks up by the id passed in, not by the current selection; ids other than 0 and 1 give
        /// null.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_OPENED:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_OPENED];
                    }
                case SELECTION_ID_ERROR:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Acts only on the selected alternative. It returns SELECTION_ID_UNDEFINED (-1) when
        /// nothing is selected and 0 otherwise, and never throws, unlike the sequence methods. Both
        /// alternatives are objects updated in place, so the manipulator's return is dropped.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_OPENED:
                    {
                        manip.manipulateAttribute(d_opened, SELECTION_INFO_ARRAY[SELECTION_INDEX_OPENED]);
                        break;
                    }
                case SELECTION_ID_ERROR:
                    {
                        manip.manipulateAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Read-only dispatch on the current selection, with the same -1 result when nothing is
        /// selected.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_OPENED:
                    {
                        visitor.visitAttribute(d_opened, SELECTION_INFO_ARRAY[SELECTION_INDEX_OPENED]);
                        break;
                    }
                case SELECTION_ID_ERROR:
                    {
                        visitor.visitAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Selects by id, creating a default alternative. For example, makeSelection(1) runs
        /// makeError, leaving selectionId 1 with a new Error; makeSelection(5) returns -1 and
        /// leaves the existing selection unchanged.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_OPENED:
                    {
                        makeOpened();
                        break;
                    }
                case SELECTION_ID_ERROR:
                    {
                        makeError();
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Order matters: Reset sets the id to -1 and nulls both fields, so the new object and the
        /// id must be assigned after it, or they would be wiped.
        /// </summary>
        public void makeOpened()
        {
            Reset();
            d_opened = new Opened();
            d_selectionId = SELECTION_ID_OPENED;
        }
        /// <summary>
        /// Returns null rather than throwing when the other alternative or no alternative is
        /// selected.
        /// </summary>
        public Opened opened()
        {
            return d_selectionId == SELECTION_ID_OPENED ? d_opened : null;
        }
        public bool isOpened()
        {
            return d_selectionId == SELECTION_ID_OPENED;
        }

        /// <summary>
        /// Same order as makeOpened: Reset, then the new Error, then the id.
        /// </summary>
        public void makeError()
        {
            Reset();
            d_error = new Error();
            d_selectionId = SELECTION_ID_ERROR;
        }
        public Error error()
        {
            return d_selectionId == SELECTION_ID_ERROR ? d_error : null;
        }
        public bool isError()
        {
            return d_selectionId == SELECTION_ID_ERROR;
        }

        public int selectionId()
        {
            return d_selectionId;
        }
        /// <summary>
        /// Only the error case is tested. Every other state, including no selection, takes the
        /// opened branch, so an empty choice prints "Opened = '' " because String.Format renders a
        /// null argument as empty text.
        /// </summary>
        public override string ToString()
        {
            if (isError())
            {
                return String.Format("Error = '{0}' ", d_error);
            }
            else
            {
                return String.Format("Opened = '{0}' ", d_opened);
            }
        }

        /// <summary>
        /// The default value 0 would equal SELECTION_ID_OPENED, but the constructor calls init,
        /// which sets -1 before any other use.
        /// </summary>
        private int d_selectionId;
        private Opened d_opened;
        private Error d_error;

        public const int NUM_SELECTIONS = 2;

        /// <summary>
        /// Entries are read through the SELECTION_INDEX constants, so their order here must stay
        /// opened first, then error.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY =
            new AttributeInfo[] {new AttributeInfo(SELECTION_ID_OPENED,
                                                    0,
                                                    "opened",
                                                    false),
                                 new AttributeInfo(SELECTION_ID_ERROR,
                                                    0,
                                                    "error",
                                                    false)};
        private const int SELECTION_INDEX_OPENED = 0;
        private const int SELECTION_INDEX_ERROR = 1;

        /// <summary>
        /// -1 lies outside the valid ids 0 and 1, so it serves both as the no-selection marker and
        /// as the failure return of the selection methods.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_OPENED = 0;
        private const int SELECTION_ID_ERROR = 1;

        public const string CLASS_NAME = "OpenResultChoice";
    }


    /// <summary>
    /// Sequence of a service string and a list of ints; by default these are an empty string and an
    /// empty list, not null.
    /// </summary>
    internal sealed class Permissions :
           IEncodableSequence
    {


        public Permissions()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new Permissions();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// Each init allocates a new list, so a list handed out earlier keeps its contents after
        /// Reset.
        /// </summary>
        private void init()
        {
            d_service = "";
            d_entitlementsList = new List<int>();
            return;
        }


        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_SERVICE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE];
                    }
                case ATTRIBUTE_ID_ENTITLEMENTSLIST:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ENTITLEMENTSLIST];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Strings are immutable, so the service value has to come back through the manipulator's
        /// return and be reassigned; the int list is a reference changed in place. Order follows
        /// the table.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_service = manip.manipulateAttribute(d_service, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE]);
            manip.manipulateAttribute(d_entitlementsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ENTITLEMENTSLIST]);
            return 0;
        }
        /// <summary>
        /// Ids 0 and 1 select service and entitlementsList; any other id throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICE:
                    {
                        d_service = manip.manipulateAttribute(d_service, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE]);
                        break;
                    }
                case ATTRIBUTE_ID_ENTITLEMENTSLIST:
                    {
                        manip.manipulateAttribute(d_entitlementsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ENTITLEMENTSLIST]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Read-only counterpart with the same id check; the visitor gets the current value and its
        /// table entry.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICE:
                    {
                        visitor.visitAttribute(d_service, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE]);
                        break;
                    }
                case ATTRIBUTE_ID_ENTITLEMENTSLIST:
                    {
                        visitor.visitAttribute(d_entitlementsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ENTITLEMENTSLIST]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_service, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE]);
            visitor.visitAttribute(d_entitlementsList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ENTITLEMENTSLIST]);
            return 0;
        }
        public void setService(string value)
        {
            d_service = value;
        }
        public string service()
        { return d_service; }
        /// <summary>
        /// Stores the given list reference without copying.
        /// </summary>
        public void setEntitlementsList(List<int> value)
        {
            d_entitlementsList = value;
        }
        public List<int> entitlementsList()
        { return d_entitlementsList; }
        private string d_service = null;
        private List<int> d_entitlementsList = null;
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// The list entry takes two extra arguments, 0 and Schema.Datatype.INT32, matching its int
        /// elements; the service entry has none.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {  new AttributeInfo(ATTRIBUTE_ID_SERVICE,
                                                    4 /* flags */,
                                                    "service",
                                                    false /*not array*/),
                                   new AttributeInfo(ATTRIBUTE_ID_ENTITLEMENTSLIST,
                                                    1 /* flags */,
                                                    "entitlementsList",
                                                    false /*not array*/,
                                                    0,
                                                    Schema.Datatype.INT32) };

        private const int ATTRIBUTE_INDEX_SERVICE = 0;
        private const int ATTRIBUTE_INDEX_ENTITLEMENTSLIST = 1;

        private const int ATTRIBUTE_ID_SERVICE = 0;
        private const int ATTRIBUTE_ID_ENTITLEMENTSLIST = 1;

        public const string CLASS_NAME = "Permissions";
    }


    /// <summary>
    /// Sequence pairing a ReachableChoice with an optional double priority; a null priority means
    /// no value has been set.
    /// </summary>
    internal sealed class Reachable :
           IEncodableSequence
    {


        public Reachable()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new Reachable();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// Priority returns to null rather than 0, so a cleared instance can be told apart from one
        /// with a priority of zero.
        /// </summary>
        private void init()
        {
            d_choice = new ReachableChoice();
            d_priority = null;
            return;
        }


        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_CHOICE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE];
                    }
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Choice first, then priority, matching the table. The nullable priority is a value type,
        /// so it is reassigned from the manipulator's return, which may be null.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            d_priority = manip.manipulateAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            return 0;
        }
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHOICE:
                    {
                        manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                        break;
                    }
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        d_priority = manip.manipulateAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHOICE:
                    {
                        visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                        break;
                    }
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        /// <summary>
        /// The visitor receives d_priority even when it is null; no check is made here.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            return 0;
        }
        public void setChoice(ReachableChoice value)
        {
            d_choice = value;
        }
        public ReachableChoice choice()
        { return d_choice; }
        /// <summary>
        /// Takes a plain double, so the nullable field can be cleared only through Reset or the
        /// manipulator.
        /// </summary>
        public void setPriority(double value)
        {
            d_priority = value;
        }
        public double? priority()
        { return d_priority; }
        /// <summary>
        /// Prints only the choice's text. For example, a point-of-presence selection of "abc"
        /// prints "abc", and the priority does not appear.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(String.Format("{0}", d_choice));
            return builder.ToString();
        }
        private ReachableChoice d_choice = null;
        private double? d_priority = null;
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// The choice entry sits at index 0 and priority at index 1, matching the index constants
        /// below.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {  new AttributeInfo(ATTRIBUTE_ID_CHOICE,
                                                    65536 /* flags */,
                                                    "choice",
                                                    false /*not array*/),
                                   new AttributeInfo(ATTRIBUTE_ID_PRIORITY,
                                                    1 /* flags */,
                                                    "priority",
                                                    false /*not array*/) };

        private const int ATTRIBUTE_INDEX_CHOICE = 0;
        private const int ATTRIBUTE_INDEX_PRIORITY = 1;

        private const int ATTRIBUTE_ID_CHOICE = 0;
        private const int ATTRIBUTE_ID_PRIORITY = 1;

        public const string CLASS_NAME = "Reachable";
    }


    /// <summary>
    /// Choice holding either a MulticastEndpointRange object or a point-of-presence string, with
    /// the same -1 convention for no selection as OpenResultChoice.
    /// </summary>
    internal sealed class ReachableChoice :
           IEncodableChoice
    {

        public ReachableChoice()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new ReachableChoice();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// Clears both alternatives; make methods rely on this to drop whichever alternative was
        /// selected before.
        /// </summary>
        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_multicastEndpointRange = null;
            d_pointOfPresenceId = null;
            return;
        }


        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_MULTICASTENDPOINTRANGE:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_MULTICASTENDPOINTRANGE];
                    }
                case SELECTION_ID_POINTOFPRESENCEID:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_POINTOFPRESENCEID];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// The range alternative is an object updated in place, while the string alternative is
        /// reassigned from the manipulator's return. It returns -1 when nothing is selected.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_MULTICASTENDPOINTRANGE:
                    {
                        manip.manipulateAttribute(d_multicastEndpointRange, SELECTION_INFO_ARRAY[SELECTION_INDEX_MULTICASTENDPOINTRANGE]);
                        break;
                    }
                case SELECTION_ID_POINTOFPRESENCEID:
                    {
                        d_pointOfPresenceId = manip.manipulateAttribute(d_pointOfPresenceId, SELECTION_INFO_ARRAY[SELECTION_INDEX_POINTOFPRESENCEID]);
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Read-only dispatch on the current selection; -1 when none is selected.
        /// </summary>
        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_MULTICASTENDPOINTRANGE:
                    {
                        visitor.visitAttribute(d_multicastEndpointRange, SELECTION_INFO_ARRAY[SELECTION_INDEX_MULTICASTENDPOINTRANGE]);
                        break;
                    }
                case SELECTION_ID_POINTOFPRESENCEID:
                    {
                        visitor.visitAttribute(d_pointOfPresenceId, SELECTION_INFO_ARRAY[SELECTION_INDEX_POINTOFPRESENCEID]);
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Unknown ids return -1 without calling Reset, so a failed call keeps the current
        /// selection and its value.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_MULTICASTENDPOINTRANGE:
                    {
                        makeMulticastEndpointRange();
                        break;
                    }
                case SELECTION_ID_POINTOFPRESENCEID:
                    {
                        makePointOfPresenceId("");
                        break;
                    }
                default:
                    return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Reset comes first so that a previously stored point-of-presence string is cleared before
        /// the new range and id are set.
        /// </summary>
        public void makeMulticastEndpointRange()
        {
            Reset();
            d_multicastEndpointRange = new MulticastEndpointRange();
            d_selectionId = SELECTION_ID_MULTICASTENDPOINTRANGE;
        }
        public MulticastEndpointRange multicastEndpointRange()
        {
            return d_selectionId == SELECTION_ID_MULTICASTENDPOINTRANGE ? d_multicastEndpointRange : null;
        }
        public bool isMulticastEndpointRange()
        {
            return d_selectionId == SELECTION_ID_MULTICASTENDPOINTRANGE;
        }

        /// <summary>
        /// After Reset, the string is stored as given. Passing null leaves isPointOfPresenceId()
        /// true while pointOfPresenceId() returns null.
        /// </summary>
        public void makePointOfPresenceId(string pointOfPresenceId)
        {
            Reset();
            d_pointOfPresenceId = pointOfPresenceId;
            d_selectionId = SELECTION_ID_POINTOFPRESENCEID;
        }
        /// <summary>
        /// Returns null whenever the other alternative or no alternative is selected.
        /// </summary>
        public string pointOfPresenceId()
        {
            return d_selectionId == SELECTION_ID_POINTOFPRESENCEID ? d_pointOfPresenceId : null;
        }
        public bool isPointOfPresenceId()
        {
            return d_selectionId == SELECTION_ID_POINTOFPRESENCEID;
        }

        public int selectionId()
        {
            return d_selectionId;
        }
        /// <summary>
        /// Null point-of-presence text prints as nothing, a range prints through its own ToString,
        /// and an unselected choice prints "[]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (selectionId() == SELECTION_ID_POINTOFPRESENCEID)
            {
                builder.Append(d_pointOfPresenceId ?? "");
            }
            else if (selectionId() == SELECTION_ID_MULTICASTENDPOINTRANGE)
            {
                builder.Append(String.Format("{0}", d_multicastEndpointRange));
            }
            else
            {
                builder.Append("[]");
            }
            return builder.ToString();
        }

        /// <summary>
        /// The constructor's init call replaces the default 0, which would otherwise read as the
        /// multicast selection, with -1.
        /// </summary>
        private int d_selectionId;
        private MulticastEndpointRange d_multicastEndpointRange;
        private string d_pointOfPresenceId;

        public const int NUM_SELECTIONS = 2;

        /// <summary>
        /// Entries are read through the SELECTION_INDEX constants, so their order must stay range
        /// first, then point of presence.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY =
            new AttributeInfo[] {new AttributeInfo(SELECTION_ID_MULTICASTENDPOINTRANGE,
                                                    0,
                                                    "multicastEndpointRange",
                                                    false),
                                 new AttributeInfo(SELECTION_ID_POINTOFPRESENCEID,
                                                    4,
                                                    "pointOfPresenceId",
                                                    false)};
        private const int SELECTION_INDEX_MULTICASTENDPOINTRANGE = 0;
        private const int SELECTION_INDEX_POINTOFPRESENCEID = 1;

        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_MULTICASTENDPOINTRANGE = 0;
        private const int SELECTION_ID_POINTOFPRESENCEID = 1;

        public const string CLASS_NAME = "ReachableChoice";
    }


    /// <summary>
    /// Sequence pairing a list of strings with an Error; both start as new objects, not null.
    /// </summary>
    internal sealed class ResolutionFieldException :
           IEncodableSequence
    {


        public ResolutionFieldException()
        {
            init();
        }


        public Object CreateNewInstance()
        {
            return new ResolutionFieldException();
        }

        public void Reset()
        {
            init();
        }
        /// <summary>
        /// A new list and a new Error on each init, so references handed out earlier are detached
        /// after Reset.
        /// </summary>
        private void init()
        {
            d_fieldList = new List<string>();
            d_error = new Error();
            return;
        }


        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_FIELDLIST:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELDLIST];
                    }
                case ATTRIBUTE_ID_ERROR:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR];
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both fields are references updated in place, so both manipulator results are dropped.
        /// The list is handled first, then the error.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_fieldList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELDLIST]);
            manip.manipulateAttribute(d_error, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR]);
            return 0;
        }
        /// <summary>
        /// Ids 0 and 1 select the list and the error; any other id throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_FIELDLIST:
                    {
                        manip.manipulateAttribute(d_fieldList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELDLIST]);
                        break;
                    }
                case ATTRIBUTE_ID_ERROR:
                    {
                        manip.manipulateAttribute(d_error, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Read-only counterpart with the same id check and dispatch.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_FIELDLIST:
                    {
                        visitor.visitAttribute(d_fieldList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELDLIST]);
                        break;
                    }
                case ATTRIBUTE_ID_ERROR:
                    {
                        visitor.visitAttribute(d_error, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_fieldList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELDLIST]);
            visitor.visitAttribute(d_error, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR]);
            return 0;
        }
        /// <summary>
        /// Stores the given reference without copying; the same holds for setError.
        /// </summary>
        public void setFieldList(List<string> value)
        {
            d_fieldList = value;
        }
        public List<string> fieldList()
        { return d_fieldList; }
        public void setError(Error value)
        {
            d_error = value;
        }
        public Error error()
        { return d_error; }
        private List<string> d_fieldList = null;
        private Error d_error = null;
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// The list entry takes a string argument and Schema.Datatype.STRING, paralleling the int
        /// list entry on Permissions; the error entry takes no extra arguments.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {  new AttributeInfo(ATTRIBUTE_ID_FIELDLIST,
                                                    4 /* flags */,
                                                    "fieldList",
                                                    false /*not array*/,
                                                    "",
                                                    Schema.Datatype.STRING),
                                   new AttributeInfo(ATTRIBUTE_ID_ERROR,
                                                    0 /* flags */,
                                                    "error",
                                                    false /*not array*/) };

        /// <summary>
        /// The list sits at index 0 and the error at index 1; ids use the same numbers, but the
        /// lookups pass through the switch statements above.
        /// </summary>
        private const int ATTRIBUTE_INDEX_FIELDLIST = 0;
        private const int ATTRIBUTE_INDEX_ERROR = 1;

        private const int ATTRIBUTE_ID_FIELDLIST = 0;
        private const int ATTRIBUTE_ID_ERROR = 1;

        public const string CLASS_NAME = "ResolutionFieldException";
    }
}
