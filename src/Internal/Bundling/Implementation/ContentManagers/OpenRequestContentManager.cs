/*
 * Batches open requests, each a uts with an optional disable flag, into one or more OpenRequest
 * messages and routes each reply back to the result id that asked for it. Include records each
 * item under a sequential open id, and EncodeRequests drains everything recorded so far. The drain
 * splits items across messages using the request splitter, hands each message a response handler
 * bound to its own open-id-to-result-id map, and reports oversized or unencodable items as bundle
 * errors. Replies are matched by open id, and failures are reported against every result id in the
 * affected message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers {
	/// <summary>
	/// Include and EncodeRequests share the two maps and the id counter, all guarded by a single
	/// lock.
	/// </summary>
	internal class OpenRequestContentManager : ContentManagerBase<OpenRequestContent, OpenResult> {
		private readonly object @lock = new object();
		private readonly IRequestContentEncoder requestContentEncoder;
		private readonly IResponseContentDecoder responseContentDecoder;
		/// <summary>
		/// Both maps use the same open id as key: resultIdMap holds the caller's result id, and
		/// openContentMap holds the content, which is needed for encoding and for error dumps.
		/// </summary>
		private readonly Dictionary<int, long> resultIdMap = new Dictionary<int, long>();
		private readonly Dictionary<int, OpenRequestContent> openContentMap = new Dictionary<int, OpenRequestContent>();
		private int nextOpenId;

		public OpenRequestContentManager(
			IRequestContentEncoder requestContentEncoder,
			IResponseContentDecoder responseContentDecoder,
			IRequestSplitter requestSplitter,
			IAsyncDispatcher asyncDispatcher,
			LoggerCreator loggerCreator)
			: base
				( requestSplitter
				, asyncDispatcher
				, loggerCreator
				)
		{
			if (requestContentEncoder == null) throw new ArgumentNullException("requestContentEncoder");
			if (responseContentDecoder == null) throw new ArgumentNullException("responseContentDecoder");

			this.requestContentEncoder = requestContentEncoder;
			this.responseContentDecoder = responseContentDecoder;
		}

		public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
		{
			lock (@lock) {
				var requests = new List<EncodedRequestWithHandler>();

				// The maps are cleared only after EncodeRequests(requests) returns, so
				// HandleBundleErrors still runs while openContentMap holds the entries that
				// AppendContentItemDump looks up. Open ids restart at 0, so they are unique only
				// within one batch.
				if (resultIdMap.Count > 0) {
					EncodeRequests(requests);
					resultIdMap.Clear();
					openContentMap.Clear();
					nextOpenId = 0;
				}

				return requests;
			}
		}

		public override void Include(OpenRequestContent content, long resultId)
		{
			lock (@lock) {
				// An open id serves as the Open's id on the wire and is what the reply's openId is
				// matched against.
				resultIdMap[nextOpenId] = resultId;
				openContentMap[nextOpenId] = content;
				nextOpenId += 1;
			}
		}

		private static IEnumerable<Tuple<int, long>> Enumerate(Dictionary<int, long> multi)
		{
			return multi.Select(x => Tuple.Create(x.Key, x.Value));
		}

		private void EncodeRequests(ICollection<EncodedRequestWithHandler> requests)
		{
			var request = new OpenRequest();

			// The header size is measured on the empty request and then used as the fixed overhead
			// in every size check below.
			var bundleHeaderBytes = requestContentEncoder.CalculatePayloadBytes(request);

			List<BundleError<Tuple<int, long>>> bundleErrors = new List<BundleError<Tuple<int, long>>>();

			int uriBytes = 0;

			Dictionary<int, long> nextRequest = new Dictionary<int, long>();

			// The local function encodes the shared request object with its current openList. If
			// encoding fails, every item in that part becomes one bundle error instead of an
			// exception.
			void EncodeRequest(Dictionary<int, long> originalRequest)
			{
				try {
					// The response handler keeps a reference to originalRequest, which is why the
					// caller switches to a new dictionary after a split instead of clearing this
					// one.
					var encodedRequest = requestContentEncoder.EncodeRequest(
						request,
						CreateResponseHandler(originalRequest),
						MessageType.OPEN_REQUEST);
					requests.Add(encodedRequest);
					Logger.Verbose("OpenRequest = {0}", request);
				} catch (EncodingErrorException e) {
					bundleErrors.Add(
						BundleError.Create(
							e.ToString(),
							ErrorType.Exception,
							Enumerate(originalRequest).ToList(),
							AppendContentItemDump,
							GetResultIdForItem));
				}
			}

			foreach (var pair in resultIdMap) {
				var openContent = openContentMap[pair.Key];
				var uri = openContent.Uts;

				// The uts Length is checked on its own against the size limit. An entry that is
				// too long is reported and never added to any message.
				if (!RequestSplitter.IsEntryValidLength<OpenRequest>(bundleHeaderBytes, uri.Length)) {
					bundleErrors.Add(
						BundleError.Create(
							"The specified uts exceeds the maximum size.",
							ErrorType.Error,
							new[] { Tuple.Create(pair.Key, pair.Value) },
							AppendContentItemDump,
							GetResultIdForItem));
				} else {
					// The split check runs before the current entry is added. For example, if the
					// third uts would overflow, the first two are encoded and the third opens the
					// next message.
					if (RequestSplitter.ShouldSplit<OpenRequest>(
						bundleHeaderBytes,
						request.openList().Count,
						uriBytes,
						uri.Length)) {
						EncodeRequest(nextRequest);
						nextRequest = new Dictionary<int, long>();
						request.openList().Clear();
						uriBytes = 0;
					}

					var openId = pair.Key;
					nextRequest.Add(openId, pair.Value);

					var open = new Open();
					open.setId(openId);
					open.setUts(uri);
					if (openContent.IsDisabled) {
						open.makeDisableSubscriptionData();
					}
					request.openList().Add(open);

					uriBytes += uri.Length;
				}
			}

			// The last partial group is encoded here. When every entry was rejected, nothing is
			// encoded.
			if (nextRequest.Count > 0) {
				EncodeRequest(nextRequest);
			}

			HandleBundleErrors(bundleErrors);
		}

		[NotNull]
		private IResponseHandler CreateResponseHandler(
			[NotNull] Dictionary<int, long> requestElements)
		{
			return new DelegateResponseHandler(
				(status, prolog, payload, guid) => {
					responseContentDecoder.ProcessResponse<OpenResponse, int, long>(
						requestElements,
						ProcessResult,
						DeliverError,
						status,
						prolog,
						payload,
						guid);
				});
		}

		private void DeliverError(
			RequestResult status,
			[NotNull] Dictionary<int, long> resultIds,
			[CanBeNull] RequestGuid guid,
			[NotNull] string error)
		{
			Precondition.ParameterNotNull(resultIds, "resultIds");
			Precondition.ParameterNotNull(error, "error");

			// On failure, every result id in the message receives the same error text.
			var results = resultIds.Values.Select(value => new ResultIdAndResult<OpenResult>(value, error));
			RaiseOnResultEvent(status, results.ToSetWrapper(), guid);
		}

		private void ProcessResult(
			RequestResult status,
			[NotNull] IDictionary<int, long> topicToResultId,
			[NotNull] OpenResponse response,
			[CanBeNull] RequestGuid guid)
		{
			Logger.Verbose("OpenResponse = {0}", response);

			var results = Wrapper.Set<ResultIdAndResult<OpenResult>>();
			foreach (var result in response.resultList()) {
				long resultId;
				// Each reply result is matched by its openId in this message's map. An id that the
				// helper cannot map is logged and dropped instead of failing the whole reply.
				if (!ContentManagerUtil.GetResultIdAndRemoveMapping(out resultId, result.openId(), topicToResultId)) {
					Logger.Warning("Unexpected openId '{0}' in OpenResponse", result.openId());
				} else {
					results.Add(new ResultIdAndResult<OpenResult>(resultId, result));
				}
			}

			RaiseOnResultEvent(status, results, guid);
		}

		private long GetResultIdForItem(Tuple<int, long> pair)
		{
			return pair.Item2;
		}

		private void AppendContentItemDump(StringBuilder sb, Tuple<int, long> pair)
		{
			Precondition.ParameterNotNull(sb, "sb");

			AppendContentItemDump(sb, pair.Item1, pair.Item2);
		}

		/// <summary>
		/// The dump is written as JSON-like text, and it requires openId to still be present in
		/// openContentMap.
		/// </summary>
		private void AppendContentItemDump(StringBuilder sb, int openId, long resultId)
		{
			var openContent = openContentMap[openId];
			sb.Append(
				"    {" + Environment.NewLine +
				string.Format("        \"resultId\": {0}{1},", resultId, Environment.NewLine) +
				"        \"content\": {" + Environment.NewLine +
				"            \"Uts\": \"" + openContent.Uts + "\"," + Environment.NewLine +
				string.Format("            \"IsDisabled\": {0}{1}", openContent.IsDisabled, Environment.NewLine) +
				"        }" + Environment.NewLine +
				"    }" + Environment.NewLine);
		}
	}
}
