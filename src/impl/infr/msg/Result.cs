/*
 * A closed set of result codes, each a singleton that pairs an integer id with its name; the
 * private constructor keeps any other instance from being made. fromInt maps ids 0 to 13 back to
 * their singletons and every other integer to UNKNOWN_ERROR. toInt returns the id, so toInt
 * followed by fromInt gives back the same instance. Equality compares both id and name.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class Result
    {
        /// <summary>
        /// Each code's id matches its case in fromInt.
        /// </summary>
        public static readonly Result SUCCESS =
            new Result(0, "SUCCESS");
        public static readonly Result SERVICE_NOT_AVAILABLE =
            new Result(1, "SERVICE_NOT_AVAILABLE");
        public static readonly Result INVALID_SECURITY_KEY =
            new Result(2, "INVALID_SECURITY_KEY");
        public static readonly Result INVALID_TOPIC_STRING =
            new Result(3, "INVALID_TOPIC_STRING");
        public static readonly Result INVALID_OVERRIDES =
            new Result(4, "INVALID_OVERRIDES");
        public static readonly Result INVALID_UTS =
            new Result(5, "INVALID_UTS");
        public static readonly Result RT_LIMITS_REACHED =
            new Result(6, "RT_LIMITS_REACHED");
        public static readonly Result NOT_AUTHORIZED =
            new Result(7, "NOT_AUTHORIZED");
        public static readonly Result SERVICE_TIMEDOUT =
            new Result(8, "SERVICE_TIMEDOUT");
        public static readonly Result INVALID_SUBSCRIPTION =
            new Result(9, "INVALID_SUBSCRIPTION");
        public static readonly Result DELAYED_USER =
            new Result(10, "DELAYED_USER");
        public static readonly Result INTERNAL_ERROR =
            new Result(11, "INTERNAL_ERROR");
        public static readonly Result NOT_REALTIME_SECURITY =
            new Result(12, "NOT_REALTIME_SECURITY");
        public static readonly Result INVALID_REALTIME_FIELD =
            new Result(13, "INVALID_REALTIME_FIELD");

        /// <summary>
        /// int.MinValue lies outside 0 to 13, so it never collides with a defined code.
        /// </summary>
        public static readonly Result UNKNOWN_ERROR = 
            new Result(int.MinValue, "UNKNOWN_ERROR");

        private Result(int id, string name)
        {
            d_id = id;
            d_name = name;
        }

        /// <summary>
        /// Returns the name, so SERVICE_TIMEDOUT prints as "SERVICE_TIMEDOUT".
        /// </summary>
        public override String ToString()
        {
            return d_name;
        }

        public int toInt()
        {
            return d_id;
        }

        public static Result fromInt(int i) 
        {
            // fromInt(7) returns NOT_AUTHORIZED, while 14, -1 and int.MinValue all fall through to
            // UNKNOWN_ERROR.
            switch (i) {
                case 0:  
                    return SUCCESS;
                case 1:  
                    return SERVICE_NOT_AVAILABLE;
                case 2:  
                    return INVALID_SECURITY_KEY;
                case 3:  
                    return INVALID_TOPIC_STRING;
                case 4:  
                    return INVALID_OVERRIDES;
                case 5:  
                    return INVALID_UTS;
                case 6:  
                    return RT_LIMITS_REACHED;
                case 7:  
                    return NOT_AUTHORIZED;
                case 8:  
                    return SERVICE_TIMEDOUT;
                case 9:
                    return INVALID_SUBSCRIPTION;
                case 10:
                    return DELAYED_USER;
                case 11:
                    return INTERNAL_ERROR;
                case 12:
                    return NOT_REALTIME_SECURITY;
                case 13:
                    return INVALID_REALTIME_FIELD;
            }

            return UNKNOWN_ERROR;
        }

        public override bool Equals(Object obj)
        {
            // A null or non-Result argument makes rhs null, so the result is false.
            Result rhs = obj as Result;
            return rhs != null && d_id == rhs.d_id && d_name.Equals(rhs.d_name);
        }

        public override int GetHashCode()
        {
            // Equal results share id and name, so their hash codes match.
            return d_id.GetHashCode() + d_name.GetHashCode();
        }

        private int d_id;
        private string d_name;
    }
}
