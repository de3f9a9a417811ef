/*
 * Wraps a single integer service code as an encodeable sequence, so the codec can read it through
 * the visitor methods and overwrite it through the manipulator methods. Its one attribute id, 0,
 * maps to slot 0 of ATTRIBUTE_INFO_ARRAY, and the constructor and reset both set the code back to
 * 0.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.msg.apitkns;

namespace Talrotrolp.Bravelor.impl.infr.msg {
	class RegisterRequestServiceRequestEntry : EncodeableSequence {
        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_ID_SERVICE_CODE = 0;

        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 0;

        public const String CLASS_NAME = "RegisterRequestServiceRequestEntry";
		/// <summary>
		/// Static, so every instance shares this one-element array, and changing an entry here
		/// affects all instances.
		/// </summary>
		public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(
		  RegisterRequestServiceRequestEntry.ATTRIBUTE_ID_SERVICE_CODE,
		  1,
		  "serviceCode"
		  ) };

		// DATA
		private int d_serviceCode;

		// CREATORS

		public RegisterRequestServiceRequestEntry() {
			init();
		}

		public void reset() {
           init();
        }

		// MANIPULATORS
		private void init() {
			d_serviceCode = 0;
		}
		
		public int serviceCode() {
			return d_serviceCode;
			}

		public void setServiceCode(int serviceCode) {
			d_serviceCode = serviceCode;
		}
		
		public Object Clone() {
			throw new System.Exception("Clone not supported");
		}

		/// <summary>
		/// Unlike the access and manipulate methods, an unknown id here gives null instead of an
		/// exception.
		/// </summary>
		public AttributeInfo LookupAttributeInfo(int id) {
			switch(id) {
				case ATTRIBUTE_ID_SERVICE_CODE:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
				default:
					return null;
			}
		}
		
		public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
			switch (attributeId) {
				case ATTRIBUTE_ID_SERVICE_CODE :
					visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
					break;
				default :
					throw new ArgumentException("Invalid attributeid: "+attributeId);
			}
			return 0;
		}
		
		public int AccessAttributes(AttributeVisitor visitor) {
			visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
			return 0;
		}

		/// <summary>
		/// The value returned by the manipulator replaces the stored code. Any id other than 0
		/// throws ArgumentException rather than returning a nonzero status.
		/// </summary>
		public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
			switch (attributeId) {
				case ATTRIBUTE_ID_SERVICE_CODE :
					d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
					break;
				default :
					throw new ArgumentException("Invalid attributeid: "+attributeId);
			}
			return 0;
		}
		
		public int ManipulateAttributes(AttributeManipulator manipulator) {
			d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
			return 0;
		}
	}
}
