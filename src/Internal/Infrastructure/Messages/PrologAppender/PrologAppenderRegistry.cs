/*
 * Keeps a list of prolog appenders and, on each call, runs every registered one in registration
 * order over the same prolog and connection context, holding one lock for both registering and
 * appending.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender {
  internal class PrologAppenderRegistry : IPrologAppenderRegistry {

    public void RegisterPrologAppender(IPrologAppender appender) {
      lock (mutex) {
        registry.Add(appender);
      }
    }


    public void AppendToProlog(MessageProlog prolog, ConnectionContext ctx) {
      lock (mutex) {
        foreach (var prologAppender in registry) {
          prologAppender.AppendToProlog(prolog, ctx);
        }
      }
    }

    private readonly List<IPrologAppender> registry = new List<IPrologAppender>();
    private readonly object mutex = new object();
  }
}
