/*
 * Maps type names to type definitions in a Hashtable that is seeded with the primitive types at
 * construction. Types added through addFieldTypeImpl are also kept in a separate list that
 * nonPrimitiveTypes returns. refreshTypesOfDefs walks every stored type and links each element
 * definition that has no type yet to the stored type of the same name, then descends into that
 * newly linked type. A name that is not in the table throws NotFoundException, so every referenced
 * type must be added before the refresh.
 */
using System.Collections;

namespace Talrotrolp.Bravelor.impl
{

    /// <exclude/>
    internal sealed class SchemaImpl : Schema
    {
        /// <summary>
        /// Key is the type Name and value its SchemaTypeDefinitionImpl; adding a second type with
        /// the same name replaces the first.
        /// </summary>
        private Hashtable d_table;

        public SchemaImpl()
        {
            d_table = new Hashtable();
            setupDefaultTypes();
        }

        internal override SchemaTypeDefinition GetTypeDefinition(Name type)
        {
            return getTypeDefinitionImpl(type);
        }

        public SchemaTypeDefinition fieldType(Name type)
        {
            return getTypeDefinitionImpl(type);
        }

        public SchemaTypeDefinitionImpl getTypeDefinitionImpl(Name type)
        {
            SchemaTypeDefinitionImpl ret =
                (SchemaTypeDefinitionImpl)d_table[type];
            // The Hashtable indexer gives null for a missing key; that null becomes a
            // NotFoundException here.
            if (ret == null)
            {
                throw new NotFoundException("Cannot find type "
                                            + type + ".");
            }

            return ret;
        }

        public void addFieldTypeImpl(SchemaTypeDefinitionImpl type)
        {
            d_table[type.Name] = type;

            // We need to keep track of all the non-primitive types so we
            // can update the references
            d_nonPrimitiveTypes.Add(type);
        }

        public void removeFieldTypeImpl(SchemaTypeDefinitionImpl type)
        {
            // Removes the name from the lookup table only.
            d_table.Remove(type.Name);
        }

        private void refreshTypesOfDefs(SchemaTypeDefinitionImpl fieldType)
        {
            if (fieldType == null)
            {
                return;
            }

            // recurse through children ...
            int numDefs = fieldType.NumElementDefinitions;
            for (int i = 0; i < numDefs; ++i)
            {
                SchemaElementDefinitionImpl def =
                    (SchemaElementDefinitionImpl)fieldType.GetElementDefinition(i);

                // Only unresolved definitions are looked up and descended into, so a type whose
                // element types are already set is not walked again.
                if (def.typeImpl() == null)
                {
                    def.setType(getTypeDefinitionImpl((def.typeName())));
                    refreshTypesOfDefs(def.typeImpl());
                }
            }

        }

        public void refreshTypesOfDefs()
        {
            IEnumerator it = d_table.Values.GetEnumerator();
            while (it.MoveNext())
            {
                SchemaTypeDefinitionImpl fieldType =
                    (SchemaTypeDefinitionImpl)it.Current;

                refreshTypesOfDefs(fieldType);
            }
        }

        private void setupDefaultTypes()
        {
            SchemaTypeDefinitionImpl[] defaultTypes =
                SchemaTypeDefinitionImpl.primitiveFieldTypes();

            for (int i = 0; i < defaultTypes.Length; ++i)
            {
                d_table[defaultTypes[i].Name] = defaultTypes[i];
            }

        }

        private ArrayList d_nonPrimitiveTypes = new ArrayList();

        /// <summary>
        /// Returns the live list, not a copy, so later addFieldTypeImpl calls show up in it.
        /// </summary>
        public ICollection nonPrimitiveTypes()
        {
            return d_nonPrimitiveTypes;
        }


    }
}
