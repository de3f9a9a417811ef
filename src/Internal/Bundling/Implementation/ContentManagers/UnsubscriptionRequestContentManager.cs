/*
 * Collects pending unsubscriptions by subscription handle and turns them into one or more encoded
 * unsubscription requests. Include records each handle with its result id under a lock.
 * EncodeRequests, under the same lock, splits the pending handles into batches as the splitter
 * allows, encodes each batch with a handler that captures that batch's handle-to-result-id map,
 * and then clears the pending set. Responses come back through the decoder to ProcessResult or
 * DeliverError, and both raise the result event per result id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
using RequestResult = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy.RequestResult;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
  internal class UnsubscriptionRequestContentManager : ContentManagerBase<UnsubscriptionRequestContent, UnsubscriptionResult>
  {
    [NotNull]
    private readonly object _lock = new object();

    [NotNull]
    private readonly IRequestContentEncoder _requestContentEncoder;

    [NotNull]
    private readonly IResponseContentDecoder _responseContentDecoder;

    /// <summary>
    /// Pending unsubscriptions, mapping subscription handle to result id. A handle included twice
    /// before encoding keeps only the later result id.
    /// </summary>
    [NotNull]
    private readonly Dictionary<long, long> _unsubscriptionContent = new Dictionary<long, long>();

    public UnsubscriptionRequestContentManager([NotNull] IRequestContentEncoder requestContentEncoder, [NotNull] IResponseContentDecoder responseContentDecoder, [NotNull] IRequestSplitter requestSplitter, [NotNull] IAsyncDispatcher asyncDispatcher, [NotNull] LoggerCreator loggerCreator)
      : base(requestSplitter, asyncDispatcher, loggerCreator)
    {
      if (requestContentEncoder == null) throw new ArgumentNullException("requestContentEncoder"); // contract
      if (responseContentDecoder == null) throw new ArgumentNullException("responseContentDecoder"); // contract
      _requestContentEncoder = requestContentEncoder;
      _responseContentDecoder = responseContentDecoder;
    }

    [NotNull]
    public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
    {
      // Because encoding and Clear happen under the same lock that Include takes, a concurrent
      // Include lands either wholly in this batch or in the next one. It cannot be lost between
      // encoding and Clear.
      lock (_lock)
      {
        var requests = new List<EncodedRequestWithHandler>();

        // With nothing pending, an empty list is returned and nothing is encoded.
        if (_unsubscriptionContent.Count > 0)
        {
          EncodeRequests(requests);

          _unsubscriptionContent.Clear();
        }

        return requests;
      }
    }

    public override void Include([NotNull] UnsubscriptionRequestContent content, long resultId)
    {
      lock (_lock)
      {
        // This uses indexer assignment, not Add, so a repeated handle overwrites its earlier
        // result id instead of throwing.
        _unsubscriptionContent[content.SubscriptionHandle] = resultId;
      }
    }

    /// <summary>
    /// Writes one item as an indented, JSON-like block holding the result id and the handle; bundle
    /// errors use it through the tuple overload below.
    /// </summary>
    private static void AppendContentItemDump([NotNull] StringBuilder sb, long subscriptionHandle, long resultId)
    {
      sb.Append("    {" + Environment.NewLine +
                string.Format("        \"resultId\": {0}{1}", resultId, Environment.NewLine) +
                string.Format("        \"subscriptionHandle:\": {0}{1}", subscriptionHandle, Environment.NewLine) +
                "    }" + Environment.NewLine);
    }

    [NotNull]
    private static IEnumerable<Tuple<long, long>> Enumerate([NotNull] Dictionary<long, long> multi)
    {
      // Lazy projection of the map into (handle, resultId) tuples; its only caller materializes it
      // with ToList.
      return multi.Select(x => Tuple.Create(x.Key, x.Value));
    }

    private void EncodeRequests([NotNull] ICollection<EncodedRequestWithHandler> requests)
    {
      // One request object is reused for every batch, and its handle list is cleared after each
      // mid-loop batch is encoded.
      var request = new UnsubscriptionRequest();

      // Size of the empty request, computed once and passed to the splitter together with the
      // current handle count.
      int payloadBytes = _requestContentEncoder.CalculatePayloadBytes(request);

      var bundleErrors = new List<BundleError<Tuple<long, long>>>();

      // Handle-to-result-id map for the batch being built. Each batch needs its own map because
      // that batch's response handler captures it.
      Dictionary<long, long> originalRequest = new Dictionary<long, long>();

      foreach (KeyValuePair<long, long> item in _unsubscriptionContent)
      {
        // An entry the splitter rejects becomes a one-item bundle error and is left out of every
        // request.
        if (!RequestSplitter.IsEntryValidLength<UnsubscriptionRequest>(payloadBytes, request.subscriptionHandle().Count))
        {
          BundleError<Tuple<long, long>> bundleError = BundleError.Create("The specified topic exceeds the maximum size.", ErrorType.Error, new[] {Tuple.Create(item.Key, item.Value)}, AppendContentItemDump, GetResultIdForItem);
          bundleErrors.Add(bundleError);

          continue;
        }

        // When the current batch is full, it is encoded, and a new map and an empty handle list
        // are started before this item is added. For example, if the splitter allows N handles,
        // item N+1 triggers encoding of the first N and then opens the next batch.
        if (RequestSplitter.ShouldSplit<UnsubscriptionRequest>(payloadBytes, request.subscriptionHandle().Count))
        {
          EncodeAndAddUnsubscription(originalRequest, requests, request, bundleErrors);

          originalRequest = new Dictionary<long, long>();
          request.subscriptionHandle().Clear();
        }

        long subscriptionHandle = item.Key;

        originalRequest.Add(subscriptionHandle, item.Value);
        request.subscriptionHandle().Add(subscriptionHandle);
      }

      // Encodes the last, partly filled batch; it is skipped when the current map is empty, for
      // example when every item was rejected.
      if (originalRequest.Count > 0)
      {
        EncodeAndAddUnsubscription(originalRequest, requests, request, bundleErrors);
      }

      // Errors are handled only after all batches have been encoded, so a failing item does not
      // stop the others.
      HandleBundleErrors(bundleErrors);
    }

    [NotNull]
    private IResponseHandler CreateResponseHandler([NotNull] Dictionary<long, long> requestElements)
    {
      // The lambda captures this batch's map, so the decoder resolves result ids only against the
      // handles sent in this request.
      return new DelegateResponseHandler((status, prolog, payload, guid) => _responseContentDecoder.ProcessResponse<UnsubscriptionResponse, long, long>(requestElements, ProcessResult, DeliverError, status, prolog, payload, guid));
    }

    private void DeliverError(RequestResult status, Dictionary<long, long> resultIds, [CanBeNull] RequestGuid guid, string error)
    {
      // Every result id in the batch gets the same error message; for example, the map {10→1,
      // 11→2} yields two error results, with ids 1 and 2.
      IEnumerable<ResultIdAndResult<UnsubscriptionResult>> resultIdAndResults = resultIds.Values.Select(value => new ResultIdAndResult<UnsubscriptionResult>(value, error));

      RaiseOnResultEvent(status, resultIdAndResults.ToSetWrapper(), guid);
    }

    private void ProcessResult(RequestResult status, [NotNull] IDictionary<long, long> subscriptionHandleToResultId, [NotNull] UnsubscriptionResponse response, [CanBeNull] RequestGuid guid)
    {
      Logger.Verbose("UnsubscriptionResponse = {0}", response);

      var resultContent = Wrapper.Set<ResultIdAndResult<UnsubscriptionResult>>();

      foreach (UnsubscriptionResult result in response.unsubscriptionResult())
      {
        long resultId;
        // Looks up the result id for the handle returned in the response. A handle with no entry
        // in the batch map is logged as unexpected and skipped.
        if (!ContentManagerUtil.GetResultIdAndRemoveMapping(out resultId, result.subscriptionHandle(), subscriptionHandleToResultId))
        {
          Logger.Warning("Unexpected subscription handle '{0}' in UnsubscriptionResponse", result.subscriptionHandle());
          continue;
        }

        resultContent.Add(new ResultIdAndResult<UnsubscriptionResult>(resultId, result));
      }

      RaiseOnResultEvent(status, resultContent, guid);
    }

    private long GetResultIdForItem(Tuple<long, long> pair)
    {
      // Item2 of a (handle, resultId) tuple is the result id.
      return pair.Item2;
    }

    /// <summary>
    /// Tuple overload passed as the BundleError text callback; it unpacks the tuple and calls the
    /// static formatter.
    /// </summary>
    private void AppendContentItemDump([NotNull] StringBuilder sb, [NotNull] Tuple<long, long> pair)
    {
      Precondition.ParameterNotNull(sb, "sb");
      Precondition.ParameterNotNull(pair, "pair");

      AppendContentItemDump(sb, pair.Item1, pair.Item2);
    }

    /// <exception cref="EncodingErrorException">An encoding problem is detected when encoding</exception>
    private void EncodeAndAddUnsubscription(Dictionary<long, long> originalRequest, [NotNull] ICollection<EncodedRequestWithHandler> requests, UnsubscriptionRequest request, [NotNull] List<BundleError<Tuple<long, long>>> bundleErrors)
    {
      try
      {
        // The response handler is built with the batch map before encoding, which is why the
        // caller starts a new map after this call.
        EncodedRequestWithHandler encodedRequest = _requestContentEncoder.EncodeRequest(request, CreateResponseHandler(originalRequest), MessageType.UNSUBSCRIPTION_REQUEST);

        requests.Add(encodedRequest);

        Logger.Verbose("{0}", request);
      }
      catch (EncodingErrorException ex)
      {
        // On an encoding failure, every item of the batch goes into one bundle error carrying the
        // exception text, and no request is added.
        List<Tuple<long, long>> items = Enumerate(originalRequest).ToList();

        BundleError<Tuple<long, long>> bundleError = BundleError.Create(ex.ToString(), ErrorType.Exception, items, AppendContentItemDump, GetResultIdForItem);

        bundleErrors.Add(bundleError);
      }
    }
  }
}
