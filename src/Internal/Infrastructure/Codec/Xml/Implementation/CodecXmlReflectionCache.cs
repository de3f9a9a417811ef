/*
 * Memoises CodecXmlTypeData per Type. The builder runs under cacheOnce keyed on the type, and Wait
 * blocks until it finishes so the dictionary lookup finds the entry.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml.Implementation {
	internal class CodecXmlReflectionCache {
		private readonly Dictionary<Type, CodecXmlTypeData> cache = new Dictionary<Type, CodecXmlTypeData>();
		private readonly Once<Type> cacheOnce = new Once<Type>();

		public CodecXmlTypeData GetTypeData(Type type) {
			cacheOnce.EnsureComplete(type, _ => {
				var typeData = new CodecXmlTypeData(type);
				// Dictionary.Add throws on a duplicate key, so this builder must not run twice for
				// one type.
				cache.Add(type, typeData);
			}).Wait();

			return cache[type];
		}
	}
}
