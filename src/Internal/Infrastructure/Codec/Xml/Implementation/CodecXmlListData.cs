/*
 * Wraps a list type and looks up its public instance Add method once at construction, so each list
 * item can be appended by reflection without repeating the lookup.
 */
using System;
using System.Reflection;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml.Implementation {
	internal class CodecXmlListData {
		public CodecXmlListData(Type listType) {
			ListType = listType;

			CacheAddMethod();
		}

		public Type ListType {
			get;
		}

		public MethodInfo AddMethod {
			get;
			private set;
		}

		private void CacheAddMethod() {
			var addMethod = ListType.GetMethod("Add", BindingFlags.Public | BindingFlags.Instance);
			AddMethod = addMethod;
		}
	}
}
