/*
 * Holds one of two alternatives, a TopicRouting or an Error, with d_selectionId recording which
 * one is live. The make methods reset both fields before allocating the chosen one, so at most one
 * is non-null, and the getters return null for whichever is not selected. The codec reaches the
 * live alternative through manipulateSelection and accessSelection, and can pick one by id with
 * makeSelection before decoding into it.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveAndRouteResultChoice : IEncodableChoice
    {
        private TopicRouting d_topicRouting;
        private Error d_error;

        //Current selection
        private int d_selectionId;

        /// <summary>
        /// Selection ids equal their indexes into this array, so id 1 reads the error entry.
        /// </summary>
        public new readonly static AttributeInfo[] SELECTION_INFO_ARRAY =
            new AttributeInfo[]
        {
           new AttributeInfo(SELECTION_ID_TOPICROUTING,0,"topicRouting",false),
           new AttributeInfo(SELECTION_ID_ERROR,0,"error",false),
        };

        public const int NUM_SELECTIONS = 2;
        private const int SELECTION_INDEX_TOPICROUTING = 0;
        private const int SELECTION_INDEX_ERROR = 1;
        /// <summary>
        /// -1 marks no selection; it is also what the methods below return when nothing is selected
        /// or a requested id is unknown.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_TOPICROUTING = 0;
        private const int SELECTION_ID_ERROR = 1;

        public const string CLASS_NAME = "ResolveAndRouteResultChoice";

        public ResolveAndRouteResultChoice()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveAndRouteResultChoice();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_topicRouting = null;
            d_error = null;
        }

        /// <summary>
        /// Unknown ids give null, with no exception.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_TOPICROUTING:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_TOPICROUTING];
                case SELECTION_ID_ERROR:
                    return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR];
            }

            return null;
        }

        /// <summary>
        /// Works on the live alternative only; with nothing selected it touches no field and
        /// returns -1, otherwise 0.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_TOPICROUTING:
                    manip.manipulateAttribute(d_topicRouting, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOPICROUTING]);
                    break;
                case SELECTION_ID_ERROR:
                    manip.manipulateAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }

            return 0;
        }

        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_TOPICROUTING:
                    visitor.visitAttribute(d_topicRouting, SELECTION_INFO_ARRAY[SELECTION_INDEX_TOPICROUTING]);
                    break;
                case SELECTION_ID_ERROR:
                    visitor.visitAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                    break;
                default:
                    return SELECTION_ID_UNDEFINED;
            }

            return 0;
        }

        /// <summary>
        /// Id 0 selects TopicRouting and 1 selects Error; any other id returns -1 and leaves the
        /// current selection as it was.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_TOPICROUTING: makeTopicRouting(); break;
                case SELECTION_ID_ERROR: makeError(); break;
                default: return SELECTION_ID_UNDEFINED;
            }

            return 0;
        }

        //------ Functions for selection TopicRouting -------
        public void makeTopicRouting()
        {
            // Clears any Error left from a previous selection, so only one alternative is set
            // afterwards.
            Reset();

            d_topicRouting = new TopicRouting();
            d_selectionId = SELECTION_ID_TOPICROUTING;
        }

        public TopicRouting topicRouting()
        {
            // The literal 0 equals SELECTION_ID_TOPICROUTING; with Error or nothing selected this
            // returns null.
            return 0 == d_selectionId ? d_topicRouting : null;
        }

        public bool isTopicRouting()
        {
            return 0 == d_selectionId;
        }

        //------ Functions for selection Error -------

        public void makeError()
        {
            Reset();
            d_error = new Error();
            d_selectionId = SELECTION_ID_ERROR;
        }

        public Error error()
        {
            // The literal 1 equals SELECTION_ID_ERROR; with TopicRouting or nothing selected this
            // returns null.
            return 1 == d_selectionId ? d_error : null;
        }

        public bool isError()
        {
            return 1 == d_selectionId;
        }

        public int selectionId()
        {
            return d_selectionId;
        }


        /// <summary>
        /// Anything that is not Error, including no selection, takes the TopicRouting branch; with
        /// no selection d_topicRouting is null and prints as empty quotes.
        /// </summary>
        public override string ToString()
        {
            if (!isError())
            {
                return string.Format("TopicRouting = '{0}' ", d_topicRouting);
            }
            else
            {
                return string.Format("Error = '{0}' ", d_error);
            }
        }
    }
}
