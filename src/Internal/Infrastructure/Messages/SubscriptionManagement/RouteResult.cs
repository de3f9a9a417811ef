/*
 * Pairs a list of Int32 route ids with a RouteResultChoice that holds either a success or an
 * error. init creates both fields: the list empty and the choice with no selection made. Both are
 * passed by reference to the manipulator or visitor and are not reassigned there. The choice
 * manages its own selection state; this sequence only forwards it as one IEncodable attribute.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class RouteResult : IEncodableSequence
    {
        public RouteResult()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new RouteResult();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_routeIdList = new List<Int32>();
            // A new RouteResultChoice starts with selection id -1. It reports nothing chosen until
            // makeRouteResult, makeError or makeSelection is called on it.
            d_choice = new RouteResultChoice();
        }

        /// <summary>
        /// Unknown ids return null rather than throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ROUTEIDLIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEIDLIST];
                case ATTRIBUTE_ID_CHOICE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE];
                default: return null;
            }
        }
        
        /// <summary>
        /// The id list uses the generic overload typed by Int32, and the choice uses the IEncodable
        /// overload. The return values are ignored and the method always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<Int32>(d_routeIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEIDLIST]);
            manip.manipulateAttribute((IEncodable)d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }

        /// <summary>
        /// Throws ArgumentException for any id other than 0 and 1.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ROUTEIDLIST: manip.manipulateAttribute<Int32>(d_routeIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEIDLIST]); break;
                case ATTRIBUTE_ID_CHOICE: manip.manipulateAttribute((IEncodable)d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ROUTEIDLIST: visitor.visitAttribute<Int32>(d_routeIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEIDLIST]); break;
                case ATTRIBUTE_ID_CHOICE: visitor.visitAttribute((IEncodable)d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<Int32>(d_routeIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEIDLIST]);
            visitor.visitAttribute((IEncodable)d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }

        /// <summary>
        /// Keeps the caller's list rather than a copy.
        /// </summary>
        public void setRouteIdList(List<Int32> value)
        {
            d_routeIdList = value;
        }
        public List<Int32> routeIdList()
        {
            return d_routeIdList;
        }
        public void setChoice(RouteResultChoice value)
        {
            d_choice = value;
        }
        public RouteResultChoice choice()
        {
            return d_choice;
        }

        /// <summary>
        /// For ids 3 and 7 this prints "RoutedIdList = {  [3],  [7], } " followed by the choice's
        /// own text. A choice with no selection prints as "RouteResult = '' ".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("RoutedIdList = { ");
            foreach (Int32 element in d_routeIdList)
            {
                builder.Append(String.Format(" [{0}], ", element));
            }
            builder.Append("} ");
            builder.Append(String.Format("Choice = '{0}' ", d_choice));

            return builder.ToString();
        }

        public const int NUM_ATTRIBUTES = 2;

		private const int ATTRIBUTE_INDEX_ROUTEIDLIST = 0;
		private const int ATTRIBUTE_INDEX_CHOICE = 1;

		private const int ATTRIBUTE_ID_ROUTEIDLIST = 0;
		private const int ATTRIBUTE_ID_CHOICE = 1;

        /// <summary>
        /// The routeIdList entry carries 0 and Schema.Datatype.INT32 as extra arguments, and the
        /// choice entry uses the short form. Order must follow the index constants, since lookups
        /// index the array by them.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_ROUTEIDLIST,
                1,
                "routeIdList",
                false,
                0,
                Schema.Datatype.INT32),
            new AttributeInfo(
                ATTRIBUTE_ID_CHOICE,
                65536,
                "choice",
                false)
        };

        public const string CLASS_NAME = "RouteResult";

        private List<Int32> d_routeIdList;
        private RouteResultChoice d_choice;
    };
}
