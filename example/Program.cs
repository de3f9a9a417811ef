using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor;

namespace Example
{
    /// <summary>
    /// Starts a session against the host and port given on the command line, prints each event
    /// it receives, sends one request to the request service and prints the response, subscribes
    /// to two topics and prints a few ticks, unsubscribes, and stops.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = args.Length > 0 ? args[0] : "127.0.0.1";
            options.ServerPort = args.Length > 1 ? int.Parse(args[1]) : 8194;

            Session session = new Session(options);
            if (!session.Start()) {
                PrintEventsUntil(session, Name.GetName("SessionStartupFailure"));
                Console.WriteLine("Session failed to start.");
                return 1;
            }
            PrintEventsUntil(session, Name.GetName("SessionStarted"));

            if (session.OpenService("//stub/refdata")) {
                Request request = session.GetService("//stub/refdata").CreateRequest("ReferenceDataRequest");
                request.Append(new Name("securities"), "IBM US Equity");
                request.Append(new Name("securities"), "VOD LN Equity");
                request.Append(new Name("fields"), "PX_LAST");
                session.SendRequest(request, new CorrelationID(1));
                PrintEventsUntil(session, Event.EventType.RESPONSE, 1);
            }

            List<Subscription> subscriptions = new List<Subscription> {
                new Subscription("//stub/mktdata/IBM", new CorrelationID(2)),
                new Subscription("//stub/mktdata/VOD", new CorrelationID(3))
            };
            session.Subscribe(subscriptions);
            PrintEventsUntil(session, Event.EventType.SUBSCRIPTION_DATA, 4);
            session.Unsubscribe(subscriptions);

            session.Stop();
            PrintEventsUntil(session, Name.GetName("SessionTerminated"));
            return 0;
        }

        /// <summary>
        /// Prints events until a message of the given type arrives, or none arrives for 5 seconds.
        /// </summary>
        private static void PrintEventsUntil(Session session, Name last)
        {
            while (true) {
                Event ev = session.NextEvent(5000);
                if (ev.Type == Event.EventType.TIMEOUT) {
                    return;
                }
                bool seenLast = false;
                foreach (Message message in ev) {
                    Console.WriteLine(ev.Type + ": " + message.MessageType);
                    message.Print(Console.Out);
                    seenLast |= message.MessageType == last;
                }
                if (seenLast) {
                    return;
                }
            }
        }

        /// <summary>
        /// Prints events until the given number of events of the given type have arrived, or none
        /// arrives for 5 seconds.
        /// </summary>
        private static void PrintEventsUntil(Session session, Event.EventType last, int count)
        {
            while (count > 0) {
                Event ev = session.NextEvent(5000);
                if (ev.Type == Event.EventType.TIMEOUT) {
                    return;
                }
                foreach (Message message in ev) {
                    Console.WriteLine(ev.Type + ": " + message.MessageType);
                    message.Print(Console.Out);
                }
                if (ev.Type == last) {
                    --count;
                }
            }
        }
    }
}
