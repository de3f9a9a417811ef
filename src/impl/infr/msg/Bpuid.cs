/*
 * Decodes and encodes a user identity carried in a raw option of type 13: a numeric user id (U), a
 * numeric customer id (A), a seat type (P), and optional names (NU, NA, NS) and a device address
 * (DA). load reads either the 8-byte packed legacy form or the text form, which is an 8-byte
 * header followed by comma-separated KEY=value fragments. Each fragment goes to a parse helper
 * that fills the fields of one new instance. streamOut writes the same header and text layout that
 * load reads. An instance is valid when it holds at least one of the two ids.
 */
using System;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    using Talrotrolp.Bravelor.impl.infr.msg.options;
    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.util;
    using System.Text;


    internal class Bpuid
    {
        /// <summary>
        /// Used by the parse helpers and load; parse failures are logged only at Verbose level
        /// before the caller sees false or null.
        /// </summary>
        private static readonly Logger s_logger = 
            Logger.getLogger("bravelor.Bpuid");

        /// <summary>
        /// load treats option data of exactly this many bytes as the legacy packed form.
        /// </summary>
        public const int BPUID_V1_SIZE = 8;
        public const int BPUID_V2_BPUID_LEN_SIZE = 4;
        public const int BPUID_V2_SIGNATURE_LEN_SIZE = 4;
        /// <summary>
        /// The text form starts with a 4-byte text length and a 4-byte signature length, so the
        /// text begins at byte offset 8.
        /// </summary>
        public const int BPUID_V2_HEADER_SIZE = 
            BPUID_V2_BPUID_LEN_SIZE + BPUID_V2_SIGNATURE_LEN_SIZE;

        public const string US_ASCII = "US-ASCII";
        /// <summary>
        /// load splits the text on this character, while streamOut writes a literal comma, so the
        /// two must stay equal.
        /// </summary>
        public const char DELIMITER = ',';

        /// <summary>
        /// These numbers are the values accepted in a P fragment and the values produced from the
        /// top bits of the legacy form; seatType() returns them as int.
        /// </summary>
        public enum SeatType
        {
            INVALID_SEAT = -1, 
            BPS = 0, 
            NONBPS = 1
        }

        // Data Attributes:
        private int? d_uuid;            // UUID = Universal User ID field
        /// <summary>
        /// Both ids are nullable: text without a U or A fragment leaves that id null, and isValid
        /// needs at least one of them set.
        /// </summary>
        private int? d_guid;            // GUID = Global User/Customer ID field
        private SeatType d_seatType;    // SEAT = Seat Unit/User Type: 
                                        // BPS=0 (default), NONBPS=1
        private String d_userName;
        private String d_appName;
        private String d_serviceName;
        private String d_deviceAddress;

        /// <summary>
        /// Starts with both ids null and INVALID_SEAT, so the instance is invalid until an id is
        /// filled; load replaces INVALID_SEAT with BPS when no P fragment appeared.
        /// </summary>
        public Bpuid()
        {
            d_seatType = SeatType.INVALID_SEAT;
        }

        /// <summary>
        /// Stores the values as given, with no checks; null for both ids gives an instance that
        /// isValid rejects and that ToString prints as Invalid.
        /// </summary>
        public Bpuid(int? uuid, int? guid, SeatType seatType, String userName,
                 String appName, String serviceName,
                 String deviceAddress) 
        {
            d_uuid = uuid;
            d_guid = guid;
            d_seatType = seatType;
            d_userName = userName;
            d_appName = appName;
            d_serviceName = serviceName;
            d_deviceAddress = deviceAddress;
        }

        // INSTANCE HELPER FUNCTIONS

        private bool parseUuid(String str) 
        {
            // parseBpuidSection returns null unless the fragment starts with U=, and Int32.Parse
            // throws ArgumentNullException on null, so a bad prefix lands in the first catch. An
            // empty value such as U= throws FormatException, and a number beyond the int range
            // throws OverflowException; each case returns false.
            String value = parseBpuidSection(str, "U");
            try 
            {
                d_uuid = Int32.Parse(value);
            }
            catch (ArgumentNullException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing UUID " + str, e);
                return false;
            }
            catch (FormatException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing UUID " + str, e);
                return false;
            }
            catch (OverflowException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing UUID " + str, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as parseUuid, applied to the A= fragment: A=45 sets the field to 45 and
        /// returns true.
        /// </summary>
        private bool parseGuid(String str) 
        {
            String value = parseBpuidSection(str, "A");
            try 
            {
                d_guid = Int32.Parse(value);
            }
            catch (ArgumentNullException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing GUID " + str, e);
                return false;
            }
            catch (FormatException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing GUID " + str, e);
                return false;
            }
            catch (OverflowException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                    "Exception in parsing GUID " + str, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only -1, 0 and 1 are accepted; any other in-range number, such as P=2, returns false
        /// without logging and leaves the field unchanged.
        /// </summary>
        private bool parseSeatType(String str) 
        {
            String value = parseBpuidSection(str, "P");
            try 
            {
                int seatType = Int32.Parse(value);
                switch (seatType)
                {
                    case -1:
                        d_seatType = SeatType.INVALID_SEAT;
                        break;
                    case 0:
                        d_seatType = SeatType.BPS;
                        break;
                    case 1:
                        d_seatType = SeatType.NONBPS;
                        break;
                    default:
                        return false;
                }
            }
            catch (ArgumentNullException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                        "Exception in parsing SeatType " + str, e);
                return false;
            }
            catch (FormatException e) 
            {
                s_logger.log(TraceLevel.Verbose,
                        "Exception in parsing SeatType " + str, e);
                return false;
            }
            catch (OverflowException e) {
                s_logger.log(TraceLevel.Verbose,
                        "Exception in parsing SeatType " + str, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each name helper stores the result of parseBpuidSection before testing it, so a rejected
        /// fragment such as NU= leaves an empty string in the field. load then discards the whole
        /// instance.
        /// </summary>
        private bool parseUserName(String str) 
        {
            d_userName = parseBpuidSection(str, "NU");
            return null != d_userName && !d_userName.Equals("");
        }

        private bool parseAppName(String str) 
        {
            d_appName = parseBpuidSection(str, "NA");
            return null != d_appName && !d_appName.Equals("");
        }

        private bool parseServiceName(String str) 
        {
            d_serviceName = parseBpuidSection(str, "NS");
            return null != d_serviceName && !d_serviceName.Equals("");
        }

        private bool parseDeviceAddress(String str) 
        {
            d_deviceAddress = parseBpuidSection(str, "DA");
            return null != d_deviceAddress && !d_deviceAddress.Equals("");
        }

        /// <summary>
        /// Strips the KEY= prefix and returns the rest, which may be empty; it returns null when
        /// the fragment does not start with exactly that prefix. Example: ("NS=svc", "NS") gives
        /// "svc", and ("NSX=1", "NS") gives null.
        /// </summary>
        private static String parseBpuidSection(String str, String sectionString) 
        {
            String prefix = sectionString + '=';
            if (!str.StartsWith(prefix))
                return null;
            return str.Substring(prefix.Length);
        }

        // CLASS METHODS
        private static Bpuid loadLegacyBpuid(ByteBuffer str) 
        {
            // Unpacks one 64-bit value: the low 32 bits are the user id, the next 30 bits the
            // customer id, and the top 2 bits the seat type.
            Bpuid bpuid = new Bpuid();
            // 'streamIn' operator
            long rawBpuid = str.getLong();
            // The low 32 bits are cast straight to int, so a value of 0x80000000 or more comes out
            // negative.
            bpuid.d_uuid  = (int)(rawBpuid & 4294967295L);
            // Shifting first and then masking to 30 bits drops the two seat bits.
            bpuid.d_guid  = (int)(rawBpuid >> 32 & 1073741823L);
            // Right-shifting a signed long copies the sign bit, so top bits 00 and 01 give 0 and
            // 1, and 11 gives -1 (INVALID_SEAT).
            bpuid.d_seatType = (SeatType)(int)(rawBpuid >> 62);
            return bpuid.isValid() ? bpuid : null;
        }

        /// <summary>
        /// Returns null when the option has no data, when the declared text length does not fit the
        /// data, when a recognised fragment fails to parse, or when neither id is present. Example:
        /// the text U=123,A=45,NU=bob gives uuid 123, guid 45, user name bob and seat type BPS,
        /// since no P fragment was given.
        /// </summary>
        public static Bpuid load(RawOption rawOption) 
        {
            Trace.Assert(rawOption != null);
            Trace.Assert(rawOption.type() == 13);

            byte[] data = rawOption.data();
            if (null == data) 
            {
                return null;
            }

            ByteBuffer buffer = ByteBuffer.wrap(data); 
            // Data of exactly 8 bytes always takes the legacy path, even though it could also be
            // read as a header with empty text.
            if (data.Length == BPUID_V1_SIZE) 
            {
                return loadLegacyBpuid(buffer);
            }

            // This only advances past the first header field; the text is later decoded from data
            // at an absolute offset, not from the buffer position.
            int bpuidLength = buffer.getInt();

            // ignoring the 'signatureLength' definition and focusing on 'bpuidLength'
            Bpuid bpuid = new Bpuid();
            String str = null;
            try {
                ASCIIEncoding ascii = new ASCIIEncoding();
                // Decodes bpuidLength bytes after the 8-byte header. A negative length, or one
                // that runs past the data, throws ArgumentOutOfRangeException and load returns
                // null. For 20 bytes of data, lengths 0 to 12 are accepted.
                str = ascii.GetString(data, BPUID_V2_HEADER_SIZE, bpuidLength);
            }
            catch (ArgumentOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose,
                    "Exception Bpuid " + str, e);
                return null;
            }

            // bRoundtrip holds the result of the last parse helper that ran; bDefaultSeatType
            // records whether any P fragment appeared.
            bool bRoundtrip = false;
            bool bDefaultSeatType = true;

            string[] fragments = str.Split(DELIMITER);
            foreach (string s in fragments)
            {
                // Fragments shorter than two characters are skipped without affecting the result.
                // This includes the single empty fragment that empty text splits into.
                if (s.Length < 2) continue;

                // A fragment whose leading letters match no case leaves bRoundtrip at its previous
                // value. It is therefore accepted only after an earlier fragment parsed
                // successfully.
                switch (s[0])
                {
                    case 'U':
                        bRoundtrip = bpuid.parseUuid(s);
                        break;
                    case 'A':
                        bRoundtrip = bpuid.parseGuid(s);
                        break;
                    case 'P':
                        bRoundtrip = bpuid.parseSeatType(s);
                        bDefaultSeatType = false;
                        break;
                    case 'N':
                        // A bare two-letter key such as NU, or an unknown second letter, calls no
                        // helper; longer fragments still need = as their third character to pass
                        // the prefix check.
                        if (s.Length > 2)
                        {
                            if (s[1] == 'U')
                                bRoundtrip = bpuid.parseUserName(s);
                            else if (s[1] == 'A')
                                bRoundtrip = bpuid.parseAppName(s);
                            else if (s[1] == 'S')
                                bRoundtrip = bpuid.parseServiceName(s);
                        }
                        break;
                    case 'D':
                        if (s.Length > 2 && s[1] == 'A')
                            bRoundtrip = bpuid.parseDeviceAddress(s);
                        break;
                }
                // The first failing helper ends the parse, so a later valid fragment cannot rescue
                // the instance.
                if (!bRoundtrip)
                {
                    return null;
                }
            }

            // Text with only names or a seat type, such as P=0,NU=bob, gets through the loop but
            // is dropped here because neither id was set.
            if (!bpuid.isValid())
            {
                return null;
            }

            // Replaces the INVALID_SEAT set by the constructor, so text without a P fragment
            // reports seatType() 0.
            if (bDefaultSeatType)
            {
                bpuid.d_seatType = Bpuid.SeatType.BPS;
            }
            return bpuid;
        }

        // ACCESSORS

        public int? uuid() 
        {
            return d_uuid;
        }

        public int? guid() 
        {
            return d_guid;
        }

        /// <summary>
        /// Returns the enum's numeric value, which is -1, 0 or 1 for the named members.
        /// </summary>
        public int seatType() 
        {
            return (int)d_seatType;
        }

        /// <summary>
        /// Only the two ids count; the names and the seat type play no part.
        /// </summary>
        public bool isValid() 
        {
            return d_uuid.HasValue || d_guid.HasValue;
        }

        public String userName() 
        {
            return d_userName;
        }

        public String appName() 
        {
            return d_appName;
        }

        public String serviceName() 
        {
            return d_serviceName;
        }

        public String deviceAddress() 
        {
            return d_deviceAddress;
        }

        /// <summary>
        /// Unlike streamOut, this keeps U when it is 0 and writes Invalid instead of empty text.
        /// Example: uuid 7, no guid, seat BPS and user x give U=7,P=0,NU=x.
        /// </summary>
        public override String ToString() 
        {
            StringBuilder sbuf = new StringBuilder();
            if (!isValid())
            {
                sbuf.Append("Invalid");
                return sbuf.ToString();
            }

            if (d_uuid.HasValue)
            {
                sbuf.Append("U=").Append(d_uuid);
                if (d_guid.HasValue)
                {
                    sbuf.Append(",A=").Append(d_guid);
                }
            }
            else
            {
                sbuf.Append("A=").Append(d_guid);
            }

            sbuf.Append(",P=").Append((int)d_seatType);
            if (d_userName != null)
            {
                sbuf.Append(",NU=").Append(d_userName);
            }
            if (d_appName != null)
            {
                sbuf.Append(",NA=").Append(d_appName);
            }
            if (d_serviceName != null)
            {
                sbuf.Append(",NS=").Append(d_serviceName);
            }
            if (d_deviceAddress != null)
            {
                sbuf.Append(",DA=").Append(d_deviceAddress);
            }

            return sbuf.ToString();
        }

        /// <summary>
        /// Writes the header and then the text that load parses. When outBuf is null, a buffer of
        /// exactly the text length plus 8 is allocated; otherwise the caller's buffer must have
        /// room. Example: uuid 7, guid 45 and seat 0 give the 12 characters U=7,A=45,P=0, after a
        /// length field of 12 and a zero signature length.
        /// </summary>
        public ByteBuffer streamOut(ByteBuffer outBuf) 
        {

            StringBuilder sbuf = new StringBuilder();
            // An invalid instance yields empty text, so only a header with a zero length is
            // written.
            if (isValid())
            {
                // A user id of 0 is left out, so load reads such output back with the user id
                // null.
                if (d_uuid.HasValue && d_uuid != 0)
                {
                    sbuf.Append("U=");
                    sbuf.Append(d_uuid);
                    sbuf.Append(",");
                }

                // A is written only when a customer id is present.
                if (d_guid.HasValue)
                {
                    sbuf.Append("A=");
                    sbuf.Append(d_guid);
                    sbuf.Append(",");
                }

                sbuf.Append("P=");
                sbuf.Append((int)d_seatType);

                if (d_userName != null)
                {
                    sbuf.Append(",NU=");
                    sbuf.Append(d_userName);
                }

                if (d_appName != null)
                {
                    sbuf.Append(",NA=");
                    sbuf.Append(d_appName);
                }

                if (d_serviceName != null)
                {
                    sbuf.Append(",NS=");
                    sbuf.Append(d_serviceName);
                }

                if (d_deviceAddress != null)
                {
                    sbuf.Append(",DA=");
                    sbuf.Append(d_deviceAddress);
                }
            }
            if (outBuf == null)
            {
              outBuf = ByteBuffer.allocate(sbuf.Length + BPUID_V2_HEADER_SIZE);
            }

            // Written as the signature length; putInt widens the short, so the header stays two
            // 4-byte ints.
            short reason = 0;

            // The length field is the character count of the text, taken before encoding.
            outBuf.putInt(sbuf.Length);
            outBuf.putInt(reason);
            try 
            {
                outBuf.put(
                    System.Text.Encoding.ASCII.GetBytes(sbuf.ToString()));
            }
            catch (Exception) 
            {
                // On failure, reset is called on outBuf and the same buffer is still returned; no
                // error reaches the caller.
                outBuf.reset();
            }          
            return outBuf;
        }
    }
}
