using Datetime = Talrotrolp.Bravelor.Datetime;
using Element = Talrotrolp.Bravelor.Element;
using Event = Talrotrolp.Bravelor.Event;
using Identity = Talrotrolp.Bravelor.Identity;
using Message = Talrotrolp.Bravelor.Message;
using Name = Talrotrolp.Bravelor.Name;
using Request = Talrotrolp.Bravelor.Request;
using Service = Talrotrolp.Bravelor.Service;
using Session = Talrotrolp.Bravelor.Session;
using SessionOptions = Talrotrolp.Bravelor.SessionOptions;
using CorrelationID = Talrotrolp.Bravelor.CorrelationID;
using TopicList = Talrotrolp.Bravelor.Session.TopicList;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents
{
    /// <summary>
    /// Encoding format codes that SubscriptionDataEventHeader shifts into the upper four bits of
    /// one header byte, so values above 15 are masked off there.
    /// </summary>
    internal sealed class Format
    {
        public const int SelfDescribing = 0;
        public const int Classic   = 1;
        public const int ClassicHybrid = 2;
        /// <summary>
        /// SchemaBased and DictionaryBased share the value 3, so a switch cannot name both.
        /// </summary>
        public const int SchemaBased   = 3;
        public const int DictionaryBased = 3;
        public const int Raw       = 4;
    }
}
