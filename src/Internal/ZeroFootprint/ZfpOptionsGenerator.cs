/*
 * Produces session options for reaching the ZFP service in two ways. GetPlaylistSessionOptions
 * pairs host names supplied by the caller with the port of the task that the remote selects.
 * GetZfpOptionsForLeasedLines instead starts the injected session, asks the APINI service for a
 * playlist through the adapter, and stops the session again whatever the outcome.
 * RetrievePlaylistSync turns the session's asynchronous callback into a blocking call, using a
 * wait handle and a shared response object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.SessionImplementation;

namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
  // Generator class for ZFP options.
  // Retrieves ZFP options either via the playlist or via VPN.
  internal class ZfpOptionsGenerator
  {
    private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(ZfpOptionsGenerator));
    /// <summary>
    /// 60 000 ms, used both as the request timeout passed to the session and as the wait on the
    /// response handle.
    /// </summary>
    private const int TimeoutInMilliseconds = 60 * 1000;

    /// <summary>
    /// Total number of tries, so a single timeout is retried once.
    /// </summary>
    private const int MaxAttempts = 2;

    private readonly IApinisvcAdapter adapter;
    private readonly ISessionImpl session;

    internal ZfpOptionsGenerator(IApinisvcAdapter adapter, ISessionImpl session)
    {
      Precondition.ParameterNotNull(adapter, nameof(adapter));
      Precondition.ParameterNotNull(session, nameof(session));
      this.adapter = adapter;
      this.session = session;
    }

    public static SessionOptionsImpl GetPlaylistSessionOptions(IList<string> playlistHosts, ZfpUtil.Remote remote,
      TlsOptions tlsOptions)
    {
      Precondition.ParameterNotNull(playlistHosts, nameof(playlistHosts));

      //  There are multiple ZFP services: one in beapps, and one in prod.
      //  BPipe is using the ZFP service running in beapps.
      //  Other production code is using the ZFP service running in prod.
      //  We need to appropriately choose the endpoints to use to get the services.
      var zfpTask = GetZfpTask(remote);
      // Every host gets the same port. Example: hosts h1 and h2 with Remote_8194 give h1:8194 and
      // h2:8194.
      var addresses = playlistHosts.Select(x => new SessionOptions.ServerAddress(x, zfpTask.Port)).ToArray();

      // The address text is built only when verbose logging is on; the join and the outer brackets
      // produce [a], [b].
      if (Logger.IsLoggable(TraceLevel.Verbose))
      {
        var sb = new StringBuilder();
        sb.Append($"Using the following addresses for ZFPTask '{zfpTask.Name}':. ");
        string joinedString = string.Join("], [", addresses.AsEnumerable());
        sb.Append($"[{joinedString}]");
        Logger.Verbose(sb.ToString());
      }

      return  new SessionOptionsImpl {TlsOptions = tlsOptions, ServerAddresses = addresses};
    }

        /// <summary>
        /// Retrieves ZFP options for leased lines based on the select remote machine and TLS options.
        /// </summary>
    internal SessionOptions GetZfpOptionsForLeasedLines(ZfpUtil.Remote remote, TlsOptions tlsOptions)
    {
      // Resolved before the try block, so an unknown remote throws without the session being
      // started or stopped.
      ZfpTask zfpTask = GetZfpTask(remote);
      try
      {
        List<SessionOptions.ServerAddress> addresses = null;

        // A session that fails to start still reaches the finally block and is stopped.
        if (!session.Start())
        {
          Logger.Error("Failed to get ZFP options. Session failed to start.");
          throw new Exception("Failed to get ZFP options. Session failed to start.");
        }

        //  The request sent to APINI can time out.
        //   This has happened in production.
        //   Retry once.
        for (int attempts = 1; attempts <= MaxAttempts; ++attempts)
        {
          try
          {
            addresses = RetrievePlaylistSync(session, zfpTask.Name);
            break;
          }
          catch (TimeoutException e)
          {
            // On the last attempt the timeout is rethrown, so addresses is non-null whenever the
            // loop ends normally.
            if (attempts == MaxAttempts)
            {
              throw;
            }

            Logger.Debug("Attempt #{0} retrieving ZFP playlist timed out. Retrying.", attempts, e);
          }
        }

        return new SessionOptions { SessionName = "__zfp",  ServerAddresses = addresses.ToArray(), TlsOptions = tlsOptions };
      }
      finally
      {
        try
        {
          // Errors from stopping are logged and swallowed, so they never replace the result or the
          // original exception.
          session?.Stop(AbstractSession.StopOption.SYNC);
        }
        catch (Exception e)
        {
          Logger.Verbose("Failed to stop transient session in {0}", nameof(ZfpOptionsGenerator), e);
        }
      }
    }

    /// <summary>
    /// Remote_8194 maps to the task on port 8194 and Remote_8196 to the one on 8196. Any other
    /// value raises ArgumentException.
    /// </summary>
    private static ZfpTask GetZfpTask(ZfpUtil.Remote remote)
    {
      switch (remote)
      {
        case ZfpUtil.Remote.Remote_8194:
          return ZfpTask.BpipeTask;
        case ZfpUtil.Remote.Remote_8196:
          return ZfpTask.PlatformTask;
        default:
          throw new ArgumentException($"Unknown remote '{remote}'.");
      }
    }

        /// <summary>
        /// Retrieves a playlist synchronously from a task.
        /// </summary>
    private List<SessionOptions.ServerAddress> RetrievePlaylistSync(ISessionImpl playlistSession, string taskName)
    {
      Precondition.ParameterNotNull(playlistSession, nameof(playlistSession));

        // Captured by the callback and set on timeout, so a response that arrives later does not
        // signal the handle.
        bool waitHandleTimedOut = false;
        using (ManualResetEventSlim waitHandle = new ManualResetEventSlim(false))
        {
            ApinisvcResponse apiniResponse = new ApinisvcResponse();
            // The callback writes all four fields before calling Set, so once Wait returns true
            // the waiting thread sees a complete response.
            var responseHandler = new DelegateResponseHandler((result, prolog, payload, guid) =>
            {
              apiniResponse.Result = result;
              apiniResponse.Prolog = prolog;
              apiniResponse.Payload = payload;
              apiniResponse.Guid = guid;

              if (!waitHandleTimedOut)
              {
                waitHandle.Set();
              }
            });

            var request = adapter.CreateApiniServiceRequest(taskName);

            CorrelationID correlationId = new CorrelationID();

            playlistSession.SendForceRequest(
              responseHandler, request.MessageProlog, request.Payload, correlationId, TimeoutInMilliseconds);

            // Blocks for up to 60 seconds. A response that arrives in time goes to the adapter,
            // which may still throw, including a TimeoutException for a TIMEOUT result.
            bool waitHandleSignaled = waitHandle.Wait(TimeoutInMilliseconds);

            if (waitHandleSignaled)
            {
              Logger.Info("Playlist response received with status {0} and requestId {1}.", apiniResponse.Result,
                apiniResponse.Guid);

              return adapter.HandleApinisvcResponse(apiniResponse);
            }
            else
            {
              waitHandleTimedOut = true;
              Logger.Error("Timed out while retrieving playlist.");
              throw new TimeoutException("Timed out while retrieving playlist.");
            }
        }
    }
  }
}
