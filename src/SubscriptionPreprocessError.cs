/*
 * Immutable record of one subscription rejected during preprocessing: its correlation ID,
 * subscription string, error code and description, all set once in the constructor.
 */
namespace Talrotrolp.Bravelor
{
    public class SubscriptionPreprocessError
    {
        /// <summary>
        /// Members take the implicit values 0 and 1 in declaration order.
        /// </summary>
        public enum ErrorCode : int
        {
            InvalidSubscriptionString,
            CorrelationIdError
        }

        public SubscriptionPreprocessError(CorrelationID correlationId, string subscriptionString, ErrorCode code, string description)
        {
            CorrelationId = correlationId;
            SubscriptionString = subscriptionString;
            Code = code;
            Description = description;
        }

        public CorrelationID CorrelationId { get; }

        public string SubscriptionString { get;  }

        public ErrorCode Code { get; }

        public string Description { get; }

        public override string ToString()
        {
            // Doubled braces print literally, giving e.g. {CorrelationId: {id},
            // SubscriptionString: s, Code: CorrelationIdError, Description: d}.
            return
                $"{{CorrelationId: {{{CorrelationId}}}" +
                $", SubscriptionString: {SubscriptionString}" +
                $", Code: {Code}" +
                $", Description: {Description}}}";
        }
    }
}
