// SubscriptionDataMsgIterator.cs
using  Talrotrolp.Bravelor.impl.infr.io;
namespace Talrotrolp.Bravelor.impl.infr.msg
{    
    /// <summary>
    /// Reads a message header holding a sequence number and a tick count, then steps through the
    /// ticks one at a time, each starting with a tick header.
    /// </summary>
    class SubscriptionDataMsgIterator  {
        private ByteBufferInputStream d_bbis;
        private long d_seqNo;
        private long d_numTicks;
        private bool d_isValid;
        private int d_currTickNum;
	/// <summary>
	/// Start of the current tick; advance adds the header length to it to reach the next tick.
	/// </summary>
	private int d_currTickStartPosition;
	private SubscriptionDataTickHeader d_currTickHeader;
	private float d_price;
        private int d_size;
        /// <summary>
        /// Created for the first tick with self-describing fields and rebound with setStream for
        /// later ones.
        /// </summary>
        private SelfDescribingTickFieldIterator d_selfDescribingFieldsIterator;
        private bool d_isSelfDescribingFieldsValid;

        /// <summary>
        /// An IOException while reading the two header ints leaves the iterator invalid; the tick
        /// header is created only when there is at least one tick.
        /// </summary>
        public SubscriptionDataMsgIterator(ByteBufferInputStream bbis) {
		d_bbis = bbis;
		try {
		   d_seqNo = d_bbis.readInt();
		   d_numTicks = d_bbis.readInt();
		}
		catch (System.IO.IOException ) {
		   d_isValid = false;
	  	   return;	
		}
		d_currTickNum = 0;

		// Zero ticks leaves the iterator invalid, so advance does not run.
		d_isValid = (d_currTickNum < d_numTicks ? true : false);
		  

		if (d_isValid) {
		   d_currTickHeader = new SubscriptionDataTickHeader();
	  	   d_isValid = advance();
		}
        }
        
	public virtual long numTicks()
        {
            return d_numTicks;
        }
        
	public virtual long seqNo()
	{
	   return d_seqNo; 
	}
        
	public bool isValid() {
	   return d_isValid;
	}
	
	public virtual SubscriptionDataTickHeader tickHeader() {
	   if (!d_isValid) {
	      return null;
	   }	
	   return d_currTickHeader;
	}
	
	public virtual float price() {
	   return d_price;
	}
	
	public virtual int size() {
	   return d_size;
	}
	
	/// <summary>
	/// Returns null unless the current tick has format code 0 or 2.
	/// </summary>
	public virtual SelfDescribingTickFieldIterator selfDescribingFieldsIterator() {
	   if (!d_isValid || !d_isSelfDescribingFieldsValid) {
	      return null;
	   }	
	   return d_selfDescribingFieldsIterator;
	}
	
	public virtual bool next() {
	   // The count is checked before reading, so with numTicks 2 the constructor reads tick 0, the
	   // first next reads tick 1, and the second next makes the iterator invalid.
	   if (++d_currTickNum >= d_numTicks) { 
	      d_isValid = false;
	   }
	   	  
	   if (d_isValid) {
	      return d_isValid = advance();
	   }
	      
	   return false;
	}
	
	public ByteBufferInputStream getTickDataStream() {
	return d_bbis;
	}  		
		
	private bool advance() {
		
		try {
		   // Skips from the previous tick's start by its header length to reach the new tick, then
		   // records that position.
		   d_bbis.skip(d_currTickStartPosition, d_currTickHeader.length());
		   d_currTickStartPosition = d_bbis.position();
		   resetCurrentTick();
		   d_currTickHeader.streamIn(d_bbis);		    
		   int dataLength =  d_currTickHeader.dataLength();

		   // A tick claiming more data than the stream still holds ends iteration.
		   if (dataLength > d_bbis.available()) {
		       return false;
		   }
		
		   // Format 1 carries price and size, format 2 carries both those and self-describing
		   // fields, format 0 carries only self-describing fields, and any other code is accepted
		   // with neither.
		   switch(d_currTickHeader.formatCode()) {
			case 1:
				readSimpleFields();
				break;
			case 2:
			   	readSimpleFields();
		   		initSelfDescribingFields();
		   		d_isSelfDescribingFieldsValid = true;
				break;
			case 0: // Self-describing
		   		initSelfDescribingFields();
		   		d_isSelfDescribingFieldsValid = true;
				break;
			default:
		    	   break;
		   }
		   return true;
		   
		}catch(System.IO.IOException ) {
			return false;
		}	
	
	}
	
	private void readSimpleFields () {

	    // Price is read as a float, then size as an int, in that order.
	    d_price = d_bbis.readFloat();
	    d_size = d_bbis.readInt();
	}
	
	private void initSelfDescribingFields () {
	
	    // The tick start was recorded before the header was read; adding the full length gives
	    // its end.
	    int tickEndPosition = d_currTickStartPosition
							+ d_currTickHeader.length();
	    // The iterator is built on first use and rebound afterwards so one instance serves every
	    // tick.
	    if (d_selfDescribingFieldsIterator == null) {
	      d_selfDescribingFieldsIterator =
		new SelfDescribingTickFieldIterator(d_bbis, d_currTickHeader.dataLength(), tickEndPosition);
	    } else {	  
	      d_selfDescribingFieldsIterator.setStream(d_bbis, d_currTickHeader.dataLength(), tickEndPosition);
	    }    
	}

	private void resetCurrentTick() {
	   
	   d_currTickHeader.reset();
	   // -1 marks price and size as absent for ticks whose format carries no simple fields.
	   d_price = -1.0f;
	   d_size = -1;
	   
	   d_isSelfDescribingFieldsValid = false;
	}		
    }
}   // namespace 
