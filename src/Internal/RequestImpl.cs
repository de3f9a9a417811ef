/*
 * Represents one outgoing request for a service operation as a tree of elements built from the
 * operation's request schema. The constructor builds that tree once. Reads, Append and Set calls
 * all go to the request root element, while EncodingRootElement is the element that
 * RequestManager.SendRequest hands to the request provider for encoding. When the operation
 * defines a request selection, these two differ: the encoding root is a choice element and the
 * request root is the alternative named by the selection. Validate walks the request root
 * recursively against schema definitions and throws InvalidRequestException at the first count or
 * required-element violation it meets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Talrotrolp.Bravelor.Internal {
 internal sealed class RequestImpl : Request {
        /// <summary>
        /// The element that every accessor, Append and Set overload works on. It is the same object
        /// as EncodingRootElement unless the operation defines a request selection.
        /// </summary>
        private readonly ElementImpl requestRootElement;

        /// <summary>
        /// Private; instances come from the two factory methods, which differ only in whether a
        /// RequestGuid is attached. Precondition rejects a null operation, but service is stored
        /// without a check.
        /// </summary>
        [SuppressMessage("ReSharper", "JoinNullCheckWithUsage")]
        private RequestImpl(Service service, [NotNull] OperationImpl operation,
            [CanBeNull] RequestGuid requestGuid) {
            Precondition.ParameterNotNull(operation, nameof(operation));

            Service = service;
            OperationImpl = operation;
            RequestGuid = requestGuid;

            // With a selection definition, the request element is created as a choice. The
            // alternative named by the selection is fetched from it, so callers fill in that
            // alternative while the whole choice is what gets encoded.
            if (OperationImpl.RequestSelectionDefinition() != null) {
                EncodingRootElement = (ElementImplChoice) ElementImplFactory.createField(OperationImpl.RequestElementDefinition(), false);
                requestRootElement = EncodingRootElement.elementImpl(OperationImpl.RequestSelectionDefinition().Name);
            } else {
                // Without a selection, both references point to one element, so user edits and
                // encoding see the same tree.
                EncodingRootElement = requestRootElement = ElementImplFactory.createField(OperationImpl.RequestElementDefinition(), false);
            }
        }

        /// <summary>
        /// Attaches a new RequestGuid, which RequestManager passes to the provider and includes in
        /// any RequestFailure event for this request.
        /// </summary>
        public static RequestImpl CreateRequestWithGuid(Service service, OperationImpl operation) {
            return new RequestImpl(service, operation, RequestGuid.NewRequestGuid());
        }

        /// <summary>
        /// RequestGuid stays null, so Request.RequestId also returns null for such requests.
        /// </summary>
        public static RequestImpl CreateRequestWithoutGuid(Service service, OperationImpl operation) {
            return new RequestImpl(service, operation, null);
        }

        public Service Service { get; }
        public Operation Operation => OperationImpl;
        public OperationImpl OperationImpl { get; }
        public Element AsElement => requestRootElement;
        /// <summary>
        /// Explicit interface member that exposes the GUID as text, or null when the request was
        /// created without one.
        /// </summary>
        string Request.RequestId => RequestGuid?.ToString();
        /// <summary>
        /// These are the children of the request root, not of the encoding root.
        /// </summary>
        public IEnumerable<Element> Elements => AsElement.Elements;

        public ElementImpl EncodingRootElement { get; }
        public RequestGuid RequestGuid { get; }

        /// <summary>
        /// Prints only the request root, so the enclosing choice of a selection-based request is
        /// not shown. RequestManager.SendRequest logs requests through this method.
        /// </summary>
        public override string ToString() {
            return requestRootElement.ToString();
        }

        /// <summary>
        /// The request root is checked against its own definition; the enclosing choice of a
        /// selection-based request is not checked.
        /// </summary>
        public void Validate() {
            DoValidate(requestRootElement, requestRootElement.definitionImpl());
        }

        public bool HasElement(Name name) {
            return requestRootElement.HasElement(name);
        }

        public bool HasElement(string name) {
            return requestRootElement.HasElement(name);
        }

        public Element GetElement(Name name) {
            return requestRootElement.GetElement(name);
        }

        public Element GetElement(string name) {
            return requestRootElement.GetElement(name);
        }

        /// <summary>
        /// Unlike GetElement, this goes through elementImpl and returns the implementation type
        /// that internal callers need.
        /// </summary>
        public ElementImpl GetElementImpl(string name) {
            return requestRootElement.elementImpl(name);
        }

        public void Print(Stream output) {
            requestRootElement.Print(output);
        }

        public void Print(TextWriter writer) {
            requestRootElement.Print(writer);
        }

        public Element this[Name name] => requestRootElement.GetElement(name);

        public Element this[string name] => requestRootElement.GetElement(name);

        /// <summary>
        /// Each Append overload looks up the named child of the request root and appends one value
        /// to it. The argument type picks the AppendValue overload, and any failure to find the
        /// name comes from GetElement.
        /// </summary>
        public void Append(Name name, bool elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, bool elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, char elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, char elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, int elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, int elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, long elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, long elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, double elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, double elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, float elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, float elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, Datetime elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, Datetime elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, Constant elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, Constant elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, Name elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, Name elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(Name name, string elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        public void Append(string name, string elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Both byte-array Append overloads carry an Obsolete marker, but they still forward to
        /// AppendValue like the other overloads.
        /// </summary>
        [Obsolete("Deprecated, arrays of byte arrays are not supported.")]
        public void Append(Name name, byte[] elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        [Obsolete("Deprecated, arrays of byte arrays are not supported.")]
        public void Append(string name, byte[] elementValue) {
            requestRootElement.GetElement(name).AppendValue(elementValue);
        }

        /// <summary>
        /// Each Set overload passes the name and value to SetElement on the request root, so the
        /// child lookup happens inside SetElement rather than here.
        /// </summary>
        public void Set(Name name, bool elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, bool elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, char elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, char elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, int elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, int elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, long elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, long elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, double elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, double elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, float elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, float elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, Datetime elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, Datetime elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, Constant elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, Constant elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, Name elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, Name elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(Name name, string elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, string elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Setting a single byte array is not marked obsolete; only appending one is.
        /// </summary>
        public void Set(Name name, byte[] elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        public void Set(string name, byte[] elementValue) {
            requestRootElement.SetElement(name, elementValue);
        }

        /// <summary>
        /// Recursive check of one element against a schema definition. The value count is checked
        /// first, then the children are checked depth first, and the method throws at the first
        /// violation without collecting further errors.
        /// </summary>
        private static void DoValidate(ElementImpl element, SchemaElementDefinitionImpl defn) {
            int numValues = element.NumValues;

            // Upper bound comes from realMaxValues(). For example, 3 values against a maximum of 2
            // throws with the message: Element: "name" has 3 values maxAllowed = 2.
            if (numValues > defn.realMaxValues()) {
                throw new InvalidRequestException(
                    "Element: \"" + element.Name + "\" has " +
                    numValues + " values maxAllowed = " + defn.realMaxValues() + ".");
            }

            // Lower bound from MinValues; an element with 0 values fails here when MinValues is 1
            // or more.
            if (numValues < defn.MinValues) {
                throw new InvalidRequestException(
                    "Element: \"" + element.Name + "\" has " +
                    numValues + " values min required = " + defn.MinValues + ".");
            }

            SchemaTypeDefinitionImpl type = defn.typeImpl();

            // For an array of complex values, each value is itself an element and is validated
            // against its own definition. Arrays of simple values get only the count check above.
            if (element.IsArray && type.IsComplexType) {
                try {
                    for (int i = 0; i < numValues; ++i) {
                        ElementImpl element2 = element.valueAsFieldImpl(i);
                        DoValidate(element2, element2.definitionImpl());
                    }
                } catch (IndexOutOfRangeException) {
                } catch (InvalidConversionException) {
                }
            } else if (element.IsComplexType) {
                try {
                    // Walks the definitions declared by the schema type, not the children present
                    // on the element, so each declared child is visited once in schema order.
                    int numSubElements = type.NumElementDefinitions;

                    for (int j = 0; j < numSubElements; ++j) {
                        SchemaElementDefinitionImpl subElementDef = (SchemaElementDefinitionImpl) type.GetElementDefinition(j);
                        // A definition with MinValues 0 is optional, so a missing optional child
                        // is skipped instead of rejected.
                        bool minRequired = subElementDef.MinValues > 0;
                        bool hasChild = element.HasElement(subElementDef.Name);

                        if (minRequired && !hasChild) {
                            throw new InvalidRequestException(
                                "Required element: " + subElementDef.Name + " not present.");
                        }

                        // A present child is validated against the definition taken from the
                        // parent's type, not against the child's own definitionImpl.
                        if (hasChild) {
                            try {
                                DoValidate((ElementImpl) element.GetElement(subElementDef.Name),
                                    subElementDef);
                            } catch (NotFoundException) {
                            }
                        }
                    }
                } catch (InvalidOperationException) {
                } catch (IndexOutOfRangeException) {
                }
            }
        }
 }
}
