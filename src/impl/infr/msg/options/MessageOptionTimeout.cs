/*
 * Message option carrying one int timeout. The base is built with option type 2 and one extra
 * word, and streamOut writes the base part followed by that word.
 */
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl.infr.msg.options {
    internal class MessageOptionTimeout : MessageOption {
	private const int TIMEOUT = 2;
	private const int NUM_WORDS = 1;
        private int d_timeout;

	public MessageOptionTimeout(int timeout) : base(TIMEOUT, NUM_WORDS) {
	    d_timeout = timeout;
	}

	public virtual int timeout() {
	    return d_timeout;
	}

	public virtual void setTimeout(int timeout) {
	    d_timeout = timeout;
	}

	/// <summary>
	/// The base part is written first, so the timeout word follows whatever the base writes.
	/// </summary>
	public override void streamOut(ByteBufferOutputStream bbos) {
	    base.streamOut(bbos);
	    bbos.writeInt(d_timeout);
	}
    }
}
