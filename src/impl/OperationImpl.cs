/*
 * Describes one schema operation: its name, status, numeric service id, request and response
 * schema types, and optional selections within those types. It also holds settings such as the
 * authorization flag, pivot element, pivot limit and timeout. The main constructor stores the
 * scalar fields and then calls the four setters in a fixed order, because each selection is
 * resolved by name inside the type stored just before it. Public accessors prefer a selection over
 * the full type when one is present. printProxy renders the request and responses through the
 * types' own printProxy, using one shared ProxyWriter.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    sealed class OperationImpl : Operation
    {
        private Name d_name;
        private int d_serviceId;
        private string d_description;
        private bool d_isAuthorizationRequest;
        private string d_pivotElementName;
        private int d_maxPivotElementsPerRequest;
        private int d_timeout;
        private SchemaTypeDefinitionImpl d_requestType;  
        /// <summary>
        /// Element definition rebuilt from d_requestType each time setRequestType runs; used when
        /// no request selection exists.
        /// </summary>
        private SchemaElementDefinitionImpl d_requestDef; 
        /// <summary>
        /// Built lazily by RequestDefinition and then reused; null until first requested.
        /// </summary>
        private SchemaElementDefinitionImpl d_exposedRequestDef; 
        /// <summary>
        /// Named sub-definition of d_requestType chosen by setRequestSelection; null means the
        /// whole request type is used.
        /// </summary>
        private SchemaElementDefinitionImpl d_requestSelectionDef; 
        private SchemaTypeDefinitionImpl  d_responseType;
        private SchemaElementDefinitionImpl d_responseDef;
        /// <summary>
        /// Parallel to d_responseSelectionTypes: entry i here is the definition found for selection
        /// name i, and entry i there is its typeImpl(). Both are null when no selection applies.
        /// </summary>
        private SchemaElementDefinitionImpl[] d_responseSelectionDefs;
        private SchemaTypeDefinitionImpl[] d_responseSelectionTypes;
        private Schema.Status d_status;

	    /// <summary>
	    /// Order matters: setRequestType must run before setRequestSelection, and setResponseType
	    /// before setResponseSelection, because each selection is looked up in the type just
	    /// stored. A non-null selection with a null type would dereference null.
	    /// </summary>
	    public OperationImpl(Name name,
			   Schema.Status status,
			   int serviceId,
			   SchemaTypeDefinitionImpl requestType,
                String requestSelection,
			   SchemaTypeDefinitionImpl  responseType,
		       String[] responseSelection,
			   String description)
	    {
	        d_name = name;
		    d_status = status;
		    d_serviceId = serviceId;
		    d_description = description;
            setRequestType(requestType);
		    setRequestSelection(requestSelection);
            setResponseType(responseType);
            setResponseSelection(responseSelection);
	    }
 
	    /// <summary>
	    /// Uses ACTIVE status, no request selection, no response type, no response selection and a
	    /// null description.
	    /// </summary>
	    public OperationImpl(Name name,
                        int serviceId,
			            SchemaTypeDefinitionImpl requestType)
 	        : this(
                    name,
                    Schema.Status.ACTIVE,
                    serviceId,
			        requestType,
                    null,
			        null,
                    null, null) {
 	    }

        public OperationImpl(Name name,
                        int serviceId,
			            SchemaTypeDefinitionImpl requestType,
                        String requestSelection)
             : this(
                    name,
                    Schema.Status.ACTIVE,
                    serviceId,
                    requestType,
                    requestSelection,
                    null,
                    null, null){
        }

        public override Name Name
        {
            get { return d_name; }
        }
        public override Schema.Status Status
        {
            get { return d_status; }
        }
        public int serviceId() {
	        return d_serviceId;
        }
        public override String Description
        {
            get { return d_description; }
        }
        /// <summary>
        /// When a request selection is set, it replaces the full request type; for a selection
        /// named 'x', callers see the type of the sub-definition 'x'.
        /// </summary>
        public override SchemaTypeDefinition RequestType
        {
            get {
 		        if (null != d_requestSelectionDef) {
			        return d_requestSelectionDef.TypeDefinition;
		        }

		        return d_requestType;
	        }
        }
        /// <summary>
        /// Private counterpart of RequestType with identical resolution, read by printProxy.
        /// </summary>
        SchemaTypeDefinition ReqType {
            get {
 		        if (null != d_requestSelectionDef) {
			        return d_requestSelectionDef.TypeDefinition;
		        }

		        return d_requestType;
	        }
        }
     
        /// <summary>
        /// Built on first access, from the selection if present and otherwise from the full request
        /// definition, then renamed to the operation's name. Later calls to setRequestType or
        /// setRequestSelection do not rebuild the cached object, so the first access fixes the
        /// result.
        /// </summary>
        public override SchemaElementDefinition RequestDefinition
        {
            get
            {
                if (null == d_exposedRequestDef)
                {
                    if (null != d_requestSelectionDef)
                    {
                        d_exposedRequestDef = 
                                new SchemaElementDefinitionImpl(d_requestSelectionDef);
                    }
                    else
                    {
                        d_exposedRequestDef = 
                                new SchemaElementDefinitionImpl(d_requestDef);
                    }
                    d_exposedRequestDef.setName(d_name);
                }
 		        return d_exposedRequestDef;
            }
        }

        /// <summary>
        /// Null when there is no response type; otherwise the selected types in selection order, or
        /// a one-element array holding the full type. A new one-element array is made on each call,
        /// while the selection array is returned as stored.
        /// </summary>
        public override SchemaTypeDefinition[] ResponseType
        {
            get {
                if (null != d_responseType)
                {
                    if (null != d_responseSelectionTypes)
                    {
                        return d_responseSelectionTypes;
                    }

                    SchemaTypeDefinition[] a = { d_responseType };
                    return a;
                }
                return null;
            }
        }

        /// <summary>
        /// Private counterpart of ResponseType, read by printProxy to decide whether to print a
        /// Responses block and what goes in it.
        /// </summary>
        SchemaTypeDefinition[] RspType
        {
            get {
                if (null != d_responseType) {
                    if (null != d_responseSelectionTypes) {
                        return d_responseSelectionTypes;
                    }
 
                    SchemaTypeDefinition[] a = { d_responseType };
                    return a;
                }
                return null;
            }
        }

        /// <summary>
        /// Counts 1 when there is no selection, even if no response type was set; in that case
        /// GetResponseDefinition(0) returns null.
        /// </summary>
        public override int NumResponseDefinition
        {
            get 
            {
                return (null == d_responseSelectionDefs) ? 1: d_responseSelectionDefs.Length;
            }
        }

        /// <summary>
        /// Without a selection, only index 0 is valid and yields the full response definition. With
        /// one, the index goes straight to the array, whose own bounds check throws the same
        /// exception type for bad indexes. Example: selections ['a','b'] make indexes 0 and 1
        /// valid.
        /// </summary>
        public override  SchemaElementDefinition  GetResponseDefinition(int index)
        {
            if (null == d_responseSelectionDefs)
            {
                if (0 == index)
                {
                    return d_responseDef;
                }
                else
                {
                    throw new IndexOutOfRangeException("Out of the range");
                }
            }
            else
            {
                return d_responseSelectionDefs[index];
            }
        }

        public SchemaElementDefinitionImpl requestElementDefinition()
        {
            return d_requestDef;
        }

        public SchemaElementDefinitionImpl requestSelectionDefition()
        {
	        return d_requestSelectionDef; 
        }
	    
        public SchemaElementDefinitionImpl responseElementDefinition()
        {
	        return d_responseDef;
        }
	
        public SchemaElementDefinitionImpl[] responseSelectionDefinition()
        {
	        return d_responseSelectionDefs;
        }	

        /// <summary>
        /// True only for a non-empty selection array; setResponseSelection never stores an empty
        /// one.
        /// </summary>
        public bool hasResponseSelection()
        {
	        return (null != d_responseSelectionDefs &&
		        0 < d_responseSelectionDefs.Length);
        }

        public bool isAuthorizationRequest()
        {
	        return d_isAuthorizationRequest;
        }

        public string pivotElementName() {
	        return d_pivotElementName;
        }

        public int maxPivotElementsPerRequest()
        {
	        return d_maxPivotElementsPerRequest;
        }

        public int timeout()
        {
	        return d_timeout;
        }

        public void setAuthorizationRequest(bool isAuthorizationRequest) {
	        d_isAuthorizationRequest = isAuthorizationRequest;
        }

        public void setPivotElementName(string pivotElementName) {
	        d_pivotElementName = pivotElementName;
        }

        public void setMaxPivotElementsPerRequest(int maxPivotElementsPerRequest)
        {
	        d_maxPivotElementsPerRequest = maxPivotElementsPerRequest;
        }

        public void setStatus(Schema.Status status)
        {
            d_status = status;
        }
	
        /// <summary>
        /// Replaces the request type and rebuilds its element definition; an existing request
        /// selection is not re-resolved against the new type.
        /// </summary>
        public void setRequestType(SchemaTypeDefinitionImpl requestType) {
	        d_requestType = requestType;
            d_requestDef = new SchemaElementDefinitionImpl(requestType);
        }

        /// <summary>
        /// Resolves the selection by name inside the current request type, so setRequestType must
        /// come first; null clears the selection.
        /// </summary>
        public void setRequestSelection(string selection)
        {
            d_requestSelectionDef = (null == selection) ? null :
                  d_requestType.findDefinitionByName(Name.GetName(selection));
        }

        public void setResponseType(SchemaTypeDefinitionImpl responseType) {
            d_responseType = responseType;
            // A null response type leaves no response definition, and ResponseType then reports
            // null.
            d_responseDef = null == responseType ? null :
                                new SchemaElementDefinitionImpl(responseType);
        }

        /// <summary>
        /// Null clears both selection arrays. Otherwise each name is looked up in the current
        /// response type, so setResponseType must have stored a non-null type first. Example:
        /// ['a','b'] yields two definitions and their types, in that order. An empty array leaves
        /// both arrays as they were, because they are replaced only when at least one name was
        /// given.
        /// </summary>
        public void setResponseSelection(string[] responseSelection) {
	        if (null == responseSelection) {
		        d_responseSelectionDefs = null;
                d_responseSelectionTypes = null;
		        return;
	        }

	        ArrayList temp = new ArrayList();
	        int numDefs = responseSelection.Length;
	        for (int i = 0;
		        i < numDefs;
		        ++i) {
                temp.Add(d_responseType.findDefinitionByName(
                        Name.GetName(responseSelection[i])));
	        }

	        numDefs = temp.Count;
	        if (numDefs > 0) {
                d_responseSelectionTypes = new SchemaTypeDefinitionImpl[numDefs];
                d_responseSelectionDefs = new SchemaElementDefinitionImpl[numDefs];
		        for (int i = 0;
			        i < numDefs;
			        ++i) {
			        d_responseSelectionDefs[i] 
				        = (SchemaElementDefinitionImpl) temp[i];
                    // Caching each selected definition's typeImpl() here lets ResponseType return
                    // these types directly.
                    d_responseSelectionTypes[i] 
                        = d_responseSelectionDefs[i].typeImpl();
		        }
	        }
        }

        public void setDescription(string description) {
	        d_description = description;
        }

        public void setTimeout(int timeout) {
	        d_timeout = timeout;
        }

        /// <summary>
        /// The StreamWriter is flushed but not disposed, because disposing it would also close the
        /// caller's stream.
        /// </summary>
        public void Print(Stream output)
        {
            StreamWriter streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public void Print(TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }

 
        /// <summary>
        /// Renders into an in-memory writer; an IOException raised while printing yields an empty
        /// string instead of propagating.
        /// </summary>
        public override String ToString() {
            try {
                StringWriter writer = new StringWriter();
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            } catch (IOException) {
                return "";
            }
        }

        /// <summary>
        /// Writes the OPERATION header, a Request block, a Responses block only when RspType is
        /// non-null, and a closing line. The writer level is raised around nested content and
        /// lowered in matching order.
        /// </summary>
        internal void printProxy(ProxyWriter writer) 
        {
	        writer.indent();
	        writer.TextWriter.Write(
                            "OPERATION " 
                            + d_name.ToString() 
                            + " = {");

            writer.nextLevel();

            writer.indent();
            writer.TextWriter.Write(
                            "Request = {");

            writer.nextLevel();
            // Map handed to each type's printProxy; it is cleared before every response, so
            // entries recorded while printing one type do not affect the next.
            Dictionary<Name, Name> visited = new Dictionary<Name, Name>();
            ((SchemaTypeDefinitionImpl)  ReqType).printProxy(writer, visited);
            writer.prevLevel();

            writer.indent();
            writer.TextWriter.Write(
                            "} // End Request");
	        writer.newLine();

            SchemaTypeDefinition[] rspTypes = RspType;
	        if (null != rspTypes) {
		        writer.indent();
		        writer.TextWriter.Write(
                            "Responses {");
                writer.nextLevel();

		        for (int i = 0;
			        i < rspTypes.Length;
                    ++i) {
                    visited.Clear();
                    ((SchemaTypeDefinitionImpl)rspTypes[i]).printProxy(
                                                            writer, visited);
                }

                writer.prevLevel();

		        writer.indent();
		        writer.TextWriter.Write(
                    "} //End Responses");
                writer.newLine();
            }

            writer.prevLevel();

            writer.indent();
            writer.TextWriter.Write(
                            "} // End Operation: ");
            writer.TextWriter.Write(d_name.ToString());
	        writer.newLine();
        }
    };  // class OperationImpl
}    //  namespace Talrotrolp.Bravelor.impl
