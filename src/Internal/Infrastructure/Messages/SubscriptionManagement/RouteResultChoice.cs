/*
 * Holds one of two alternatives, a RouteSuccess or an Error, tracked by d_selectionId, which is -1
 * when nothing is selected. The make methods call Reset first, so selecting one alternative nulls
 * the other and creates a new default object for the chosen one. The codec entry points follow the
 * current selection: makeSelection picks an alternative by id, then manipulateSelection or
 * accessSelection forward only that alternative.
 */
using System;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class RouteResultChoice : IEncodableChoice
    {
        public RouteResultChoice()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new RouteResultChoice();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_selectionId = SELECTION_ID_UNDEFINED;
            d_routeResult = null;
            d_error = null;
        }

        /// <summary>
        /// Returns null for ids outside 0 and 1. It describes an alternative by id, whichever one
        /// is currently selected.
        /// </summary>
        public AttributeInfo lookupSelectionInfo(int id)
        {
            switch (id)
            {
                case SELECTION_ID_ROUTERESULT: return SELECTION_INFO_ARRAY[SELECTION_INDEX_ROUTERESULT];
                case SELECTION_ID_ERROR: return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR];
                default: return null;
            }
        }
        

        /// <summary>
        /// With no selection made, this returns -1 without calling the manipulator. Otherwise it
        /// forwards the current object and returns 0.
        /// </summary>
        public int manipulateSelection(AttributeManipulator manip)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_ROUTERESULT: manip.manipulateAttribute((IEncodable)d_routeResult, SELECTION_INFO_ARRAY[SELECTION_INDEX_ROUTERESULT]); break;
                case SELECTION_ID_ERROR: manip.manipulateAttribute((IEncodable)d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]); break;
                default: return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        public int accessSelection(AttributeVisitor visitor)
        {
            switch (d_selectionId)
            {
                case SELECTION_ID_ROUTERESULT: visitor.visitAttribute((IEncodable)d_routeResult, SELECTION_INFO_ARRAY[SELECTION_INDEX_ROUTERESULT]); break;
                case SELECTION_ID_ERROR: visitor.visitAttribute((IEncodable)d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]); break;
                default: return SELECTION_ID_UNDEFINED;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success and -1 for an unknown id; in the unknown case the current selection
        /// is left untouched.
        /// </summary>
        public int makeSelection(int selectionId)
        {
            switch (selectionId) 
            {
                case SELECTION_ID_ROUTERESULT: 
                    makeRouteResult();
                    break;
                case SELECTION_ID_ERROR: 
                    makeError();
                    break;
                default:
                     return SELECTION_ID_UNDEFINED;
            }

            return 0;
        }
        
        /// <summary>
        /// Calling this after makeError discards the Error: Reset nulls it and sets the id to -1,
        /// then the RouteSuccess is created and the id set to 0. Calling it twice replaces the
        /// earlier RouteSuccess with a new one.
        /// </summary>
        public void makeRouteResult()
        {
            Reset();
            d_routeResult = new RouteSuccess();
            d_selectionId = SELECTION_ID_ROUTERESULT;
        }
        /// <summary>
        /// Returns null whenever the error alternative is selected or nothing is selected.
        /// </summary>
        public RouteSuccess routeResult()
        {
            if (SELECTION_ID_ROUTERESULT == d_selectionId)
            {
                return d_routeResult;
            }

            return null;
        }
        public bool isRouteResult()
        {
            return (SELECTION_ID_ROUTERESULT == d_selectionId);
        }
        
        public void makeError()
        {
            Reset();
            d_error = new Error();
            d_selectionId = SELECTION_ID_ERROR;
        }
        /// <summary>
        /// Returns null unless the error alternative is selected.
        /// </summary>
        public Error error()
        {
            if (SELECTION_ID_ERROR == d_selectionId)
            {
                return d_error;
            }

            return null;
        }
        public bool isError()
        {
            return (SELECTION_ID_ERROR == d_selectionId);
        }
        
        public int selectionId()
        {
            return d_selectionId;
        }

        /// <summary>
        /// Anything other than an error, including no selection, takes the RouteResult branch. With
        /// no selection d_routeResult is null and prints as "RouteResult = '' ".
        /// </summary>
        public override string ToString()
        {
            if (isError())
            {
                return String.Format("Error = '{0}' ", d_error);
            }
            else
            {
                return String.Format("RouteResult = '{0}' ", d_routeResult);
            }
        }

        public const int NUM_SELECTIONS = 2;

        private const int SELECTION_INDEX_ROUTERESULT = 0;
        private const int SELECTION_INDEX_ERROR = 1;

        /// <summary>
        /// -1 is also what makeSelection, manipulateSelection and accessSelection return when no
        /// valid alternative applies.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_ROUTERESULT = 0;
        private const int SELECTION_ID_ERROR = 1;

        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
            new AttributeInfo(
                SELECTION_ID_ROUTERESULT,
                0,
                "routeResult",
                false),
            new AttributeInfo(
                SELECTION_ID_ERROR,
                0,
                "error",
                false)
        };

        public const string CLASS_NAME = "RouteResultChoice";

        private RouteSuccess d_routeResult;
        private Error d_error;
        private int d_selectionId;
    };
}
