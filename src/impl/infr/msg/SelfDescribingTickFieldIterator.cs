/*
 * Walks the fields of one tick in a byte stream, where each field begins with a header giving its
 * total length and data length. setStream records the starting position and advances to the first
 * field, and next moves on to the following field. Each move jumps from the recorded field start
 * by the header's length, so the next position does not depend on how many bytes the caller read.
 * The fieldValueAs methods read from the stream's current position, so the caller reads the
 * current field between calls to next. Iteration stops at the tick end or on any malformed header
 * or IOException.
 */
using System;
using  Talrotrolp.Bravelor.impl.infr.io;
using System.Text;

namespace Talrotrolp.Bravelor.impl.infr.msg
{    
    class SelfDescribingTickFieldIterator {
        /// <summary>
        /// Once false it stays false; only setStream can make the iterator valid again.
        /// </summary>
        private bool d_isValid;
        private ByteBufferInputStream d_bbis;
        private SelfDescribingTickFieldHeader d_currFieldHeader;
        private int d_tickLength;
        private int d_tickEndPosition;
        /// <summary>
        /// Start of the current field; advance adds the header length to it to reach the next
        /// field.
        /// </summary>
        private int d_currFieldStartPosition;
        
        public SelfDescribingTickFieldIterator(ByteBufferInputStream bbis,
						int tickLength, int tickEndPosition) {
		d_currFieldHeader = new SelfDescribingTickFieldHeader();
		setStream(bbis, tickLength, tickEndPosition);
        }
        
	public bool isValid() {
					
	   return d_isValid;
	}
	
	public virtual SelfDescribingTickFieldHeader fieldHeader() {
	   if (!d_isValid) {
	      return null;
	   }	
	   return d_currFieldHeader;
	}
        
	public virtual bool next() {
	   if (d_isValid) {
	      return d_isValid = advance();
	   }	      
	   return false;
	}
	
	public virtual void setStream(ByteBufferInputStream bbis, int tickLength, int tickEndPosition) {
	
	     d_bbis = bbis;
	     d_tickLength = tickLength;
	     d_tickEndPosition = tickEndPosition;
	     d_currFieldStartPosition = bbis.position();
	     // The header is reset before advance so the first skip uses the reset header's length,
	     // not the length of a field from an earlier tick.
	     d_currFieldHeader.reset();

	     d_isValid = advance();
	}
	
	private bool advance() {
	
	   try {
	       // Moves to the recorded start plus the current header's length, which is the next
	       // field's start.
	       d_bbis.skip(d_currFieldStartPosition, d_currFieldHeader.length());
		
	       // A position at or past the tick end means no fields remain.
	       if (d_bbis.position() >= d_tickEndPosition) {
		      return false;
		}
		
		d_currFieldStartPosition = d_bbis.position();
		d_currFieldHeader.reset();
		d_currFieldHeader.streamIn(d_bbis);  
		int dataLength = d_currFieldHeader.dataLength();
		
		// A negative data length, or one longer than the stream holds or than the whole tick,
		// marks the header as unusable and stops iteration.
		if (dataLength < 0) {
		       return false;
		}
	
		if (dataLength > d_bbis.available() || dataLength > d_tickLength) {
		
			return false;
	   	}			       
		return true;

	    }catch(System.IO.IOException )	{
		    return false;
	    }
		
	}
	
	public virtual char fieldValueAsChar() {
		return (char)d_bbis.readByte();
	}
	public virtual short fieldValueAsShort() {
                return d_bbis.readShort();
	}
	public virtual int fieldValueAsInt() {
	        return d_bbis.readInt();
	}
	public long fieldValueAsLong() {
		return d_bbis.readLong();
	}
	public virtual float fieldValueAsFloat() {
		return d_bbis.readFloat() ;
	}
	public virtual double fieldValueAsDouble() {
		return d_bbis.readDouble() ;
	}
	
	/// <summary>
	/// Reads the field's dataLength bytes, decodes them as UTF-8 and cuts at the first zero byte,
	/// so bytes 'A','B',0,0 give "AB"; an empty field gives "".
	/// </summary>
	public virtual string fieldValueAsString() {
		if (d_currFieldHeader.dataLength() > 0) {
			byte[] buffer = new byte[d_currFieldHeader.dataLength()];
			d_bbis.read(buffer);
	    		int nullTermPosition = 0;

			for (;nullTermPosition<buffer.Length; nullTermPosition++) {
		   	    if (buffer[nullTermPosition] == 0) {
				break;
		   	    }
			}
			
			string encodedString =  System.Text.Encoding.UTF8.GetString(buffer);
			return new String (encodedString.ToCharArray(), 0 , nullTermPosition);
		}
		return "";
	}
	  
	public virtual int fieldValueAsTime () {
	      return d_bbis.readInt();
	}

	public virtual bool fieldValueAsBoolean () {
	      return d_bbis.readByte() == 0 ? false : true;
	}

	/// <summary>
	/// Reads whole seconds as an int, then milliseconds and an offset in minutes as shorts; seconds
	/// 10 and milliseconds 500 give 10500 ms. The added constant is the DateTime tick count of
	/// 1970-01-01, and the offset is both added to the time and stored on the result.
	/// </summary>
	public Datetime fieldValueAsDatetimeTz () {

	    long millis = d_bbis.readInt()*1000L;
	    millis += d_bbis.readShort();
	    short offset = d_bbis.readShort();

	    DateTime time = new DateTime (millis * TimeSpan.TicksPerMillisecond + 621355968000000000L );
	    time = time.AddMinutes (offset);
	      
	    // Precision is set to milliseconds
	    Datetime datetime = new Datetime (time.Year, time.Month, time.Day,
		    				      time.Hour, time.Minute, time.Second, 
						      time.Millisecond);
	    datetime.TimezoneOffsetMinutes = offset;
	    return datetime;
	}
    }
}     // Namespace
