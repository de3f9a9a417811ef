/*
 * Extends the queue contract with blocking put and take, offer and poll with millisecond timeouts,
 * a remaining-capacity query, and draining into an IList.
 */
using System.Collections;
using Talrotrolp.Bravelor.impl.compat.util;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent {
internal interface JaltetraBlockingQueue : JaltetraQueue {
	bool offer(object o, long timeOutMillis);
	void put(object o);
	bool add(object o);
	object poll(long timeOutMillis);
	object take();

	int remainingCapacity();

	int drainTo(IList c);
	int drainTo(IList c, int maxElements);
}
}
