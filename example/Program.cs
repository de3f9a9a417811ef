using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor;

namespace Example
{
    /// <summary>
    /// Starts a session against the host and port given on the command line, prints each event
    /// it receives, generates a token and authorizes an identity with it, sends one request with
    /// that identity to the request service and prints the response, subscribes to two topics and
    /// prints a few ticks, unsubscribes, and stops.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = args.Length > 0 ? args[0] : "127.0.0.1";
            options.ServerPort = args.Length > 1 ? int.Parse(args[1]) : 8194;
            options.AuthenticationOptions = "AuthenticationType=OS_LOGON";

            Session session = new Session(options);
            if (!session.Start()) {
                PrintEventsUntil(session, Name.GetName("SessionStartupFailure"));
                Console.WriteLine("Session failed to start.");
                return 1;
            }
            PrintEventsUntil(session, Name.GetName("SessionStarted"));

            // Generate a token for the OS logon, then authorize an identity with it.
            Identity identity = session.CreateIdentity();
            session.GenerateToken();
            Message tokenMessage = PrintEventsUntil(session, Name.GetName("TokenGenerationSuccess"));
            if (tokenMessage != null && session.OpenService("//jaltetra/apiauth")) {
                Request authRequest = session.GetService("//jaltetra/apiauth").CreateAuthorizationRequest();
                authRequest.Set(Name.GetName("token"), tokenMessage.GetElementAsString(Name.GetName("token")));
                session.SendAuthorizationRequest(authRequest, identity, new CorrelationID());
                PrintEventsUntil(session, Name.GetName("AuthorizationSuccess"));
            }

            if (session.OpenService("//stub/refdata")) {
                Request request = session.GetService("//stub/refdata").CreateRequest("ReferenceDataRequest");
                request.Append(new Name("securities"), "IBM US Equity");
                request.Append(new Name("securities"), "VOD LN Equity");
                request.Append(new Name("fields"), "PX_LAST");
                session.SendRequest(request, identity, new CorrelationID(1));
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
        /// Prints events until a message of the given type arrives, and returns it; or returns null
        /// when none arrives for 5 seconds.
        /// </summary>
        private static Message PrintEventsUntil(Session session, Name last)
        {
            while (true) {
                Event ev = session.NextEvent(5000);
                if (ev.Type == Event.EventType.TIMEOUT) {
                    return null;
                }
                Message seenLast = null;
                foreach (Message message in ev) {
                    Console.WriteLine(ev.Type + ": " + message.MessageType);
                    message.Print(Console.Out);
                    if (message.MessageType == last) {
                        seenLast = message;
                    }
                }
                if (seenLast != null) {
                    return seenLast;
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
