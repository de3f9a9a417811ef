/*
 * Pairs an ElementImpl with an event id that can be changed after construction; the pair counts as
 * valid only while the element is non-null.
 */
using Talrotrolp.Bravelor.impl;
namespace Talrotrolp.Bravelor.impl {
    class MessageInfo {
        public MessageInfo(ElementImpl field, int eventId) {
	    d_field = field;
	    d_eventId = eventId;
	}
	
	public int eventId() {
	    return d_eventId;
	}

	public void SetEventId(int id) {
	    d_eventId = id;
	}

	public bool isValid() {
	    return (d_field != null);
	}

	public ElementImpl field() {
	    return d_field;
	}
	
	private ElementImpl d_field;
	private int d_eventId;
    }
}
