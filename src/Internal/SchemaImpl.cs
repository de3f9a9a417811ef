/*
 * Keeps a schema's type definitions in a Hashtable keyed by Name, seeded with the primitive types
 * at construction. Types added through addFieldTypeImpl also go into a list that nonPrimitiveTypes
 * returns, while removal only drops the table entry. refreshTypesOfDefs fills in every element
 * definition that lacks a type by looking up its type name. Lookups of names not yet added throw,
 * so each referenced type must already be in the table when it runs.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using System.Collections;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class SchemaImpl : Schema
    {
        Hashtable d_table;
        ArrayList d_nonPrimitiveTypes = new ArrayList();

        public SchemaImpl()
        {
            d_table = new Hashtable();
            setupDefaultTypes();
        }

        internal override SchemaTypeDefinition GetTypeDefinition(Name type) =>
            getTypeDefinitionImpl(type);

        public SchemaTypeDefinition fieldType(Name type) =>
            getTypeDefinitionImpl(type);

        public SchemaTypeDefinitionImpl getTypeDefinitionImpl(Name type)
        {
            // The Hashtable indexer returns null for a missing key, and that null becomes the
            // NotFoundException below.
            SchemaTypeDefinitionImpl fieldType =
                (SchemaTypeDefinitionImpl)d_table[type];
            if (fieldType == null) {
                throw new NotFoundException(
                    "Cannot find type " + type.ToString() + ".");
            }

            return fieldType;
        }

        public void addFieldTypeImpl(SchemaTypeDefinitionImpl type)
        {
            // A second type with the same name replaces the table entry, but both stay in
            // d_nonPrimitiveTypes.
            d_table[type.Name] = type;
            d_nonPrimitiveTypes.Add(type);
        }

        public void removeFieldTypeImpl(SchemaTypeDefinitionImpl type)
        {
            d_table.Remove(type.Name);
        }

        private void refreshTypesOfDefs(SchemaTypeDefinitionImpl fieldType)
        {
            if (fieldType == null) {
                return;
            }

            int numDefs = fieldType.NumElementDefinitions;
            for (int j = 0; j < numDefs; j++) {
                SchemaElementDefinitionImpl elementDef =
                    (SchemaElementDefinitionImpl)fieldType
                                                    .GetElementDefinition(
                        j);
                // Only definitions without a type are looked up, and recursion follows only the
                // types resolved here.
                if (elementDef.typeImpl() == null) {
                    elementDef.setType(
                        getTypeDefinitionImpl(elementDef.typeName()));
                    refreshTypesOfDefs(elementDef.typeImpl());
                }
            }
        }

        public void refreshTypesOfDefs()
        {
            // Walks every registered type, primitive ones included, because the table holds both.
            var iter = d_table.Values.GetEnumerator();
            while (iter.MoveNext()) {
                SchemaTypeDefinitionImpl type =
                    (SchemaTypeDefinitionImpl)iter.Current;
                refreshTypesOfDefs(type);
            }
        }

        public ICollection nonPrimitiveTypes()
        {
            return d_nonPrimitiveTypes;
        }

        private void setupDefaultTypes()
        {
            var primitiveFieldTypes
                = SchemaTypeDefinitionImpl.primitiveFieldTypes();

            foreach (var ftd in primitiveFieldTypes) {
                d_table[ftd.Name] = ftd;
            }
        }
    }
}
