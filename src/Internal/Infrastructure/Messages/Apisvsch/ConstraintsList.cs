/*
 * Holds a list of Constraint items as an encodable sequence with one attribute. A static table
 * describes that attribute under id 0. The interface methods resolve id 0 to the table entry and
 * pass the list to a visitor or manipulator. The constructor and Reset both run Init, so a new or
 * reset instance starts with an empty list.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
    using static Talrotrolp.Bravelor.Schema;

    internal class ConstraintsList : IEncodableSequence
    {
        /// <summary>
        /// Must equal the length of AttributeInfoArray, which has exactly one entry.
        /// </summary>
        public const int NumAttributes = 1;
        private const int AttributeIdConstraint = 0;

        /// <summary>
        /// The single entry sits at index 0, the same value as its id, and every accessor below
        /// reads AttributeInfoArray[0] directly. It pairs the attribute with a Constraint value and
        /// Datatype.SEQUENCE.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new[]
                                                      {
                new AttributeInfo(
                    AttributeIdConstraint,
                    ElementFlags.None,
                    "constraint",
                    new Constraint(),
                    Datatype.SEQUENCE)
                                                      };

        public ConstraintsList()
        {
            Init();
        }

        [CodecXmlElement("constraint")]
        public List<Constraint> Constraint
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a separate instance whose list is already empty, because the constructor runs
        /// Init.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new ConstraintsList();
        }

        /// <summary>
        /// Init assigns a new empty list instead of clearing the old one, so a reference taken
        /// earlier keeps its items.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            if (attributeId == AttributeIdConstraint)
            {
                return AttributeInfoArray[0];
            }
            else
            {
                // Any id other than 0 reaches this branch and throws; there is no fallback entry.
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == AttributeIdConstraint)
            {
                // The list object itself is handed over, so the visitor sees its current items.
                visitor.visitAttribute(Constraint, AttributeInfoArray[0]);
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Constraint, AttributeInfoArray[0]);
            return Error.NONE;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            if (attributeId == AttributeIdConstraint)
            {
                // The manipulator's return value is not assigned back. The property keeps the same
                // list object, and only changes made to that object remain.
                manipulator.manipulateAttribute(Constraint, AttributeInfoArray[0]);
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(Constraint, AttributeInfoArray[0]);
            return Error.NONE;
        }

        public override string ToString()
        {
            // A null list, possible because the setter is public, prints as empty brackets.
            // Otherwise the items are joined with ", " through each item's ToString; for example,
            // two items give "constraint: [a, b]".
            string constraintToString = (Constraint != null)
                ? string.Join(", ", Constraint)
                : string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("ConstraintsList = {");
            sb.Append("constraint: [" + constraintToString + "]");
            sb.Append("}");

            return sb.ToString();
        }

        private void Init()
        {
            Constraint = new List<Constraint>();
        }
    }
}
