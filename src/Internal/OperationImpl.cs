/*
 * Describes one service operation: its name, status, service id, description and the schema types
 * of its request and response, optionally narrowed by selection names to particular elements
 * inside those types. The constructor resolves the types first and then the selections, because
 * each selection is looked up by name in its type, and later setters must keep that order. Public
 * accessors prefer the selected element or elements over the whole type, both in the
 * element-definition API and in the deprecated type properties. PrintProxy renders the request and
 * response types as nested text, and SetServiceMetadata turns the Metadata list into an encoded
 * option.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class OperationImpl : Talrotrolp.Bravelor.Operation
    {
        private Name name;
        private uint serviceId;
        private String description;

        /// <summary>
        /// Read by SetServiceMetadata, which passes this list as the metadata entries of the option
        /// it builds.
        /// </summary>
        public List<Property> Metadata { get; set; } = new List<Property>();

        private bool isAuthorizationRequest = false;
        private String pivotElementName = null;
        private int maxPivotElementsPerRequest = 0;

        /// <summary>
        /// Zero until SetTimeout is called.
        /// </summary>
        private int timeout;


        public OperationImpl(Name name,
                     Schema.Status status,
                     uint serviceId,
                     SchemaTypeDefinitionImpl requestType,
                     String requestSelection,
                     SchemaTypeDefinitionImpl responseType,
                     String[] responseSelection,
                     String description)
        {
            this.name = name;
            this.status = status;
            this.serviceId = serviceId;
            this.description = description;
            // Types must be set before selections, because SetRequestSelection and
            // SetResponseSelection look up names in requestType and responseType.
            SetRequestType(requestType);
            SetRequestSelection(requestSelection);
            SetResponseType(responseType);
            SetResponseSelection(responseSelection);
            logger = LoggerCreator.CreateUnscoped("OperationImpl");
        }

        /// <summary>
        /// Builds a request-only operation with ACTIVE status, no selection, no response type and
        /// no description, so NumResponseDefinition is 0 and RspType is null.
        /// </summary>
        public OperationImpl(
            Name name,
            uint serviceId,
            SchemaTypeDefinitionImpl requestType) : this(name, Schema.Status.ACTIVE, serviceId, requestType, null, null, null, null)
        {}

        /// <summary>
        /// Same as the overload above, but narrows the request to the element named by
        /// requestSelection.
        /// </summary>
        public OperationImpl(
            Name name,
            uint serviceId,
            SchemaTypeDefinitionImpl requestType,
            String requestSelection) : this(name, Schema.Status.ACTIVE, serviceId, requestType, requestSelection, null, null, null)
        {}


        public override Name Name
        {
            get
            {
                return name;
            }
        }

        private SchemaTypeDefinitionImpl requestType;
        private SchemaElementDefinitionImpl requestDef;
        /// <summary>
        /// Built lazily by RequestDefinition and then reused.
        /// </summary>
        private SchemaElementDefinitionImpl exposedRequestDef;
        private SchemaElementDefinitionImpl requestSelectionDef;

        private SchemaTypeDefinitionImpl responseType;
        private SchemaElementDefinitionImpl responseDef;
        /// <summary>
        /// A parallel array to responseSelectionTypes, where responseSelectionTypes[i] is the type
        /// of responseSelectionDefs[i]. Both are null when no response selection is set.
        /// </summary>
        private SchemaElementDefinitionImpl[] responseSelectionDefs;
        private SchemaTypeDefinitionImpl[] responseSelectionTypes;
        private Schema.Status status;
        private Logger logger;

        public override Schema.Status Status
        {
            get
            {
                return status;
            }
        }

        public uint ServiceId()
        {
            return serviceId;
        }

        public override String Description
        {
            get
            {
                return description;
            }
        }

        public MessageOptionServiceMetadata ServiceMetadata { get; private set; }

        /// <summary>
        /// Builds ServiceMetadata from the service name, this operation's name, the schema version
        /// and Metadata. If building the option throws IOException, the error is logged and
        /// ServiceMetadata is left null, so readers must handle a null value.
        /// </summary>
        public void SetServiceMetadata(String serviceName, String rdpSchemaVersion)
        {
            logger.Info($"Service operation metadata: serviceName={serviceName} " +
                        $"operationName={Name} rdpSchemaVersion={rdpSchemaVersion} metadata={Metadata}");
            var metadata = new ServiceMetadataOption
            {
                serviceName = serviceName,
                operationName = name.ToString(),
                rdpSchemaVersion = rdpSchemaVersion,
                metadataEntry = Metadata
            };
            try
            {
                ServiceMetadata = new MessageOptionServiceMetadata(metadata);
            }
            catch (IOException e)
            {
                logger.Error($"BER encoding of ServiceMetadataOption failed: " +
                             $"serviceName={serviceName} " +
                             $"operationName={Name} rdpSchemaVersion={rdpSchemaVersion} metadata={Metadata}", e);
                ServiceMetadata = null;
            }
        }

        // Deprecated as of 3.2.1, but kept for compatibility reasons [START]
        [Obsolete("Deprecated as of 3.2.1, use RequestDefinition")]
        public override SchemaTypeDefinition RequestType
        {
            get
            {
                // Returns the selected element's type when a request selection exists, and
                // otherwise the whole request type.
                return requestSelectionDef != null ? requestSelectionDef.TypeDefinition : requestType;
            }
        }

        [Obsolete("Deprecated as of 3.2.1, use RequestDefinition")]
        public override SchemaTypeDefinition[] ResponseType
        {
            get
            {
                // Returns null when the operation has no response type. Otherwise it returns the
                // selected types, or the whole response type wrapped in a one-element array.
                if (responseType == null)
                {
                    return null;
                }

                if (responseSelectionTypes != null)
                {
                    return responseSelectionTypes;
                }

                return new SchemaTypeDefinition[] { responseType };
            }
        }
        // Deprecated as of 3.2.1, but kept for compatibility reasons [END]

        private SchemaTypeDefinition ReqType
        {
            // Gives the same result as RequestType; PrintProxy reads this one.
            get
            {
                return requestSelectionDef != null ? requestSelectionDef.TypeDefinition : requestType;
            }
        }

        public override SchemaElementDefinition RequestDefinition
        {
            get
            {
                // Built once, on first access, from the selected element (or from the whole
                // request element) and renamed to the operation name. Later calls to
                // SetRequestType or SetRequestSelection do not change the cached result.
                if (exposedRequestDef == null)
                {
                    if (requestSelectionDef != null)
                        exposedRequestDef = new SchemaElementDefinitionImpl(requestSelectionDef);
                    else
                        exposedRequestDef = new SchemaElementDefinitionImpl(requestDef);
                    exposedRequestDef.setName(name);
                }

                return exposedRequestDef;
            }
        }

        private SchemaTypeDefinition[] RspType
        {
            // Gives the same result as ResponseType; PrintProxy reads this one.
            get
            {
                if (responseType == null)
                {
                    return null;
                }

                if (responseSelectionTypes != null)
                {
                    return responseSelectionTypes;
                }

                return new SchemaTypeDefinition[] { responseType };
            }
        }

        public override int NumResponseDefinition
        {
            get
            {
                // Returns the number of selected response elements when selections exist;
                // otherwise 1 if a response type is set and 0 if not. For example, selections {A,
                // B} give 2.
                if (responseSelectionDefs != null)
                {
                    return responseSelectionDefs.Length;
                }

                return responseDef == null ? 0 : 1;
            }
        }

        public override SchemaElementDefinition GetResponseDefinition(int index)
        {
            // With no response at all, every index is invalid, and this case is reported with its
            // own message.
            if (responseDef == null && responseSelectionDefs == null)
            {
                throw new IndexOutOfRangeException("No response selections defined " +
                                                   "for this response.");
            }

            if (index < 0 || index >= NumResponseDefinition)
            {
                throw new IndexOutOfRangeException("Out of the range");
            }

            // Without selections, the only valid index is 0, which returns the whole response
            // element.
            if (responseSelectionDefs == null)
            {
                return responseDef;
            }

            return responseSelectionDefs[index];
        }

        public SchemaElementDefinitionImpl RequestElementDefinition()
        {
            return requestDef;
        }

        public SchemaElementDefinitionImpl RequestSelectionDefinition()
        {
            return requestSelectionDef;
        }

        public SchemaElementDefinitionImpl ResponseElementDefinition()
        {
            return responseDef;
        }

        public SchemaElementDefinitionImpl[] ResponseSelectionDefinition()
        {
            return responseSelectionDefs;
        }

        public bool HasResponseSelection()
        {
            // SetResponseSelection only ever stores null or a non-empty array, but the length
            // check also covers an empty one.
            return responseSelectionDefs != null && responseSelectionDefs.Length != 0;
        }

        public bool IsAuthorizationRequest()
        {
            return isAuthorizationRequest;
        }

        public String PivotElementName()
        {
            return pivotElementName;
        }

        public int MaxPivotElementsPerRequest()
        {
            return maxPivotElementsPerRequest;
        }

        public int Timeout()
        {
            return timeout;
        }

        public void SetAuthorizationRequest(bool isAuthorizationRequest)
        {
            this.isAuthorizationRequest = isAuthorizationRequest;
        }

        public void SetPivotElementName(String pivotElementName)
        {
            this.pivotElementName = pivotElementName;
        }

        public void SetMaxPivotElementsPerRequest(int maxPivotElementsPerRequest)
        {
            this.maxPivotElementsPerRequest = maxPivotElementsPerRequest;
        }

        public void SetStatus(Schema.Status status)
        {
            this.status = status;
        }

        public void SetRequestType(SchemaTypeDefinitionImpl requestType)
        {
            // Also rebuilds requestDef from the new type. An existing request selection is not
            // re-resolved against the new type, so SetRequestSelection must be called again
            // afterwards.
            this.requestType = requestType;
            this.requestDef = new SchemaElementDefinitionImpl(requestType);
        }

        // SetRequestSelection and SetResponseSelection should only be
        // called AFTER SetRequestType and SetResponseType respectively

        public void SetRequestSelection(String selection)
        {
            // Resolves the selection name within requestType, so requestType must already be set;
            // a null selection clears it.
            this.requestSelectionDef = (selection == null) ? null : requestType.findDefinitionByName(Talrotrolp.Bravelor.Name.GetName(selection));
        }

        public void SetResponseType(SchemaTypeDefinitionImpl responseType)
        {
            this.responseType = responseType;
            // A null type also clears responseDef, while the selection arrays are left as they
            // are.
            this.responseDef = (responseType == null) ? null : new SchemaElementDefinitionImpl(responseType);
        }

        public void SetResponseSelection(String[] responseSelection)
        {
            if (responseSelection == null)
            {
                // A null selection clears both parallel arrays together.
                this.responseSelectionDefs = null;
                this.responseSelectionTypes = null;
                return;
            }

            ArrayList selectionDefList = new ArrayList();
            int numSelections = responseSelection.Length;
            // Each name is resolved in responseType, so SetResponseType must run first.
            for (int i = 0; i < numSelections; i++)
            {
                selectionDefList.Add(responseType.findDefinitionByName(
                    Talrotrolp.Bravelor.Name.GetName(responseSelection[i])));
            }

            numSelections = selectionDefList.Count;
            // An empty array leaves the existing selection arrays unchanged. For example,
            // {"A","B"} fills index 0 with A's definition and type and index 1 with B's.
            if (numSelections > 0)
            {
                this.responseSelectionTypes = new SchemaTypeDefinitionImpl[numSelections];
                this.responseSelectionDefs = new SchemaElementDefinitionImpl[numSelections];
                for (int i = 0; i < numSelections; i++)
                {
                    responseSelectionDefs[i] = (SchemaElementDefinitionImpl)selectionDefList[i];
                    responseSelectionTypes[i] = responseSelectionDefs[i].typeImpl();
                }
            }
        }

        public void SetDescription(String description)
        {
            this.description = description;
        }

        public void SetTimeout(int timeout)
        {
            this.timeout = timeout;
        }

        public void Print(Stream output)
        {
            // The StreamWriter is flushed but not disposed, so its buffered text reaches output
            // while the caller's stream stays open.
            StreamWriter streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public void Print(TextWriter writer)
        {
            PrintProxy(new ProxyWriter(writer, 4));
        }

        public override String ToString()
        {
            // Renders the same text as Print into a string; an IOException while printing yields
            // an empty string instead.
            try
            {
                StringWriter writer = new StringWriter();
                PrintProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                return "";
            }
        }

        public override SchemaElementDefinition ResponseDefinition(Name name)
        {
            Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.Guard.NameNullCheck(name, "Element definition name was not specified.");
            // Matches the response element's own name first, then falls back to a lookup among the
            // elements of the response type. It searches the whole response element even when
            // selections are set.
            if (responseDef.Name.Equals(name))
            {
                return responseDef;
            }

            return responseDef.typeImpl().GetElementDefinition(name);
        }

        /// <summary>
        /// Writes an OPERATION block with the request type and, when a response type is set, a
        /// Responses block holding each selected response type or the whole one. Every nextLevel is
        /// paired with a prevLevel, so indentation returns to its starting depth.
        /// </summary>
        internal void PrintProxy(ProxyWriter writer)
        {
            writer.indent();
            writer.TextWriter.Write("OPERATION " + name.ToString() + " = {");
            writer.nextLevel();

            // Deprecated as of 3.2.1, but kept for compatibility reasons [START]
            writer.indent();
            writer.TextWriter.Write("Request = {");
            writer.nextLevel();

            // One memory dictionary is shared by the request and response printing and cleared
            // before each response type, so no entries carry over from one printed type to the
            // next.
            Dictionary<Name, Name> memory = new Dictionary<Name, Name>();
            ((SchemaTypeDefinitionImpl)ReqType).printProxy(writer, memory);

            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End Request");
            writer.newLine();

            SchemaTypeDefinition[] rspTypes = RspType;
            if (rspTypes != null)
            {
                writer.indent();
                writer.TextWriter.Write("Responses {");
                writer.nextLevel();

                for (int i = 0; i < rspTypes.Length; ++i)
                {
                    memory.Clear();
                    ((SchemaTypeDefinitionImpl)rspTypes[i]).printProxy(writer, memory);
                }

                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} //End Responses");
                writer.newLine();
            }
            // Deprecated as of 3.2.1, but kept for compatibility reasons [END]

            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End Operation: ");
            writer.TextWriter.Write(name.ToString());
            writer.newLine();
        }

    }
}
