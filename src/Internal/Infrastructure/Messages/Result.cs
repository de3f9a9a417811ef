/*
 * Defines a fixed set of result values, each pairing an integer id with a name, so that an integer
 * result in a message can be turned into a named value and back. The constructor is private, so
 * the fifteen static fields are the only instances. fromInt picks one by id and toInt returns the
 * id. Equality and hashing both use the id and the name.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class Result : IEquatable<Result>
    {
        /// <summary>
        /// Ids 0 through 13 run without gaps and match the cases in fromInt one to one.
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
        /// int.MinValue lies outside 0 to 13. fromInt(int.MinValue) hits the default case and
        /// returns UNKNOWN_ERROR again, so this value also survives a round trip.
        /// </summary>
        public static readonly Result UNKNOWN_ERROR =
                new Result(int.MinValue, "UNKNOWN_ERROR");

        private readonly int d_id;
        private readonly string d_name;

        private Result(int id, string name)
        {
            d_id = id;
            d_name = name;
        }

        public override string ToString()
        {
            // Returns the bare name, for example "NOT_AUTHORIZED", which is what String.Format
            // prints in ResultCode.ToString.
            return d_name;
        }

        public int toInt()
        {
            return d_id;
        }

        public static Result fromInt(int i)
        {
            // Any id outside 0 to 13, such as 42 or -1, maps to UNKNOWN_ERROR. Its toInt then
            // gives int.MinValue, so the original number is not kept.
            switch (i)
            {
                case 0: return Result.SUCCESS;
                case 1: return Result.SERVICE_NOT_AVAILABLE;
                case 2: return Result.INVALID_SECURITY_KEY;
                case 3: return Result.INVALID_TOPIC_STRING;
                case 4: return Result.INVALID_OVERRIDES;
                case 5: return Result.INVALID_UTS;
                case 6: return Result.RT_LIMITS_REACHED;
                case 7: return Result.NOT_AUTHORIZED;
                case 8: return Result.SERVICE_TIMEDOUT;
                case 9: return Result.INVALID_SUBSCRIPTION;
                case 10: return Result.DELAYED_USER;
                case 11: return Result.INTERNAL_ERROR;
                case 12: return Result.NOT_REALTIME_SECURITY;
                case 13: return Result.INVALID_REALTIME_FIELD;
                default: return Result.UNKNOWN_ERROR;
            }
        }

        public override bool Equals(Object obj)
        {
            return ObjectEx.EqualsClass(this, obj);
        }

        public bool Equals(Result that)
        {
            // Returns false for a null argument. Both id and name must match.
            return that != null &&
                d_id == that.d_id &&
                d_name == that.d_name;
        }

        public override int GetHashCode()
        {
            // Combines the id and the name, the same fields Equals compares, so equal instances
            // get equal hashes.
            return (int)HashCode<Result>
                .Hash(d_id)
                .Hash(d_name);
        }
    }
}
