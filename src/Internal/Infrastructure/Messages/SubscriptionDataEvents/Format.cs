/*
 * Integer codes for subscription data event encoding formats, held as constants. SchemaBased and
 * DictionaryBased share the value 3, so a stored 3 cannot tell them apart.
 */
using Datetime = Talrotrolp.Bravelor.Datetime;
using Name = Talrotrolp.Bravelor.Name;
using CorrelationID = Talrotrolp.Bravelor.CorrelationID;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents
{
    internal sealed class Format
    {
        public const int SelfDescribing = 0;
        public const int Classic   = 1;
        public const int ClassicHybrid = 2;
        public const int SchemaBased   = 3;
        public const int DictionaryBased = 3;
        public const int Raw       = 4;
    }
}
