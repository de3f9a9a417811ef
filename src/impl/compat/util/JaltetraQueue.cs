/*
 * Declares a non-generic queue contract over ICollection, holding elements typed as object.
 */
using System.Collections;

namespace Talrotrolp.Bravelor.impl.compat.util {
internal interface JaltetraQueue : ICollection {
	bool offer(object o);
  	object poll();

  	object remove();
  	object peek();
  	object element();
}
}
