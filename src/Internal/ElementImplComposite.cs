/*
 * Holds the fields of a sequence-typed element and creates them on demand from the schema type's
 * field definitions. The definition picks one of two storage forms: a sparse map keyed by field
 * ID, or a dense array indexed by schema position. In both forms d_presentFields lists the same
 * fields in creation order, and it drives counting, positional access, validation and visiting.
 * setNull(false) allocates or clears that storage and creates the non-nullable fields. Lookups and
 * manipulations that may create a field run it first, so even reading a null element makes it
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Constants = Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.Constants;
using Schema = Talrotrolp.Bravelor.Schema;


namespace Talrotrolp.Bravelor.Internal
{
	/// <summary>Summary description for ElementImplComposite.</summary>

	internal class ElementImplComposite : ElementImpl, IEncodableSequence, IEncodable, ICloneable
	{
		/// <summary>
		/// d_isNull starts true. A non-nullable element is made non-null here so its required
		/// fields exist from the start, while a nullable one stays null until first touched.
		/// </summary>
		public ElementImplComposite(SchemaElementDefinitionImpl definition, bool isReadOnly) : base( isReadOnly, definition )
		{
			d_isSparse = definition.isSparse();
			if (!isNullable()) {
				setNull(false);
			} 
		}

		/// <summary>
		/// Deep-copies the source. Each present field is cloned and registered again in the same
		/// creation order, so positional access matches the source, and the map or array is sized
		/// like the source's.
		/// </summary>
		public ElementImplComposite(ElementImplComposite from) : base( from.d_isReadOnly, from.d_definition ) {
			d_isNull = from.d_isNull;
			d_isSparse = from.d_isSparse;
			if(false == d_isNull) {
				if(d_isSparse) {
					d_idToValueMap = new Dictionary<int, ElementImpl>(from.d_idToValueMap.Count);
				}
				else {
					d_value = new ElementImpl[from.d_value.Length];
				}
				int numPresetFields = from.d_presentFields.Count;
				d_presentFields = new List<ElementImpl>( numPresetFields );
				for(int i = 0; i < numPresetFields; ++i) {
					ElementImpl field = (ElementImpl)from.d_presentFields[i].Clone();
					d_presentFields.Add( field );
					if(d_isSparse) {
						d_idToValueMap[field.definitionImpl().ID()] = field;
					}
					else {
						int idx = 0;
						try {
							// Dense slots are found by field name; a lookup failure is logged at
							// Verbose and ends the copy loop.
							idx = this.typeImpl().findDefinitionIndexByName(field.Name);
						}
						catch(NotFoundException e) {
							s_logger.log(TraceLevel.Verbose, "Error cloning sequence. ", e);
							break;
						}
						d_value[idx] = field;
					}
				}
			}
		}

		public override bool IsComposite {
			get {
				return true;
			}
		}

		/// <summary>
		/// Marking null only flips the flag, and only for nullable elements; the map or array and
		/// the present list stay allocated until the next un-null clears them and recreates the
		/// required fields. Un-nulling an element that is already non-null does nothing, so callers
		/// can invoke it before every access.
		/// </summary>
		private void setNull(bool isNull) 
		{
			if (isNull) {
				if ((d_isNull == false) && (isNullable())) {
					d_isNull = true;
				}
			}
			else {
				if (d_isNull) {
					d_isNull = false;
					if (d_isSparse) {
						if (d_idToValueMap == null) {
							d_idToValueMap = new Dictionary<int, ElementImpl>();
						} else {
							d_idToValueMap.Clear();
						}
					} else {
						if (d_value == null) {
							// Dense storage has one slot per field of the type.
							d_value = new ElementImpl[d_definition.d_type.d_numFields];
						} else {
							Array.Clear(d_value, 0, d_value.Length);
						}
					}
					if (d_presentFields == null) {
						d_presentFields = new List<ElementImpl>();
					} else {
						d_presentFields.Clear();
					}
					// Storage is cleared before this point, so the required fields are added to
					// empty collections.
					createAttributes();
				}
			}
		}

		// Element trait handling
		public override int NumElements {
			get {
				if (false == d_isNull) {
					// Counts present fields only, not the number of fields the type defines.
					return d_presentFields.Count;
				}
				return 0; 
			}
		}

		// Element
		public override bool IsNull {
			get {
				return d_isNull;
			}
		}

		/// <summary>
		/// A composite carries no constant value, so this is always false, and FindConstant below
		/// always throws.
		/// </summary>
		public override bool IsEqualTo(Constant constant, int index) 
		{
			return false;
		}

		public override Constant FindConstant(ConstantsList constantsList, int index) 
		{
			throw new NotFoundException();
		}

		// Element 
		protected internal override void printProxy(ProxyWriter writer) 
		{
			// Writes "name = {", then each field one level deeper, then "}"; a null element prints
			// only "name = ". Sparse fields are printed by walking the type's definitions and
			// dense fields in array order, so both come out in schema order rather than creation
			// order. An IOException propagates; any other failure writes an error marker.
			try {
				writer.indent();
				writer.TextWriter.Write(this.Name.ToString());
				if (IsNull) {
					writer.TextWriter.Write(" = ");
					writer.newLine();
				} else {
					writer.TextWriter.Write(" = {");
					writer.nextLevel();
					if (d_isSparse) {
						if (d_idToValueMap != null) {
							SchemaElementDefinitionImpl[] defs = typeImpl().d_fieldDefinitions;
							for (int i=0; i<defs.Length; ++i) {
								ElementImpl value = null;
								if (d_idToValueMap.TryGetValue(defs[i].ID(), out value)) {
									value.printProxy(writer);
								}
							}
						}
					} else if (d_value != null) {
						for (int i = 0; i < d_value.Length; i++) {
							if (d_value[i] != null) {
								d_value[i].printProxy(writer);
							}
						}
					}
					writer.prevLevel();
					writer.indent();
					writer.TextWriter.Write("}");
					writer.newLine();
				}
			} catch (IOException ioe) {
				throw ioe;
			} catch (Exception) {
				writer.TextWriter.Write(" #error! ]");
				writer.newLine();
			}
		}

		// ICloneable
		public override object Clone() {
			return new ElementImplComposite( this );
		}

		// Object         
		public override bool Equals(object obj) {
			// Type check and cast
			if (obj == null) {
				return false;
			}
			if ((obj is ElementImplComposite) == false) {
				return false;
			}
			ElementImplComposite temp = (ElementImplComposite)obj;

			// null Detection
			if (this.IsNull != temp.IsNull) {
				return false;
			} else {
				if (IsNull) {
					return true;
				}
			}
			
			// Both sides must hold the same number of sparse fields, and each of this side's
			// entries must match.
			if (d_isSparse) {
				// Equal counts, plus every key on this side found on the other side with an equal
				// value, means the two key sets are the same.
				if (d_idToValueMap.Count != temp.d_idToValueMap.Count) {
					return false;
				}
				 foreach(KeyValuePair<int, ElementImpl> tuple in d_idToValueMap) {
					ElementImpl value = null;
					if ((temp.d_idToValueMap.TryGetValue(tuple.Key, out value) == false) || (tuple.Value.Equals(value) == false)) {
						return false;
					}
				}
			} else {
				if (d_value.Length != temp.d_value.Length) {
					return false;
				}
				// Comparison is slot by slot; an empty slot on this side matches only an empty
				// slot on the other.
				for (int i = 0; i < d_value.Length; i++) {
					if (d_value[i] == null) {
						if (temp.d_value[i] != null) {
							return false;
						}
					} else if (d_value[i].Equals(temp.d_value[i]) == false) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A null element counts as valid. Otherwise each present field must be valid; fields never
		/// created are not checked.
		/// </summary>
		public override bool IsValid() {
			if (d_isNull) {
				return true;
			}
			int numAttributes = d_presentFields.Count;
			for (int i = 0; i < numAttributes; ++i) {
				if (d_presentFields[i] != null) {
					if (d_presentFields[i].IsValid() == false) {
						return false;
					}
				}
			}
			return true;
		}

		// ElementImpl
		public override ElementImpl elementImplAt(int position) 
		{
			// Positions follow creation order. Example: d_value [null, A, null] with present list
			// [A]; creating slot 2 as B gives present list [A, B], so position 1 returns B.
			if (!d_isNull) {
				if ((position >= 0) && (position < d_presentFields.Count)) {
					return (d_presentFields[position]);
				}
			}
			throw new NotFoundException("Element at position: " + position + " not found. Num elements = " + NumElements);
		}

		// ElementImpl
		public override ElementImpl elementImpl(Name name) 
		{
			setNull(false);   // We set this element to non-null if not done already	
			// The schema position found by name is the array slot directly, or in sparse mode it
			// leads to the ID that keys the map.
			int index = typeImpl().findDefinitionIndexByName(name);

			if (d_isSparse) {
				int id = typeImpl().d_fieldDefinitions[index].ID();
				ElementImpl result = null;
				if (d_idToValueMap.TryGetValue(id, out result)) {
					return result;
				} else {
					result = createAttributeByIndex(index);
					if (result != null) {
						return result;
					}
				}
			} else {
				// Any failure while creating the dense field is swallowed, so the caller sees the
				// NotFoundException below instead.
				try {
					if (d_value[index] == null) {
						createAttributeByIndex(index);
					}
					if (d_value[index] != null) {
						return d_value[index];
					}
				} catch (Exception) {
				}
			}

			throw new NotFoundException("Element: " + name + " not available in: " + typeImpl().Name + ".");
		}

		// ElementImpl
		public override ElementImpl elementImpl(string name) 
		{
			// Only names that Name.HasName already knows are looked up, so an unknown string fails
			// without creating a new Name.
			if (Name.HasName(name)) {
				return elementImpl(Name.GetName(name));
			} else {
				throw new NotFoundException("Element: " + name + " not found in: " + typeImpl().Name + ".");
			}
		}

		// ElementImpl
		public override ElementImpl elementImpl(int id) 
		{
			// Uses the same lookup-or-create path as elementImplWithoutException and turns its
			// null into a NotFoundException.
			ElementImpl result = elementImplWithoutException(id);
			if (result != null) {
				return result;
			} else {
				throw new NotFoundException("No element found with id: " + id + "in: " + TypeDefinition.Name + ".");
			}
		}

		// ElementImpl
		public override ElementImpl elementImplWithoutException(int id) 
		{
			setNull(false);   // We set this element to non-null if not done already	
			if (d_isSparse) {
				ElementImpl value = null;
				if (d_idToValueMap.TryGetValue(id, out value)) {
					return value;
				}
				// An ID missing from the map but defined in the type is created now. Even when
				// this method returns null, the element has already been made non-null.
				int index = typeImpl().findDefinitionIndexByID(id);
				if (index >= 0) {
					return(createAttributeByIndex(index));
				}
			} else {
				int index = typeImpl().findDefinitionIndexByID(id);
				// The bounds check rejects an ID whose schema position falls outside this
				// element's array.
				if ((index >= 0) && (index < d_value.Length)) {
					if (d_value[index] == null) {
						createAttributeByIndex(index);
					}
					if (d_value[index] != null) {
						return d_value[index];
					}
				}
			}

			return null;
		}

		// ElementImpl
		protected internal override ElementImpl elementImplWithoutCreating(int order) 
		{
			// Reads without creating fields or clearing the null state. Order is the schema
			// position, and an out-of-range position returns null instead of throwing.
			if (d_isNull) {
				return null;
			}
			try {
				if (d_isSparse) {
					SchemaElementDefinitionImpl def = (SchemaElementDefinitionImpl)typeImpl().GetElementDefinition(order);
					ElementImpl value = null;
					if (d_idToValueMap.TryGetValue(def.ID(), out value)) {
						return value;
					}
					return null;
				} else {
					return d_value[order];
				}
			} catch (IndexOutOfRangeException) {
				return null;
			}
		}

		#region IEncodeable Members * (virtual)
		/// <summary>
		/// Any failure in the ID lookup or the definition fetch yields null, the same result as an
		/// unknown ID.
		/// </summary>
		public virtual AttributeInfo LookupAttributeInfo(int attributeId) {
			SchemaElementDefinitionImpl fieldDef;
			try {
				int fieldIndex = typeImpl().findDefinitionIndexByID(attributeId);
				if (fieldIndex < 0) {
					return null;
				}
				fieldDef = (SchemaElementDefinitionImpl)typeImpl().GetElementDefinition(fieldIndex);
			} catch (Exception) {
				return null;
			}
			return fieldDef.attributeInfo();
		}

		/// <summary>
		/// Only a nullable element becomes null; Reset makes it so.
		/// </summary>
		public override void SetNull()
		{
		    if (isNullable()) {
		        Reset();
		    }
		}

		/// <summary>
		/// The decoder makes each new instance as a copy of this one.
		/// </summary>
		public object CreateNewInstance()
		{
		    return Clone();
		}

		/// <summary>
		/// A nullable element only becomes null. A non-nullable one drops every field and then
		/// recreates its required fields with fresh values, ending in the same state as after
		/// construction.
		/// </summary>
		public override void Reset() 
		{
			if (isNullable()) {
				setNull(true);
			} else {
				if (d_presentFields.Count > 0) {
					d_presentFields.Clear();
					if (d_isSparse) {
						d_idToValueMap.Clear();
					} else {
						Array.Clear(d_value, 0, d_value.Length);
					}
				}
				createAttributes();
			}
		}

		/// <summary>
		/// Reads without creating. A defined field that has no value yet returns SUCCESS without
		/// being visited; only an ID outside the type gives CODEC_NOTFOUND_ELEMENT.
		/// </summary>
		public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
			// This will return the field, if found, for visiting.
			ElementImpl value = null;
			if (d_isSparse) {
				if (! d_idToValueMap.TryGetValue(attributeId, out value)) {
					int index = typeImpl().findDefinitionIndexByID(attributeId);
					if (index < 0) {
						return Constants.CODEC_NOTFOUND_ELEMENT;
					}
					// Return success, if the field is a valid one in the definition, but does not have a value.
					return Constants.SUCCESS;
				}
			} else {
				int index = typeImpl().findDefinitionIndexByID(attributeId);
				if (index < 0) {
					return Constants.CODEC_NOTFOUND_ELEMENT;
				}
				value = this.d_value[index];
			}
			if (value != null) {
				return accessField(value, visitor);
			} else {
				// Return success, if the field is a valid one in the definition, but does not have a value.
				return Constants.SUCCESS;
			}
		}

		/// <summary>
		/// Creates one fresh field for each non-nullable definition.
		/// d_notNullableFieldDefinitionIndex maps the i-th such definition to its schema position,
		/// which gives the array slot or, through the definition, the map ID. A failure is logged
		/// at Warning and stops the loop, keeping the fields made so far.
		/// </summary>
		public virtual void createAttributes()
		{
			SchemaTypeDefinitionImpl type = typeImpl();

			try {
				int numNotNullableElements = type.numNotNullableElements();
				for (int i = 0; i < numNotNullableElements; ++i) {
					SchemaElementDefinitionImpl fieldDefinition = type.d_notNullableFieldDefinitions[i];
					ElementImpl value = ElementImplFactory.createField(fieldDefinition, d_isReadOnly);

					if(d_isSparse) {
						int id = ((SchemaElementDefinitionImpl)type.GetElementDefinition(type.d_notNullableFieldDefinitionIndex[i])).ID();
						this.d_idToValueMap[id] = value;
					}
					else {
						this.d_value[type.d_notNullableFieldDefinitionIndex[i]] = value;
					}

					this.d_presentFields.Add(value);
				}
			} catch (Exception exception) {
				s_logger.log(TraceLevel.Warning, "Failed to create attributes for: " + this.Name, exception);
			}
		}

		/// <summary>
		/// Creates the field at a schema position, overwrites the slot and appends it to the
		/// present list, so callers check for an existing field first. Any exception, including a
		/// bad index, yields null.
		/// </summary>
		public virtual ElementImpl createAttributeByIndex(int index) 
		{
			try {
				setNull(false);   // We set this element to non-null if not done already	
				SchemaElementDefinitionImpl fieldDef = d_definition.d_type.d_fieldDefinitions[index];
				ElementImpl value = ElementImplFactory.createField( fieldDef, d_isReadOnly);
				d_presentFields.Add(value);
				if (d_isSparse) {
					this.d_idToValueMap[fieldDef.ID()] = value;
				} else {
					this.d_value[index] = value;
				}
				return value;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Visits present, non-null fields in creation order. Results from accessField are ignored,
		/// and SUCCESS is always returned.
		/// </summary>
		public virtual int AccessAttributes(AttributeVisitor visitor) 
		{
			// Just visits fields that are available.
			if (!d_isNull) {
				int numAttributes = d_presentFields.Count;
				for (int i = 0; i < numAttributes; ++i) {
					ElementImpl value = d_presentFields[i];
					if (! value.IsNull) {
						accessField(value, visitor);
					}
				}
			}
			return Constants.SUCCESS;
		}

		public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) 
		{
			if (d_isSparse) {
				// Storage exists once the element has been non-null at least once; before that,
				// setNull(false) allocates it.
				if (d_idToValueMap == null)
					setNull(false);

				ElementImpl value = null;
				if (!d_idToValueMap.TryGetValue(attributeId, out value)) {
					int index = typeImpl().findDefinitionIndexByID(attributeId);
					if (index >= 0) {
						// Unlike AccessAttribute, a missing but defined field is created before it
						// is handed to the manipulator.
						value = createAttributeByIndex(index);
					}
				}
				if (value != null) {
					return manipulateField(value, manipulator);
				} else {
					return Constants.CODEC_NOTFOUND_ELEMENT;
				}
			} else {
				int index = typeImpl().findDefinitionIndexByID(attributeId);
				if (index < 0) {
					return Constants.CODEC_NOTFOUND_ELEMENT;
				}
				
				if (d_value == null)
					setNull(false);

				if (index > d_value.Length) {
					return Constants.CODEC_NULLELEMENT;
				}
				if (d_value[index] == null) {
					createAttributeByIndex(index);
				}
				return manipulateField(d_value[index], manipulator);
			}
		}

		/// <summary>
		/// Creates every field the type defines, not just the required ones, and passes each to the
		/// manipulator in schema order, so afterwards the element holds all its fields. In sparse
		/// mode, a field that cannot be created stops the walk with CODEC_NOTFOUND_ELEMENT.
		/// </summary>
		public virtual int ManipulateAttributes(AttributeManipulator manipulator) 
		{
			// Checks and creates fields on the fly while visiting
			setNull(false);
			if (d_isSparse) {
				SchemaTypeDefinitionImpl type = typeImpl();
				int numFields = type.NumElementDefinitions;
				for (int i = 0; i < numFields; ++i) {
					SchemaElementDefinitionImpl fieldDef = type.d_fieldDefinitions[i];
					ElementImpl value = null;
					int id = fieldDef.ID();
					if (!d_idToValueMap.TryGetValue(id, out value))
					{
						value = createAttributeByIndex(i);
					}
					if (value != null) {
						manipulateField(value, manipulator);
					} else {
						return Constants.CODEC_NOTFOUND_ELEMENT;
					}
				}
			} else {
				for (int i = 0; i < d_value.Length; ++i) {
					if (d_value[i] == null) {
						createAttributeByIndex(i);
					}
					manipulateField(d_value[i], manipulator);
				}
			}
			
			return Constants.SUCCESS;
		}

		#endregion
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#region Private Members
		/// <summary>
		/// Starts true; setNull(false) or the copy constructor clears it.
		/// </summary>
		internal bool d_isNull = true;
		/// <summary>
		/// Used only when not sparse. Slot i holds the field at schema position i, or null if that
		/// field was not created.
		/// </summary>
		private ElementImpl[] d_value;
		/// <summary>
		/// Holds the same fields as the map or array, in creation order. Positional access, counts,
		/// validation and AccessAttributes read this list.
		/// </summary>
		private System.Collections.Generic.List<ElementImpl> d_presentFields;
		/// <summary>
		/// Used only when d_isSparse; keyed by field definition ID.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, ElementImpl> d_idToValueMap;
		private bool d_isSparse;

		private static Logger s_logger = Logger.getLogger("bravelor.ElementImplComposite");
		#endregion
	}
}
