/*
 * Pairs a resolve-and-route id with a ResolveAndRouteResultChoice that holds either a topic
 * routing or an error, and exposes both to the codec by attribute id. The id is an int, so
 * manipulators return the new value and the methods write it back, while the choice is a reference
 * that the manipulator fills in place. Construction and Reset leave the id at 0 and the choice
 * with nothing selected.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveAndRouteResult : IEncodableSequence
    {
        /// <summary>
        /// Value type: a manipulator cannot change it through the argument, which is why every
        /// manipulate call assigns its return value back here.
        /// </summary>
        private int d_resolveAndRouteId;
        private ResolveAndRouteResultChoice d_choice;

        /// <summary>
        /// Entries follow the ATTRIBUTE_INDEX order, and each id equals its index, so id 1 selects
        /// the choice.
        /// </summary>
        public new readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
        {
         new AttributeInfo(ATTRIBUTE_ID_RESOLVEANDROUTEID,1,"resolveAndRouteId",false),
         new AttributeInfo(ATTRIBUTE_ID_CHOICE,65536,"choice",false),
        };

        public const int NUM_ATTRIBUTES = 2;
        private const int ATTRIBUTE_INDEX_RESOLVEANDROUTEID = 0;
        private const int ATTRIBUTE_INDEX_CHOICE = 1;
        private const int ATTRIBUTE_ID_RESOLVEANDROUTEID = 0;
        private const int ATTRIBUTE_ID_CHOICE = 1;

        public const string CLASS_NAME = "ResolveAndRouteResult";

        public ResolveAndRouteResult()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveAndRouteResult();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_resolveAndRouteId = 0;
            // A new choice starts with selection -1, so choice().isTopicRouting() and isError()
            // are both false until a selection is made.
            d_choice = new ResolveAndRouteResultChoice();
        }

        /// <summary>
        /// Unknown ids give null rather than an exception.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESOLVEANDROUTEID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTEID];
                case ATTRIBUTE_ID_CHOICE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE];
            }

            return null;
        }

        /// <summary>
        /// Id first, choice second, matching AccessAttributes; returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_resolveAndRouteId = manip.manipulateAttribute(d_resolveAndRouteId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTEID]);
            manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);

            return 0;
        }

        /// <summary>
        /// Ids other than 0 and 1 throw ArgumentException instead of returning an error code.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVEANDROUTEID:
                    d_resolveAndRouteId = manip.manipulateAttribute(d_resolveAndRouteId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTEID]);
                    break;
                case ATTRIBUTE_ID_CHOICE:
                    manip.manipulateAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVEANDROUTEID:
                    visitor.visitAttribute(d_resolveAndRouteId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTEID]);
                    break;
                case ATTRIBUTE_ID_CHOICE:
                    visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resolveAndRouteId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTEID]);
            visitor.visitAttribute(d_choice, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);

            return 0;
        }

        public void setResolveAndRouteId(int value)
        {
            d_resolveAndRouteId = value;
        }

        public int resolveAndRouteId()
        {
            return d_resolveAndRouteId;
        }

        /// <summary>
        /// Stores the reference given, so the result and the caller then share the same choice
        /// object.
        /// </summary>
        public void setChoice(ResolveAndRouteResultChoice value)
        {
            d_choice = value;
        }

        public ResolveAndRouteResultChoice choice()
        {
            return d_choice;
        }

        /// <summary>
        /// The id is printed in quotes, followed by the text the choice's own ToString produces.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("ResolveAndRouteId = '{0}' ", d_resolveAndRouteId));
            stringBuilder.Append(string.Format("Choice = '{0}'", d_choice));
            return stringBuilder.ToString();
        }
    }
}
