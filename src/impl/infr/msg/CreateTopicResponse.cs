/*
 * Encodable message holding a single attribute: an untyped ArrayList of entries described by a
 * CreateTopicResponseEntry instance, with ID 0 and index 0. Lookup, access and manipulation all
 * hand over the same live list, using the non-generic visitor and manipulator overloads. Unknown
 * IDs throw ArgumentException, except in LookupAttributeInfo, which returns null.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.Properties;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Schema = Talrotrolp.Bravelor.Schema;
using Constants = Talrotrolp.Bravelor.impl.Constants;

namespace Talrotrolp.Bravelor.impl.infr.msg
{	
	/// <summary>Summary description for CreateTopicResponse.</summary>
	internal class CreateTopicResponse : EncodeableSequence, Encodeable, ICloneable 
	{ 
		// Constants

		public const int NUM_ATTRIBUTES          = 1;
		public const int ATTRIBUTE_ID_LIST       = 0;
		public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
			// Element list
			new AttributeInfo(ATTRIBUTE_ID_LIST, ATTRIBUTE_INDEX_LIST, "list", false, new CreateTopicResponseEntry(), Schema.Datatype.SEQUENCE)
		}; // static

		/// <summary>
		/// A compile-time constant, so the array initializer above can use it before this
		/// declaration.
		/// </summary>
		public  const int    ATTRIBUTE_INDEX_LIST = 0	;						

		public const string CLASS_NAME = "CreateTopicResponse";
		    
		// Private attributes
		private ArrayList d_list; 

		// Constructors

		public CreateTopicResponse() { init(); }

		// Class methods

		// IEncodeable
		public void reset() 
		{ 
			init();
		}

		private void init() 
		{
			// Reset goes through here and replaces the list, so a list obtained earlier from
			// list() no longer belongs to this response.
			d_list = new ArrayList();
		}

		/// <summary>
		/// Returns the live list: entries added to it are the ones visitors and manipulators see.
		/// </summary>
		public  ArrayList list() { return d_list; }

		// MANIPULATORS

		#region ICloneable Members
		public object Clone()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		// IEncodeable
		public  AttributeInfo LookupAttributeInfo(int id)
		{
			switch (id) {
				case ATTRIBUTE_ID_LIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
				default: return null;
			}
		}

		// ACCESSORS

		// IEncodeable
		public  int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
			switch (attributeId) {
				// The untyped ArrayList goes to the non-generic visitAttribute overload, unlike
				// the typed list in AvailableTopicListEvent.
				case ATTRIBUTE_ID_LIST: visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
				default: throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int AccessAttributes(AttributeVisitor visitor)
		{
			visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
		{
			switch (attributeId) {
				case ATTRIBUTE_ID_LIST: manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
				default: throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int ManipulateAttributes(AttributeManipulator manipulator)
		{
			manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
			return Constants.SUCCESS;
		}		
	}
}
