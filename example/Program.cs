using System;
using Talrotrolp.Bravelor;

namespace Example
{
    /// <summary>
    /// Starts a session against the host and port given on the command line, prints each event
    /// it receives, and stops.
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
    }
}
