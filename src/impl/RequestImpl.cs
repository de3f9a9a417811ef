namespace Talrotrolp.Bravelor.impl
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using System.Collections.Generic;

    /// <summary>
    ///    This provides an implementation of the Request interface.
    /// </summary>
    internal sealed class RequestImpl : Request
    {
        private readonly Service d_service;
        private ElementImpl d_requestRootElement;
        private ElementImpl d_encodingRootElement;
        private readonly OperationImpl d_operation;
        private static readonly Name REQUESTS = Name.GetName("Requests");
        /// <summary>
        /// When the operation has a request selection, the request is encoded as a choice wrapping
        /// the selected element, so two roots are kept. The request root is the element callers
        /// read and write; the encoding root is what gets serialised. Without a selection both
        /// refer to the same element.
        /// </summary>
        public RequestImpl(Service service, OperationImpl operation)
        {
            // The constructor dereferences the operation at once, so a null operation is rejected
            // here rather than surfacing as a null reference further down.
            Trace.Assert(null != operation);

            d_service = service;
            d_operation = operation;
            // requestSelectionDefition is called twice in this constructor and must give the same
            // definition both times, because the second call picks the child out of the choice
            // built from the first.
            if (null != d_operation.requestSelectionDefition())
            {
                // The cast assumes the factory builds a choice element whenever the operation has
                // a selection; any other element type makes the cast throw and construction fail.
                d_encodingRootElement = (ElementImplChoice)ElementImplFactory.createField(
                    d_operation.requestElementDefinition(), false);
                // The request root is a child held inside the encoding root, so values set through
                // the request end up in the encoded choice without any copying step.
                d_requestRootElement = d_encodingRootElement.elementImpl(
                    d_operation.requestSelectionDefition().Name);
            }
            else
            {
                // One element serves as both roots, so encodingRootElement and the request
                // accessors always see the same data in this case.
                d_encodingRootElement = d_requestRootElement =
                   ElementImplFactory.createField(
                   d_operation.requestElementDefinition(), false);
            }
        }

        /// <summary>
        /// Get the service.
        /// </summary>
        /// <returns> the service</returns>
        public Service service()
        {
            return d_service;
        }

        /// <summary>
        /// Get the operation.
        /// </summary>
        /// <returns> the operation</returns>
        public Operation Operation { get { return d_operation; } }

        /// <summary>
        /// Get the operation.
        /// </summary>
        /// <returns> the operation</returns>
        internal OperationImpl operationImpl()
        {
            return d_operation;
        }

        /// <summary>
        /// Validate the request.
        /// </summary>
        /// <exception cref="InvalidRequestException"></exception>
        public void Validate()
        {
            // Validation starts at the request root, not the encoding root, so the choice wrapper
            // itself is never checked against its definition.
            doValidate(d_requestRootElement, d_requestRootElement.definitionImpl());
        }

        /// <summary>
        /// Returns true if the element named by the specified name exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasElement(Name name)
        {
            return d_requestRootElement.HasElement(name);
        }

        /// <summary>
        /// Returns true if the element named by the specified name exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasElement(string name)
        {
            return d_requestRootElement.HasElement(name);
        }

        /// <summary>
        /// Returns element named. Throws NotFoundException
        /// if element named by the specified name does not exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Element GetElement(Name name)
        {
            return d_requestRootElement.GetElement(name);
        }

        /// <summary>
        /// Returns element named. Throws NotFoundException
        /// if element named by the specified name does not exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Element GetElement(string name)
        {
            return d_requestRootElement.GetElement(name);
        }

        /// <summary>
        /// Unlike GetElement, this returns the concrete element type, for internal callers that
        /// need members that exist only on the implementation.
        /// </summary>
        public ElementImpl getElementImpl(string name)
        {
            return d_requestRootElement.elementImpl(name);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, bool elementValue)
        {
            // Every Append overload goes through GetElement, so a name the schema does not define
            // fails the same way GetElement does; appending adds a value and does not replace
            // existing ones.
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, bool elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, char elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, char elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, int elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, int elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, long elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, long elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, double elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, double elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, float elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, float elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, Datetime elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, Datetime elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, Constant elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, Constant elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, Name elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, Name elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, string elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, string elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(Name name, byte[] elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Append an new named element to a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Append(string name, byte[] elementValue)
        {
            d_requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, bool elementValue)
        {
            // Every Set overload delegates to the root element's SetElement, so type checks and
            // replacement rules are the element's own, not this class's.
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, bool elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, char elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, char elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, int elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, int elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, long elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, long elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, double elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, double elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, float elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, float elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, Datetime elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, Datetime elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, Constant elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, Constant elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, Name elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, Name elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, string elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, string elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(Name name, byte[] elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Set a named element as child of a root element of this request.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elementValue"></param>
        public void Set(string name, byte[] elementValue)
        {
            d_requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Returns just the element part of this request.
        /// NOTE: This can be used to set enum or sequence element types because
        /// the value for them cannot be appended to a request directly using
        /// the Append or Set methods of Request.
        /// </summary>
        public Element AsElement
        {
            // This exposes the root element object itself, so changes made through it alter this
            // request directly.
            get
            {
                return d_requestRootElement;
            }
        }

        /// <summary>
        /// Returns the child element of this request with the specified name.
        /// </summary>
        public Element this[Name name]
        {
            get
            {
                return d_requestRootElement.GetElement(name);
            }
        }

        /// <summary>
        /// Returns the child element of this request with the specified name.
        /// </summary>
        public Element this[string name]
        {
            get
            {
                return d_requestRootElement.GetElement(name);
            }
        }

        /// <summary>
        /// Enumerates the request root's children through AsElement, so the choice wrapper used for
        /// encoding never appears here.
        /// </summary>
        public IEnumerable<Element> Elements
        {
            get
            {
                return AsElement.Elements;
            }
        }

        /// <summary>
        /// Outputs ToString from the current element.
        /// </summary>
        /// <returns>an ASCII presentation of this element.</returns>
        public override string ToString()
        {
            return d_requestRootElement.ToString();
        }

        /// <summary>
        /// Outputs a printable ASCII presentation of this element to the
        /// specified <code>output</code>.
        /// </summary>
        /// <param name="output"></param>
        public void Print(Stream output)
        {
            d_requestRootElement.Print(output);
        }

        /// <summary>
        /// Outputs a printable ASCII presentation of this element to the
        /// specified <code>writer</code>.
        /// </summary>
        /// <param name="writer"></param>
        public void Print(TextWriter writer)
        {
            d_requestRootElement.Print(writer);
        }

        /// <summary>
        /// Encoding callers must use this root rather than AsElement, because with a request
        /// selection only this root carries the choice wrapper the encoded message needs.
        /// </summary>
        internal ElementImpl encodingRootElement()
        {
            return d_encodingRootElement;
        }

        /// <summary>
        /// Checks the value count against the definition's bounds first, then recurses into array
        /// entries or child elements. The first violation found aborts the walk with an
        /// InvalidRequestException.
        /// </summary>
        private void doValidate(ElementImpl element,
                               SchemaElementDefinitionImpl defn)
        {
            int numValues = element.NumValues;
            // The upper check uses realMaxValues(), not MaxValues, and both the comparison and the
            // message use the same call.
            if (numValues > defn.realMaxValues())
            {
                throw new
                InvalidRequestException("Element: \"" +
                                        element.Name
                                        + "\" has " + numValues +
                                        " values maxAllowed = " +
                                        defn.realMaxValues() + ".");
            }
            else if (numValues < defn.MinValues)
            {
                throw new
                InvalidRequestException("Element: \"" +
                                        element.Name
                                        + "\" has " + numValues +
                                        " values min required = " +
                                        defn.MinValues + ".");
            }

            SchemaTypeDefinitionImpl definition = defn.typeImpl();
            // A complex array is validated entry by entry, each against its own definition. Arrays
            // of simple values are checked only on their count.
            if (element.IsArray && definition.IsComplexType)
            {
                try
                {
                    // The loop is bounded by the count read before it, so it assumes no values are
                    // added or removed while validation runs.
                    for (int i = 0; i < numValues; ++i)
                    {
                        ElementImpl arrayElement = element.valueAsFieldImpl(i);
                        doValidate(arrayElement, (SchemaElementDefinitionImpl)
                            arrayElement.definitionImpl());
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // NOTE: This case should not happen because we have taken
                    //       care of calling above only on valid indexes.
                }
                catch (InvalidConversionException)
                {
                    // NOTE: This case should not happen because we are casting
                    //       above to the right element as value at index i
                    //       is not NULL
                }
            }
            else if (element.IsComplexType)
            {
                try
                {
                    // The walk follows the schema's element definitions, not the children actually
                    // present, so any present child the schema does not list is never visited or
                    // rejected.
                    for (int i = 0; i < definition.NumElementDefinitions; ++i)
                    {
                        SchemaElementDefinitionImpl elemDef =
                            (SchemaElementDefinitionImpl)
                            definition.GetElementDefinition(i);
                        // An element is required exactly when its minimum count is above zero; the
                        // count itself is checked again in the recursive call.
                        bool required = elemDef.MinValues > 0;
                        bool present = element.HasElement(elemDef.Name);
                        if (required && !present)
                        {
                            throw new
                            InvalidRequestException("Required element: " +
                                                elemDef.Name + " not present.");
                        }

                        if (present)
                        {
                            try
                            {
                                ElementImpl childElement =
                                    (ElementImpl)element.GetElement(
                                        elemDef.Name);
                                // The child is checked against the schema's definition for that
                                // slot, not the definition the child element holds itself.
                                doValidate(childElement, elemDef);
                            }
                            catch (NotFoundException)
                            {
                                // NOTE: This case should not happen because we
                                //       are checking that element has the child
                                //       element above
                            }
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // NOTE: This case should not happen because we are calling
                    //       this only on a complex element
                }
                catch (IndexOutOfRangeException)
                {
                    // NOTE: This case should not happen because we are passing
                    //       only valid indexes
                }
            }
        }
    }
}
