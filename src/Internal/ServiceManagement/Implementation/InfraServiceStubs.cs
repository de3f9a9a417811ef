/*
 * Builds in-memory service definitions for two fixed infrastructure service names and pairs each
 * with its name. MakeStub fills one definition tree with a single operation and two sequence
 * types, each holding one optional Int32 element. It then parses that tree into a
 * ServiceDefinition and wraps it in a ServiceImpl.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation
{
    internal static class InfraServiceStubs
    {
        /// <summary>
        /// Being an iterator, Create runs MakeStub again on every enumeration, so each pass builds
        /// new definitions, always in the same order. The name string is passed twice so the key
        /// and the stub's own name match.
        /// </summary>
        public static IEnumerable<KeyValuePair<ServiceName, ServiceImpl>> Create()
        {
            yield return new KeyValuePair<ServiceName, ServiceImpl>(new ServiceName("//jaltetra/apims"),  MakeStub("//jaltetra/apims",  90));
            yield return new KeyValuePair<ServiceName, ServiceImpl>(new ServiceName("//jaltetra/apitkns"), MakeStub("//jaltetra/apitkns", 113));
        }

        public static ServiceImpl MakeStub(string name, uint serviceCode)
        {
            // The cast assumes the factory returns a composite element for the definition schema.
            ElementImplComposite defn = (ElementImplComposite)ElementImplFactory.createField(ServiceDefinitionSchema.svcDefinitionSchema(), false);

            ElementImpl service = defn.elementImpl(ServiceDefinitionNames.Service).appendElementImpl();
            service.SetElement(ServiceDefinitionNames.Name, name);
            service.SetElement(ServiceDefinitionNames.Version, "1.0.0.0");

            // The operation reuses the service name, and serviceCode is cast to int to become its
            // ServiceId.
            ElementImpl op = service.elementImpl(ServiceDefinitionNames.Operation).appendElementImpl();
            op.SetElement(ServiceDefinitionNames.Name, name);
            op.SetElement(ServiceDefinitionNames.ServiceId, (int)serviceCode);
            // These names must match the SequenceType names declared below, or the operation's
            // request and response types have no definition.
            op.SetElement(ServiceDefinitionNames.Request, "InfraRequest");
            op.SetElement(ServiceDefinitionNames.Response, "InfraResponse");

            ElementImpl schema = defn.elementImpl(ServiceDefinitionNames.Schema);

            ElementImpl reqType = schema.elementImpl(ServiceDefinitionNames.SequenceType).appendElementImpl();
            reqType.SetElement(ServiceDefinitionNames.Name, "InfraRequest");
            reqType.SetElement(ServiceDefinitionNames.Description, "request");
            ElementImpl reqEl = reqType.elementImpl(ServiceDefinitionNames.Element).appendElementImpl();
            reqEl.SetElement(ServiceDefinitionNames.Name, "dummy");
            reqEl.SetElement(ServiceDefinitionNames.Type, "Int32");
            // MinOccurs 0 with MaxOccurs 1 makes the element optional and allows at most one
            // occurrence.
            reqEl.SetElement(ServiceDefinitionNames.MinOccurs, "0");
            reqEl.SetElement(ServiceDefinitionNames.MaxOccurs, "1");
            reqEl.SetElement(ServiceDefinitionNames.Description, "dummy");

            // The response type mirrors the request type except for its name and description.
            ElementImpl respType = schema.elementImpl(ServiceDefinitionNames.SequenceType).appendElementImpl();
            respType.SetElement(ServiceDefinitionNames.Name, "InfraResponse");
            respType.SetElement(ServiceDefinitionNames.Description, "response");
            ElementImpl respEl = respType.elementImpl(ServiceDefinitionNames.Element).appendElementImpl();
            respEl.SetElement(ServiceDefinitionNames.Name, "dummy");
            respEl.SetElement(ServiceDefinitionNames.Type, "Int32");
            respEl.SetElement(ServiceDefinitionNames.MinOccurs, "0");
            respEl.SetElement(ServiceDefinitionNames.MaxOccurs, "1");
            respEl.SetElement(ServiceDefinitionNames.Description, "dummy");

            // The parser reads the tree assembled above, so every element must be set before this
            // call.
            ServiceDefinition def = ServiceDefinitionParser.createServiceDefinition(defn, true);
            return new ServiceImpl(name, def, string.Empty);
        }
    }
}
