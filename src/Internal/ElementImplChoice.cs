/*
 * Represents a choice element that holds at most one selected sub-element in d_value, with a
 * separate null flag, and implements the encodable choice interface so a codec can read and write
 * the selection by numeric ID. Every selecting path stores the new field through setPrivateValue,
 * which also clears the null flag. These paths are setChoiceImpl, setElementImpl, the elementImpl
 * lookups and makeSelection. Reset and SetNull drop the selection, but they set the null flag only
 * for a nullable choice. The copy constructor, Clone and CreateNewInstance clone the selection,
 * and attribute lookups map a selection ID to an index in the type's definitions and then to that
 * definition.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
               .EncodeableChoice_Fields;

namespace Talrotrolp.Bravelor.Internal
{
    internal class ElementImplChoice : ElementImpl, IEncodableChoice
    {
        /// <summary>
        /// The currently selected sub-element, or null when nothing is selected; each selecting
        /// call replaces it outright.
        /// </summary>
        private ElementImpl d_value;
        /// <summary>
        /// Kept apart from d_value, so the two can disagree: after Reset on a non-nullable choice,
        /// d_value is null while this flag keeps its earlier value.
        /// </summary>
        private bool d_isNull;

        public ElementImplChoice(SchemaElementDefinitionImpl definition,
                                 bool isReadOnly)
        : base(isReadOnly, definition)
        {
            setDefinitionImpl(definition);
            // A choice with MinValues 0 is optional, so it starts out null; otherwise it starts
            // non-null with nothing selected.
            if (definition.MinValues == 0)
            {
                d_isNull = true;
            }
        }

        public ElementImplChoice(SchemaElementDefinitionImpl definition,
                      ElementImpl value,
                      bool   isReadOnly)
        : base(isReadOnly, definition)
        {
            // setPrivateValue clears the null flag, so a choice built with a value starts out
            // non-null.
            setPrivateValue(value);
        }

        public ElementImplChoice(ElementImplChoice from)
        : this(from.definitionImpl(), from.d_isReadOnly)
        {
            d_isNull = from.d_isNull;
            if (from.d_value == null)
            {
                d_value = null;
            }
            else
            {
                // The selection is cloned rather than shared, so the copy does not hold the same
                // sub-element object as from.
                d_value = (ElementImpl)from.d_value.Clone();
            }
        }

        /// <summary>
        /// Storing the value and clearing d_isNull happen together here, and all selecting methods
        /// go through this method.
        /// </summary>
        private void setPrivateValue(ElementImpl value)
        {
            d_value = value;
            d_isNull = false;
        }

        public override bool IsChoice
        {
            get { return true; }
        }

        public override int NumElements
        {
            // A choice holds at most one selection, so the count is 1 when not null and 0 when
            // null, whether or not d_value is set.
            get { return (!IsNull) ? 1 : 0; }
        }

        public override bool IsNull
        {
            get { return d_isNull; }
        }

        /// <summary>
        /// A choice carries no constant value, so this comparison is always false and FindConstant
        /// always throws.
        /// </summary>
        public override bool IsEqualTo(Constant constant, int index)
        {
            return false;
        }

        public override Constant FindConstant(ConstantsList constantsList,
                                              int           index)
        {
            throw new NotFoundException();
        }

        /// <summary>
        /// Converts through the base valueAsFieldImpl, and an InvalidConversionException becomes a
        /// null result instead of propagating.
        /// </summary>
        public override object valueAsObject(int index)
        {
            try
            {
                return valueAsFieldImpl(index);
            }
            catch (InvalidConversionException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes "Name = " for a null choice; otherwise it writes "Name = {", prints the selection
        /// one level in, and puts the closing brace on its own indented line. IO errors are
        /// rethrown, and any other exception writes an error marker and a newline.
        /// </summary>
        protected internal override void printProxy(ProxyWriter writer)
        {
            try
            {
                writer.indent();
                writer.TextWriter.Write(Name.ToString());
                if (IsNull)
                {
                    writer.TextWriter.Write(" = ");
                }
                else
                {
                    writer.TextWriter.Write(" = {");
                    writer.nextLevel();
                    d_value.printProxy(writer);
                    writer.prevLevel();
                    writer.indent();
                    writer.TextWriter.Write("}");
                }

                writer.newLine();
            }
            catch (System.IO.IOException e)
            {
                throw e;
            }
            catch (System.Exception)
            {
                writer.TextWriter.Write(" #error! ]");
                writer.newLine();
            }
        }

        public override ElementImpl setChoiceImpl(Name name)
        {
            // Finds the named alternative in the type's definitions and replaces any current
            // selection with a new field for it, returning that field.
            setPrivateValue(ElementImplFactory.createField(
                    typeImpl().findDefinitionByName(name), d_isReadOnly));
            return d_value;
        }

        public override ElementImpl setChoiceImpl(string name)
        {
            setPrivateValue(ElementImplFactory.createField(
                    typeImpl().findDefinitionByName(name), d_isReadOnly));
            return d_value;
        }

        public override object Clone()
        {
            return new ElementImplChoice(this);
        }

        public override bool Equals(object field)
        {
            ElementImplChoice other = field as ElementImplChoice;
            if (other == null)
            {
                return false;
            }

            // The null flags must agree first. Two choices with no selection are then equal, one
            // with and one without are not, and otherwise both the Datatype and the selected
            // values must match.
            if (this.IsNull != other.IsNull)
            {
                return false;
            }

            if (d_value == null && other.d_value == null)
            {
                return true;
            }

            if (d_value == null || other.d_value == null)
            {
                return false;
            }

            if (Datatype == other.Datatype && d_value.Equals(other.d_value))
            {
                return true;
            }

            return false;
        }

        public override void setElementImpl(Name name, Element _field)
        {
            // The cast throws for an Element that is not an ElementImpl; the null check only
            // covers a null argument.
            ElementImpl field = (ElementImpl)_field;
            if (null == field)
            {
                throw new InvalidConversionException("Input element is null.");
            }

            SchemaElementDefinitionImpl definition = typeImpl()
                    .findDefinitionByName(name);
            // The element is accepted only when its definition equals the definition the type
            // holds under name; a mismatch throws InvalidConversionException.
            if (definition == field.definitionImpl())
            {
                // Storing a field here clears the null flag, as setPrivateValue does.
                setPrivateValue(field);
            }
            else
            {
                throw new InvalidConversionException("Cannot convert from " +
                          _field.TypeDefinition.Name + " to" +
                          TypeDefinition.Name + ".");
            }
        }

        /// <summary>
        /// Follows the same rules as the Name overload, keyed by a string name.
        /// </summary>
        public override void setElementImpl(string name, Element _field)
        {
            ElementImpl field = (ElementImpl)_field;
            if (null == field)
            {
                throw new InvalidConversionException("Input element is null.");
            }

            SchemaElementDefinitionImpl definition = typeImpl()
                    .findDefinitionByName(name);
            if (definition == field.definitionImpl())
            {
                setPrivateValue(field);
            }
            else
            {
                throw new InvalidConversionException("Cannot convert from " +
                          _field.TypeDefinition.Name + " to" +
                          TypeDefinition.Name + ".");
            }
        }

        public override bool IsValid()
        {
            // With a selection, validity is the selection's own; without one, the choice is valid
            // only if it is nullable, so a required choice with nothing chosen is invalid.
            if (d_value != null)
            {
                return d_value.IsValid();
            }

            return isNullable();
        }

        public override ElementImpl choiceImpl()
        {
            // Unlike elementImpl, this never creates a selection and throws when none exists.
            if (d_value == null)
            {
                throw new NotFoundException(
                        "No valid selection found in: " + Name);
            }

            return d_value;
        }

        public override ElementImpl elementImplAt(int position)
        {
            // Only position 0 exists, and only while the choice is not null.
            if (position == 0 && false == IsNull)
            {
                return d_value;
            }

            throw new NotFoundException("No element found at position = " +
                      position + " in type: " + TypeDefinition.Name + ".");
        }

        public override ElementImpl elementImpl(Name name)
        {
            // Returns the selection when it has this name, creates and selects the alternative
            // when nothing is selected, and throws rather than switching when another alternative
            // is selected.
            if (d_value != null && d_value.Name.Equals(name))
            {
                return d_value;
            }
            else if (d_value == null)
            {
                setPrivateValue(ElementImplFactory.createField(
                        typeImpl().findDefinitionByName(name), d_isReadOnly));
                return d_value;
            }

            throw new NotFoundException("Choice element " + Name +
                      "is not set to be " + name + ".");
        }

        public override ElementImpl elementImpl(string name)
        {
            // Casting to object makes the comparison use Name's Equals(object) overload with the
            // string.
            if (d_value != null && d_value.Name.Equals((object)name))
            {
                return d_value;
            }
            else if (d_value == null)
            {
                setPrivateValue(ElementImplFactory.createField(
                        typeImpl().findDefinitionByName(name), d_isReadOnly));
                return d_value;
            }

            throw new NotFoundException("Choice element " + Name +
                      "is not set to be " + name + ".");
        }

        public override ElementImpl elementImpl(int id)
        {
            // Unlike the name overloads, a different current selection is replaced by a new field
            // for id instead of causing an exception.
            if (d_value != null && d_value.ID() == id)
            {
                return d_value;
            }

            setPrivateValue(ElementImplFactory.createField(
                    typeImpl().findDefinitionByID(id), d_isReadOnly));
            return d_value;
        }

        protected internal override ElementImpl elementImplWithoutCreating(
                                                int order)
        {
            // Returns d_value for order 0, possibly null, and null otherwise, without ever
            // creating a field.
            if (order == 0)
            {
                return d_value;
            }
            return null;
        }

        // Lookup attribute info for attribute 'id' in schema
        // returns null if error, otherwise the attribute info
        private AttributeInfo lookupAttributeInfo(int attributeId)
        {
            SchemaElementDefinitionImpl sedef;
            try
            {
                int index = typeImpl().findDefinitionIndexByID(attributeId);

                // A negative index means no definition has this ID; an exception during the lookup
                // also yields null.
                if (index < 0)
                {
                    return null;
                }

                sedef = (SchemaElementDefinitionImpl)typeImpl()
                                        .GetElementDefinition(index);
            }
            catch (System.Exception)
            {
                return null;
            }
            return sedef.attributeInfo();
        }

        public virtual int accessSelection(AttributeVisitor visitor)
        {
            // Hands the selected field to the visitor through accessField and returns its result,
            // or -1 when nothing is selected or the selection is null.
            if (null != d_value && false == d_value.IsNull)
            {
                return accessField(d_value, visitor);
            }

            return -1;
        }

        public virtual AttributeInfo lookupSelectionInfo(int selectionId)
        {
            return lookupAttributeInfo(selectionId);
        }

        public virtual int makeSelection(int selectionId)
        {
            try
            {
                // Selects the alternative with this ID and replaces any current one, returning 0
                // on success and -1 for an unknown ID or any exception during lookup or creation.
                int index = typeImpl().findDefinitionIndexByID(selectionId);
                if (index < 0)
                {
                    return -1;
                }

                SchemaElementDefinitionImpl sedef = (SchemaElementDefinitionImpl)
                        typeImpl().GetElementDefinition(index);

                setPrivateValue(
                        ElementImplFactory.createField(sedef, d_isReadOnly));
                return 0;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// INVALID_SELECTIONID comes from EncodeableChoice_Fields through the static using.
        /// </summary>
        public virtual int selectionId()
        {
            // if no selection, return an invalid one
            return null == d_value
                ? INVALID_SELECTIONID
                : d_value.definitionImpl().ID();
        }

        /// <summary>
        /// Only a nullable element becomes null; Reset makes it so.
        /// </summary>
        public override void SetNull()
        {
            // For a non-nullable choice nothing happens at all, and the current selection stays in
            // place.
            if (isNullable()) {
                Reset();
            }
        }

        /// <summary>
        /// The decoder makes each new instance as a copy of this one.
        /// </summary>
        public object CreateNewInstance()
        {
            // Clone copies the current selection as well.
            return Clone();
        }

        public override void Reset()
        {
            // The selection is always dropped, but the null flag is only ever set here and never
            // cleared, so a non-nullable choice keeps its earlier flag.
            d_value = null;

            if (isNullable())
            {
                d_isNull = true;
            }
        }

        public virtual int manipulateSelection(AttributeManipulator manipulator)
        {
            // d_value is passed even when it is null; what happens then depends on
            // manipulateField.
            return manipulateField(d_value, manipulator);
        }

        public override int GetHashCode()
        {
            // Overridden alongside Equals, but the hash still comes from the base class.
            return base.GetHashCode();
        }
    }
}
