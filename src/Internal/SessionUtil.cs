/*
 * Holds shared session constants and builds the CRLF-separated feature string that a connection
 * advertises. ConstructFeatureString appends the common features, the caller's session feature,
 * optional keep-alive and application-identity entries, and the instance id. It ends with a
 * ROOT_CERTIFICATES line built from the matching trusted roots in the TLS options. The dead-peer
 * interval is read once from an environment variable during static initialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
  /// <summary>
  ///   Provides a set of utility functions used internally.
  /// </summary>
  internal class SessionUtil
  {
    // Error codes.
    public const int ERR_INTERNAL_ERROR = 0x3E8;
    public const int ERR_CONNECTING = 0x3E9;
    public const int ERR_SESSION_NEGOTIATION = 0x3EA;
    public const int ERR_SESSION_TERMINATED = 0x3EB;
    public const int ERR_SCHEMA_ERROR = 0x3EC;
    public const int ERR_IO_ERROR = 0x3ED;
    public const int ERR_INVALID_STATE = 0x3EE;
    public const int ERR_SERVICE_NOT_OPEN = 0x3EF;

    public const int ERR_SCHEMA_DOWNLOAD_DECODE_IOE = 0x3F0;
    public const int ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE = 0x3F1;
    public const int ERR_SCHEMA_DOWNLOAD_SCHEMA_DECODE = 0x3F2;
    public const int ERR_SCHEMA_DOWNLOAD_UNCLASSIFIED = 0x3F3;

    public const int ERR_REQUEST_QUEUE_OVERFLOW = 0x3F4;
    public const int ERR_REQUEST_ENCODE = 0x3F5;
    public const int ERR_REQUEST_TIMEOUT = 0x3F6;

    public const int ERR_AUTHREQUEST_BAD_PARAMS = 0x3F7;
    public const int ERR_BAD_RESPONSE = 0x3F8;

    /// <summary>
    /// C# allows reference-type constants only with a null value; these give absent source and
    /// destination address stacks a readable name.
    /// </summary>
    public const MessageOptionAddressStack NULL_SRC_ADDRESS = null;
    public const MessageOptionAddressStack NULL_DEST_ADDRESS = null;

    // Values from Exception.hpp
    public const int ERR_INVALIDARG_CLASS = 0x00020000;
    public const int ERR_DUPLICATE_CORRELATIONID = 0x00020005;
    public const int ERR_ILLEGAL_ARG = 0x00020002;
    public const int ERR_ILLEGAL_STATE = 0x00020009;

    public const bool FORCE_BUFFERING = true;
    public const bool REGISTER_REQUEST = true;
    public const bool FORCE_QUEUE_EVENT = true;

    public const string SOURCE = "Session";
    private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SessionUtil));

    // Connection feature advertising.
    public const string PublishFeature = "FUNCTION:PUBLISH\r\n";
    public const string ConsumeFeature = "FUNCTION:CONSUME\r\n";
    public const string DisableKeepalive = "DisableKeepAlive:1\r\n";
    /// <summary>
    /// Every feature entry ends with CRLF, so entries can be concatenated directly.
    /// </summary>
    public const string CommonFeatures =
        "APIPLUS_SUPPORTED:1\r\n"        // facilitates connection reject instead of downgrade mode
      + "V1_SSL_RESPONSE:1\r\n";

    public static readonly List<MessageOption> AGENT_INFO_OPTION = OptionsHelper.getOptions(null);

    public const int DEFAULT_KEEP_ALIVE_INTERVAL_SEC = 0;
    public const int PUBLISHER_KEEP_ALIVE_INTERVAL_SEC = 30;

    /// <summary>
    /// Static initializers run in declaration order, so Logger above already exists when
    /// GetKeepAliveRecvInterval logs. Placing this field before Logger would make that logging call
    /// hit a null reference.
    /// </summary>
    public static readonly int KeepAliveRecvInterval = GetKeepAliveRecvInterval();

    /// <summary>
    /// With keep-alive disabled, a non-empty identity key and PublishFeature, this yields
    /// "APIPLUS_SUPPORTED:1", "V1_SSL_RESPONSE:1", "FUNCTION:PUBLISH", "DisableKeepAlive:1",
    /// "AIK_SUPPORTED_LEVEL:2" and "INSTANCE_ID: " plus the GUID in its default hyphenated form,
    /// each ended by CRLF, then an optional root certificate line.
    /// </summary>
    internal static string ConstructFeatureString(SessionOptionsImpl options, Guid instanceId, string sessionFeature)
    {
      var features = new StringBuilder();
      features.AppendFormat(CultureInfo.InvariantCulture, CommonFeatures);
      features.AppendFormat(CultureInfo.InvariantCulture, sessionFeature);

      if (!options.KeepAliveEnabled)
        features.AppendFormat(CultureInfo.InvariantCulture, DisableKeepalive);

      if (!string.IsNullOrEmpty(options.ApplicationIdentityKey))
        features.AppendFormat(CultureInfo.InvariantCulture, AikSupportedLevelFeature);

      features.AppendFormat(CultureInfo.InvariantCulture, string.Format("INSTANCE_ID: {0}\r\n", instanceId));

      // Appended last; a null TlsOptions adds nothing.
      AppendRootCertificatesFeatureString(features, options.TlsOptions);
      return features.ToString();
    }

    /// <summary>
    /// Only a positive integer is returned. An unset variable gives 0 without logging. "0" gives 0,
    /// "-5" throws and is caught, and text such as "abc" or a value beyond int range makes
    /// int.Parse throw, which is also caught, so each of these yields 0.
    /// </summary>
    private static int GetKeepAliveRecvInterval()
    {
      string rawIntervalString = Environment.GetEnvironmentVariable("BRAVELOR_DEAD_PEER_TIMEOUT");
      try
      {
        if (rawIntervalString != null)
        {
          Logger.Info("Environment variable {0} = {1}", "BRAVELOR_DEAD_PEER_TIMEOUT", rawIntervalString);
          var intervalValue = int.Parse(rawIntervalString, CultureInfo.InvariantCulture);
          if (intervalValue > 0) { return intervalValue; }
          if (intervalValue < 0) { throw new ArgumentException("BRAVELOR_DEAD_PEER_TIMEOUT must be positive"); }
        }
      }
      catch (Exception e) { Logger.Info("Environment variable {0} cannot be parsed into positive integer.", "BRAVELOR_DEAD_PEER_TIMEOUT", e); }
      return 0; // Don't check
    }

    /// <summary>
    /// AikSupportedLevel is a const, so its value is fixed at compile time and this field holds
    /// level 2 even though the const is declared after it.
    /// </summary>
    public static readonly string AikSupportedLevelFeature = string.Format("AIK_SUPPORTED_LEVEL:{0}\r\n", AikSupportedLevel);
    public const int AikSupportedLevel = 2;

    /// <summary>
    /// Builds a comma-separated list of lowercase thumbprints of the qualifying roots and appends
    /// it as one ROOT_CERTIFICATES line; when no root qualifies, no line is written.
    /// </summary>
    private static void AppendRootCertificatesFeatureString(StringBuilder features, TlsOptions tlsOptions)
    {
      Precondition.ParameterNotNull(features, nameof(features));
      if (tlsOptions != null)
      {
        var rootCertificateThumbprints = new StringBuilder();
        foreach (X509Certificate2 root in tlsOptions.TrustedCertificates)
        {
          string issuerName = root.Issuer;
          string subjectName = root.Subject;
          // Only roots whose issuer or subject contains "talrotro", in any case, are advertised;
          // others are skipped.
          if ((issuerName.IndexOf("talrotro", StringComparison.InvariantCultureIgnoreCase) >= 0)
              || (subjectName.IndexOf("talrotro", StringComparison.InvariantCultureIgnoreCase) >= 0))
          {
            string thumbprint = root.Thumbprint?.ToLowerInvariant();
            if (thumbprint != null)
            {
              rootCertificateThumbprints.AppendFormat(CultureInfo.InvariantCulture, thumbprint);
              rootCertificateThumbprints.AppendFormat(CultureInfo.InvariantCulture, ",");
            }
            else
            {
              // A root without a thumbprint is still listed, as the literal "null", so the list
              // keeps one entry per qualifying root.
              rootCertificateThumbprints.AppendFormat(CultureInfo.InvariantCulture, "null");
              rootCertificateThumbprints.AppendFormat(CultureInfo.InvariantCulture, ",");
            }
          }
        }
        if (rootCertificateThumbprints.Length > 0)
        {
          // Every entry ends with a comma, so removing the last character drops only the trailing
          // one. For example, "ab12,null," becomes "ab12,null".
          rootCertificateThumbprints.Remove(rootCertificateThumbprints.Length - 1, 1);
          features.AppendFormat(CultureInfo.InvariantCulture, "ROOT_CERTIFICATES: ");
          features.AppendFormat(CultureInfo.InvariantCulture, rootCertificateThumbprints.ToString());
          features.AppendFormat(CultureInfo.InvariantCulture, "\r\n");
        }
      }
    }
  }
}
