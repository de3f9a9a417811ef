/*
 * Writes messages, correlation ids, events and subscription lists as Info-level text to a
 * SecureLogger, and every static helper does nothing when the logger is null. Subscription events
 * are logged through a dispatcher. While the registry counts at least one subscription with secure
 * logging, logSubscriptionEvent lazily creates and starts that dispatcher and queues a job. The
 * job walks the event's messages, finds each message's registry entry by correlation id and logs
 * the message with the logger of that entry's service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Talrotrolp.Bravelor.impl
{
    using System.Diagnostics;
    using Talrotrolp.Bravelor.impl.intf;
    using Talrotrolp.Bravelor.impl.infr.util;

    class SecureLoggingHelper
    {
        SubscriptionRegistry d_subscriptionRegistry;
        /// <summary>
        /// Null until the first qualifying event; if construction throws IOException it stays null
        /// and the next event tries again.
        /// </summary>
        EventDispatcherImpl d_secureLoggingDispatcher = null;

        public SecureLoggingHelper(SubscriptionRegistry registry)
        {
            d_subscriptionRegistry = registry;
        }

        public void logSubscriptionEvent(EventImpl eventObj)
        {
            // Checking the count first means no dispatcher is created or started while no
            // subscription asks for secure logging.
            if(0 < d_subscriptionRegistry.subCountWithSecureLog())
            {
                if(null == d_secureLoggingDispatcher) {
                    // An IOException is swallowed, and the event is then dropped without logging.
                    try{
                        d_secureLoggingDispatcher = new EventDispatcherImpl();
                    }
                    catch (IOException) {
                    }
                    if (null != d_secureLoggingDispatcher) {
                        d_secureLoggingDispatcher.start();
                    }
                }

                if (null != d_secureLoggingDispatcher) {
                    d_secureLoggingDispatcher.dispatch(
                            new IterateSubEventForSecureLogging(this,eventObj));
                }
            }
        }

        public static void logMessage(SecureLogger logger, Message msg)
        {
            if (null != logger)
            {
                StringWriter sw = new StringWriter();

                if (null != msg.CorrelationID)
                {
                    // Only the correlation id's hash code is written, followed by CRLF.
                    sw.Write("Correlation ID: " + msg.CorrelationID.GetHashCode());
                    sw.Write("\r\n");
                }

                // The topic name and a space prefix the printed message only when the name is
                // non-empty.
                if (null != msg.TopicName && 0 < msg.TopicName.Length)
                {
                    sw.Write(msg.TopicName);
                    sw.Write(" ");
                }

                try
                {
                    // If printing throws IOException, whatever was already written is still
                    // logged.
                    msg.Print(sw);
                }
                catch (IOException) { }

                logger.log(TraceLevel.Info, sw.ToString(), null);
            }
        }

        public static void logCorrelationID(SecureLogger logger,
                                            CorrelationID correlationId,
                                            String text)
        {
            if (null != logger)
            {
                logger.log(TraceLevel.Info,
                        "Correlation ID: " + correlationId.GetHashCode() +
                        "\r\n" + text, null);
            }
        }

        public static void logEvent(SecureLogger logger,EventImpl eventObj)
        {
            if (null != logger)
            {
                if (null == eventObj)
                    return;

                foreach (Message msg in eventObj)
                {
                    msg.AsElement.ToString();
                    logMessage(logger, msg);
                }
            }
        }

        public static void logSubscription(SecureLogger logger,
                                           IList<Subscription> subscriptionList)
        {
            if (null != logger)
            {
                StringBuilder text = new StringBuilder();

                text.Append("Making ");
                // For a list of two, the text starts "Making 2 subscriptions:", then each entry
                // adds one line with its correlation id hash and one line with its subscription
                // string.
                text.Append(subscriptionList.Count);
                text.Append(" subscriptions:");

                for (int i = 0; i < subscriptionList.Count; ++i)
                {
                    text.Append("\r\n");
                    text.Append("Correlation ID: ");
                    text.Append(subscriptionList[i].CorrelationID.GetHashCode());
                    text.Append("\r\n");
                    text.Append(subscriptionList[i].SubscriptionString);
                }

                logger.log(TraceLevel.Info, text.ToString(), null);
            }
        }

        class IterateSubEventForSecureLogging: ThrowableJob
        {
            SecureLoggingHelper d_instance;
            EventImpl d_event;

            public IterateSubEventForSecureLogging(SecureLoggingHelper instance, EventImpl eventObj)
            {
                d_instance = instance;
                d_event = eventObj;
            }

            public void run() {

                // Rechecked when the job runs, since the count may have changed after the job was
                // queued.
                if(0 >= d_instance.d_subscriptionRegistry.subCountWithSecureLog())
                    return;

                // The cast requires the queued event to be a SubscriptionEventImpl; otherwise it
                // throws InvalidCastException.
                MessageIteratorImpl iter = ((SubscriptionEventImpl)d_event).iteratorForSecureLog();
                while (iter.isValid())
                {
                    Message msg = iter.value();
                    if (null != msg) {
                        CorrelationID cid = msg.CorrelationID;
                        SubscriptionRegistry.SubscriptionRegEntry entry =
                            d_instance.d_subscriptionRegistry.findEntry(cid);
                        // Messages whose correlation id has no registry entry are skipped.
                        if (null != entry) {
                            SecureLogger logger =
                                    entry.subscriptionHandle().serviceImpl().secureLogger();
                            SecureLoggingHelper.logMessage(logger,msg);
                        }
                    }
                    // Advanced for null messages too, so the loop always moves forward.
                    iter.next();
                }
            }
        }
    }
}
