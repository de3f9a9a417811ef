/*
 * Holds an identity made of a numeric uuid and guid, a seat type and optional user, application,
 * service and device-address names, and converts it to and from the bytes of a BPUID option. load
 * reads one of two forms. The first is an 8-byte legacy form that packs all three numbers into one
 * 64-bit value. The second is an 8-byte header whose first Int32 gives the length of a UTF-8 text
 * such as "U=12,A=7,P=0,NA=app" that follows the header. Each comma-separated token goes by its
 * leading letters to a private parse method, which fills one field of the instance being built.
 * streamOut writes the same text form behind a header whose signature length is 0, and ToString,
 * Equals and GetHashCode work from the same fields.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using Logging;
    using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
    
    #nullable enable
    internal class Bpuid
    {
        /// <summary>
        /// Used at Verbose level to record the tokens and payloads that fail to parse.
        /// </summary>
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("Bpuid");

        /// <summary>
        /// These numeric values are what the P= token carries, and what the top two bits of the
        /// legacy 64-bit value are cast to.
        /// </summary>
        public enum SeatType
        {
            INVALID_SEAT = -1,
            BPS = 0,
            NONBPS = 1
        }

        /// <summary>
        /// A payload of exactly this many bytes is read as the legacy packed 64-bit form rather
        /// than as a header plus text.
        /// </summary>
        public const int BPUID_V1_SIZE = 8;

        public const int BPUID_V2_BPUID_LEN_SIZE = 4;

        public const int BPUID_V2_SIGNATURE_LEN_SIZE = 4;

        /// <summary>
        /// Sum of the two 4-byte length fields above; the UTF-8 text starts at this byte offset in
        /// both load and streamOut.
        /// </summary>
        public const int BPUID_V2_HEADER_SIZE = 8;

        /// <summary>
        /// Separates tokens when parsing; ToString and streamOut write the same comma between
        /// tokens.
        /// </summary>
        public const Char DELIMITER = ',';

        /// <summary>
        /// A null uuid or guid means the value was never set; isValid needs at least one of the
        /// two.
        /// </summary>
        private Int32? d_uuid;
        private Int32? d_guid;
        private SeatType d_seatType;
        private String? d_userName;
        private String? d_appName;
        private String? d_serviceName;
        private String? d_deviceAddress;

        /// <summary>
        /// Both ids start null, so a fresh instance is invalid until an id is filled in.
        /// </summary>
        public Bpuid()
        {
            d_seatType = SeatType.INVALID_SEAT;
        }

        public Bpuid(Int32? uuid, Int32? guid, SeatType seatType,
                     String? userName, String? appName,
                     String? serviceName, String? deviceAddress)
        {
            d_uuid = uuid;
            d_guid = guid;
            d_seatType = seatType;
            d_userName = userName;
            d_appName = appName;
            d_serviceName = serviceName;
            d_deviceAddress = deviceAddress;
        }

        /// <summary>
        /// Parses a "U=&lt;int&gt;" token with the invariant culture. A token such as "UX=5" lacks
        /// the "U=" prefix, so parseBpuidSection returns null and Int32.Parse throws
        /// ArgumentNullException. That case, like bad digits or overflow, yields false.
        /// </summary>
        private bool parseUuid(String str)
        {
            var s = parseBpuidSection(str, "U");
            try
            {
                d_uuid = Int32.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException e)
            {
                Logger.Verbose("Exception in parsing UUID {0}", str, e);
                return false;
            }
            catch (FormatException e)
            {
                Logger.Verbose("Exception in parsing UUID {0}", str, e);
                return false;
            }
            catch (OverflowException e)
            {
                Logger.Verbose("Exception in parsing UUID {0}", str, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as parseUuid for the "A=" token, filling d_guid instead.
        /// </summary>
        private bool parseGuid(String str)
        {
            var s = parseBpuidSection(str, "A");
            try
            {
                d_guid = Int32.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException e)
            {
                Logger.Verbose("Exception in parsing GUID {0}", str, e);
                return false;
            }
            catch (FormatException e)
            {
                Logger.Verbose("Exception in parsing GUID {0}", str, e);
                return false;
            }
            catch (OverflowException e)
            {
                Logger.Verbose("Exception in parsing GUID {0}", str, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only -1, 0 or 1 after "P=". Any other integer, such as "P=2", returns false
        /// without logging, and non-numeric text fails as in parseUuid.
        /// </summary>
        private bool parseSeatType(String str)
        {
            var s = parseBpuidSection(str, "P");
            try
            {
                switch (Int32.Parse(s, System.Globalization.CultureInfo.InvariantCulture))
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
                Logger.Verbose("Exception in parsing SeatType {0}", str, e);
                return false;
            }
            catch (FormatException e)
            {
                Logger.Verbose("Exception in parsing SeatType {0}", str, e);
                return false;
            }
            catch (OverflowException e)
            {
                Logger.Verbose("Exception in parsing SeatType {0}", str, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores whatever follows "NU=" and fails when it is missing or empty, for example "NU="
        /// alone; the field is assigned even when the result is false.
        /// </summary>
        private bool parseUserName(String str)
        {
            d_userName = parseBpuidSection(str, "NU");
            return !String.IsNullOrEmpty(d_userName);
        }

        private bool parseAppName(String str)
        {
            d_appName = parseBpuidSection(str, "NA");
            return !String.IsNullOrEmpty(d_appName);
        }

        private bool parseServiceName(String str)
        {
            d_serviceName = parseBpuidSection(str, "NS");
            return !String.IsNullOrEmpty(d_serviceName);
        }

        /// <summary>
        /// Same rule as parseUserName, applied to the "DA=" prefix.
        /// </summary>
        private bool parseDeviceAddress(String str)
        {
            d_deviceAddress = parseBpuidSection(str, "DA");
            return !String.IsNullOrEmpty(d_deviceAddress);
        }

        /// <summary>
        /// Returns the text after "&lt;section&gt;=" when the token starts with it, otherwise null;
        /// for example ("NA=app", "NA") gives "app".
        /// </summary>
        private static String? parseBpuidSection(String str, String sectionString)
        {
            var fullString = sectionString + "=";
            if (!str.StartsWith(fullString))
            {
                return null;
            }

            return str.Substring(fullString.Length);
        }

        /// <summary>
        /// Unpacks the legacy 64-bit value: the low 32 bits become the uuid, the next 30 bits the
        /// guid, and the top two bits the seat type.
        /// </summary>
        private static Bpuid? loadLegacyBpuid(ByteBuffer str)
        {
            var bpuid = new Bpuid();
            var authInfo = str.GetLong();
            bpuid.d_uuid = (Int32)(authInfo & 0xffffffff);
            bpuid.d_guid = (Int32)((authInfo >> 32) & 0x3fffffff);
            // The shift is on a signed long, so the top bits are sign-extended: 00 gives BPS, 01
            // gives NONBPS and 11 gives -1, INVALID_SEAT.
            bpuid.d_seatType = (SeatType)((Int32)(authInfo >> 62));

            if (!bpuid.isValid())
            {
                return null;
            }

            return bpuid;
        }

        /// <summary>
        /// Returns null when the payload is absent, when its declared text length does not fit the
        /// array, when any recognised token fails to parse, or when neither id is present.
        /// </summary>
        public static Bpuid? load(RawOption rawOption)
        {
            // Callers must pass a non-null option whose type is BPUID.
            Trace.Assert(rawOption != null);
            Trace.Assert(rawOption.type() == OptionType.BPUID);

            var data = rawOption.data();
            if (data == null) {
                return null;
            }

            var str = ByteBuffer.Wrap(data);
            // Exactly 8 bytes means the legacy packed form; any other length is read as a header
            // plus text.
            if (data.Length == BPUID_V1_SIZE)
            {
                return loadLegacyBpuid(str);
            }

            // The first header Int32 is the byte length of the text; the signature length in the
            // second Int32 is never read.
            var bpuidSize = str.GetInt();

            var bpuid = new Bpuid();
            String? sbpuid = null;

            bool ok;

            try
            {
                // A negative length, or one that runs past the array (for example length 16 in a
                // 20-byte array, since 8 + 16 > 20), throws ArgumentOutOfRangeException and the
                // result is null.
                sbpuid = System.Text.Encoding.UTF8.GetString(data, BPUID_V2_HEADER_SIZE, bpuidSize);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.Verbose("Exception Bpuid {0}", sbpuid, e);
                return null;
            }

            // Strips trailing NUL bytes, so zero padding after the text does not end up in the
            // last token's value.
            sbpuid = sbpuid.TrimEnd('\0');
            // ok is not reset for each token. A token with an unrecognised first letter keeps the
            // previous result, as does an 'N' or 'D' token that is only two characters long or has
            // an unknown second letter. Such a token therefore passes after a good token but
            // causes a null result when it comes first.
            ok = false;
            // Records whether a P= token appeared, so a missing seat type can default to BPS at
            // the end.
            var seatTypeNotSpecified = true;

            foreach (var token in sbpuid.Split(DELIMITER))
            {
                // Empty tokens from consecutive or trailing commas, and single characters, are
                // skipped and leave ok unchanged.
                if (token.Length < 2)
                {
                    continue;
                }

                switch (token[0])
                {
                    case 'U':
                        ok = bpuid.parseUuid(token);
                        break;
                    case 'A':
                        ok = bpuid.parseGuid(token);
                        break;
                    case 'P':
                        ok = bpuid.parseSeatType(token);
                        seatTypeNotSpecified = false;
                        break;
                    case 'N':
                        if (token.Length > 2)
                        {
                            switch (token[1])
                            {
                                case 'U':
                                    ok = bpuid.parseUserName(token);
                                    break;
                                case 'A':
                                    ok = bpuid.parseAppName(token);
                                    break;
                                case 'S':
                                    ok = bpuid.parseServiceName(token);
                                    break;
                            }
                        }

                        break;
                    case 'D':
                        if (token.Length > 2)
                        {
                            switch (token[1])
                            {
                                case 'A':
                                    ok = bpuid.parseDeviceAddress(token);
                                    break;
                            }
                        }

                        break;
                }

                // The first failing token ends the whole load; later tokens are not examined.
                if (!ok)
                {
                    return null;
                }
            }

            if (!bpuid.isValid())
            {
                return null;
            }

            // The default is applied only after the validity check; for example "U=12,NA=app"
            // loads with uuid 12, seat type BPS (0) and app name "app".
            if (seatTypeNotSpecified)
            {
                bpuid.d_seatType = SeatType.BPS;
            }
            
            return bpuid; 
        }

        public Int32? uuid()
        {
            return d_uuid;
        }

        public Int32? guid()
        {
            return d_guid;
        }

        /// <summary>
        /// Returns the enum's integer value, which is -1 for INVALID_SEAT.
        /// </summary>
        public Int32 seatType()
        {
            return (Int32)d_seatType;
        }

        /// <summary>
        /// Only the ids count; names and seat type have no effect on validity.
        /// </summary>
        public bool isValid()
        {
            return d_uuid != null || d_guid != null;
        }

        public String? userName()
        {
            return d_userName;
        }

        public String? appName()
        {
            return d_appName;
        }

        public String? serviceName()
        {
            return d_serviceName;
        }

        public String? deviceAddress()
        {
            return d_deviceAddress;
        }

        /// <summary>
        /// Writes U first with A after it, or A alone when uuid is null; P is always written, and
        /// names only when non-null. For example, uuid 12 with no guid, BPS and app name "app"
        /// gives "U=12,P=0,NA=app".
        /// </summary>
        public override string ToString()
        {
            var sBuffer = new StringBuilder();
            
            if (!isValid())
            {
                sBuffer.Append("Invalid");
                return sBuffer.ToString();
            }

            if (d_uuid != null)
            {
                sBuffer.Append("U=").Append(d_uuid);

                if (d_guid != null)
                {
                    sBuffer.Append(",A=").Append(d_guid);
                }
            }
            else
            {
                sBuffer.Append("A=").Append(d_guid);
            }

            sBuffer.Append(",P=").Append((Int32)d_seatType);

            if (d_userName != null)
            {
                sBuffer.Append(",NU=").Append(d_userName);
            }

            if (d_appName != null)
            {
                sBuffer.Append(",NA=").Append(d_appName);
            }

            if (d_serviceName != null)
            {
                sBuffer.Append(",NS=").Append(d_serviceName);
            }

            if (d_deviceAddress != null)
            {
                sBuffer.Append(",DA=").Append(d_deviceAddress);
            }
            
            return sBuffer.ToString();
        }


        /// <summary>
        /// Writes the 4-byte text length, a 4-byte signature length of 0, then the UTF-8 text,
        /// which load reads back from offset 8. When outBuf is null, a buffer of exactly text
        /// length + 8 bytes is allocated.
        /// </summary>
        public ByteBuffer? streamOut(ByteBuffer? outBuf)
        {
            var sBuffer = new StringBuilder();

            if (isValid())
            {
                // A uuid of 0 is left out of the text, so it reads back through load as null.
                if (d_uuid != null && d_uuid != 0)
                {
                    sBuffer.Append("U=");
                    sBuffer.Append(d_uuid);
                    // The comma after U and A is always followed by the P token, so the text never
                    // ends with a stray delimiter.
                    sBuffer.Append(",");
                }

                if (d_guid != null)
                {
                    sBuffer.Append("A=");
                    sBuffer.Append(d_guid);
                    sBuffer.Append(",");
                }

                sBuffer.Append("P=");
                sBuffer.Append((Int32) d_seatType);

                if (d_userName != null)
                {
                    sBuffer.Append(",NU=");
                    sBuffer.Append(d_userName);
                }

                if (d_appName != null)
                {
                    sBuffer.Append(",NA=");
                    sBuffer.Append(d_appName);
                }

                if (d_serviceName != null)
                {
                    sBuffer.Append(",NS=");
                    sBuffer.Append(d_serviceName);
                }

                if (d_deviceAddress != null)
                {
                    sBuffer.Append(",DA=");
                    sBuffer.Append(d_deviceAddress);
                }
            }

            // An invalid instance produces empty text, so only the 8 header bytes are written.
            var bytes = System.Text.Encoding.UTF8.GetBytes(sBuffer.ToString());

            if (outBuf == null)
            {
                outBuf = ByteBuffer.Allocate(bytes.Length + BPUID_V2_HEADER_SIZE);
            }

            outBuf.PutInt(bytes.Length);
            outBuf.PutInt(0);
            // Any exception from Put is caught; Reset is called on the buffer and the buffer is
            // still returned.
            try
            {
                outBuf.Put(bytes);
            }
            catch (Exception)
            {
                outBuf.Reset();
            }

            return outBuf;
        }

        /// <summary>
        /// Reference identity is checked first; otherwise all seven fields must match, with strings
        /// compared by value.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (!(obj is Bpuid that))
            {
                return false;
            }

            return d_appName == that.d_appName
                && d_deviceAddress == that.d_deviceAddress
                && d_guid == that.d_guid
                && d_seatType == that.d_seatType
                && d_serviceName == that.d_serviceName
                && d_userName == that.d_userName
                && d_uuid == that.d_uuid;
        }

        /// <summary>
        /// Hashes the ToString text, so equal instances hash alike; every invalid instance renders
        /// "Invalid" and shares one hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCodeInvariant();
        }
    }
}
