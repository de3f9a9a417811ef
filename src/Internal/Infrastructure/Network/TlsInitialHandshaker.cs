/*
 * Wraps a connected stream in TLS for the client side and reports the outcome through a callback.
 * DoHandshake builds the SslStream through the factory, starts an asynchronous handshake and calls
 * the callback with SUCCESS or FAILURE, passing the SslStream in both cases. CheckPeerCertificate
 * is the validation callback that the SslStream calls during the handshake, and its result alone
 * decides whether the server is accepted.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  /// <summary>
  /// Runs the client side of the TLS handshake the server asks for with START_TLS. The peer is
  /// accepted only if its certificate chains to one of the trusted certificates of the TLS
  /// options; no client certificate is offered.
  /// </summary>
  internal class TlsInitialHandshaker : ITlsInitialHandshaker
  {
    private readonly TlsOptions tlsOptions;
    private readonly SslStreamFactory sslStreamFactory;
    private readonly SslProtocols sslProtocols;
    private readonly Logger logger;

    public TlsInitialHandshaker(TlsOptions tlsOptions,
                                SslStreamFactory sslStreamFactory,
                                ITimerEventManagerFactory timerEventManagerFactory,
                                SslProtocols sslProtocols,
                                LoggerCreator loggerCreator)
    {
      this.tlsOptions = tlsOptions;
      this.sslStreamFactory = sslStreamFactory;
      this.sslProtocols = sslProtocols;
      this.logger = loggerCreator.Create(nameof(TlsInitialHandshaker));
    }

    public void DoHandshake(HandshakeFinished cb, Stream stream)
    {
      var sslStream = sslStreamFactory.Create(stream, null, CheckPeerCertificate);

      var options = new SslClientAuthenticationOptions
      {
        TargetHost = string.Empty,
        EnabledSslProtocols = sslProtocols,
        CertificateRevocationCheckMode = X509RevocationMode.NoCheck
      };
      Task handshake;
      try
      {
        // AuthenticateAsClientAsync can throw before it returns a task, for example on invalid
        // options; that case is reported through the same callback.
        handshake = sslStream.AuthenticateAsClientAsync(options);
      }
      catch (Exception e)
      {
        logger.Warning("TLS handshake failed to start", e);
        cb(Status.FAILURE, sslStream);
        return;
      }

      // The continuation runs on the thread pool, so cb is called on a pool thread whichever way
      // the handshake ends, and exactly once.
      handshake.ContinueWith(task =>
      {
        if (task.IsFaulted || task.IsCanceled)
        {
          // A cancelled task carries no exception, so null is logged then; for a fault, the base
          // exception unwraps the AggregateException.
          logger.Warning("TLS handshake failed", task.Exception?.GetBaseException());
          cb(Status.FAILURE, sslStream);
          return;
        }
        logger.Info("TLS handshake done: {0} {1}", sslStream.SslProtocol, sslStream.CipherAlgorithm);
        cb(Status.SUCCESS, sslStream);
      }, TaskScheduler.Default);
    }

    /// <summary>
    /// The server name is not checked: the handshaker is not told which host the stream goes to.
    /// </summary>
    private bool CheckPeerCertificate(object sender,
                                      X509Certificate certificate,
                                      X509Chain chain,
                                      SslPolicyErrors sslPolicyErrors)
    {
      if (certificate == null)
      {
        logger.Warning("Server sent no certificate");
        return false;
      }

      // sslPolicyErrors is not read: the verdict comes only from this separate chain build.
      using (var trustChain = new X509Chain())
      {
        // CustomRootTrust makes only the certificates from the TLS options count as roots; the
        // system store is not consulted.
        trustChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        trustChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        foreach (X509Certificate2 trusted in tlsOptions.TrustedCertificates)
        {
          trustChain.ChainPolicy.CustomTrustStore.Add(trusted);
        }
        // The certificates the server sent are offered as intermediates, so a leaf signed by an
        // intermediate can still reach a trusted root.
        if (chain != null)
        {
          foreach (var element in chain.ChainElements)
          {
            trustChain.ChainPolicy.ExtraStore.Add(element.Certificate);
          }
        }

        var isTrusted = trustChain.Build(new X509Certificate2(certificate));
        if (!isTrusted)
        {
          // Every chain status is logged to show why the chain failed.
          foreach (var chainStatus in trustChain.ChainStatus)
          {
            logger.Warning("Server certificate not trusted: {0} {1}", chainStatus.Status, chainStatus.StatusInformation);
          }
        }
        return isTrusted;
      }
    }
  }
}
