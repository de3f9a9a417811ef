/*
 * Picks the ElementImpl class for a field from its definition, so callers such as composites get
 * the right representation without branching themselves.
 */
namespace Talrotrolp.Bravelor.Internal
{
	/// <summary>Summary description for ElementImplFactory.</summary>
	internal sealed class ElementImplFactory
	{
		/// <summary>
		/// A writable field of the given definition.
		/// </summary>
		public static ElementImpl createField(SchemaElementDefinitionImpl def)
		{
			return createField(def, false);
		}

		public static ElementImpl createField(SchemaElementDefinitionImpl def, bool isReadOnly)
		{
			Schema.Datatype datatype = def.typeImpl().Datatype;
			// Array definitions are checked first and always become ElementImplArray, whatever
			// their element type. Among the rest, enumeration types are checked before the
			// datatype, so an enumeration always becomes ElementImplObject.
			if (!def.isArray()) {
				if (def.typeImpl().IsEnumerationType) {
					return new ElementImplObject(def, isReadOnly);
				}
					else if (datatype == Schema.Datatype.CHOICE) {
					return new ElementImplChoice(def, isReadOnly);
				}
					else if (datatype == Schema.Datatype.SEQUENCE) {
					return new ElementImplComposite(def, isReadOnly);
				}
					else if ((datatype == Schema.Datatype.BOOL) 
						|| (datatype == Schema.Datatype.CHAR) 
						|| (datatype == Schema.Datatype.INT32) 
						 || (datatype == Schema.Datatype.FLOAT32)) {
					// BOOL, CHAR, INT32 and FLOAT32 share the 32-bit holder, and FLOAT64 and INT64
					// share the 64-bit one below.
					return new ElementImplBit32(def, isReadOnly);
				}
					else if ((datatype == Schema.Datatype.FLOAT64) || (datatype == Schema.Datatype.INT64)) {
					return new ElementImplBit64(def, isReadOnly);
				}
				else {
					// Every other datatype falls back to ElementImplObject.
					return new ElementImplObject(def, isReadOnly);
				}
			}
			return new ElementImplArray(def, isReadOnly);
		}

		private ElementImplFactory() 
		{
		}
	}
}
