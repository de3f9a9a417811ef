/*
 * Encodes resolve-and-route requests per request group: connectivity to points of presence, plus a
 * list of topics, each tied to a result id. The topics in a group are split into parts using the
 * request splitter. Each part reuses one request object whose connectivity stays fixed, while its
 * resolveAndRouteList is rebuilt with ids equal to each topic's position in the part. Replies come
 * back through a handler bound to that part, ids are mapped back by index, and each topic's
 * ResultId is zeroed after delivery so that a repeated id is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers {
	internal class ResolveAndRouteRequestContentManager : RoutableRequestContentManagerBase<ResolveAndRouteRequestContent, ResolveAndRouteResult> {
		private readonly IRequestContentEncoder requestContentEncoder;
		private readonly IResponseContentDecoder responseContentDecoder;

		public ResolveAndRouteRequestContentManager(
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

		protected override void EncodeRequestGroup(
			[NotNull] ICollection<EncodedRequestWithHandler> requests,
			[NotNull] RequestGroup group)
		{
			// An empty group produces no request and no errors.
			if (group.Topics.Count < 1) {
				return;
			}

			var request = new ResolveAndRouteRequest();

			// Connectivity is filled in before the header size is measured, so every split
			// decision counts its bytes as fixed overhead.
			request.connectivity().reachableList().Capacity = group.Connectivity.Count;
			foreach (var pop in group.Connectivity) {
				var reachable = new Reachable();
				reachable.choice().makePointOfPresenceId(pop);
				request.connectivity().reachableList().Add(reachable);
			}

			var bundleHeaderBytes = requestContentEncoder.CalculatePayloadBytes(request);

			List<BundleError<Tuple<string, TopicAndResultId>>> bundleErrors
				= new List<BundleError<Tuple<string, TopicAndResultId>>>();

			// The connectivity dump is built lazily, at most once per group, and only when a topic
			// is too long.
			string connectivity = null;
			int topicBytes = 0;

			var nextRequest = new List<TopicAndResultId>();

			// The local function reads the nextRequest variable at the time it is called, so the
			// loop must call it before replacing the list.
			void EncodeRequest()
			{
				if (nextRequest.Count > 0) {
					var resultHolder = new RequestPart<ResolveAndRouteResult, TopicAndResultId>(group, nextRequest, RaiseOnResultEvent);

					try {
						var encodedRequest = EncodeRequestPart(
							request,
							resultHolder);
						requests.Add(encodedRequest);
					} catch (EncodingErrorException e) {
						bundleErrors.Add(
							BundleError.Create(
								e.ToString(),
								ErrorType.Exception,
								Enumerate(resultHolder).ToList(),
								AppendContentItemDump,
								GetResultIdForItem));
					}
				}
			}

			foreach (var resultIdAndTopic in group.Topics) {
				var topicLength = resultIdAndTopic.Topic.Length;

				if (!RequestSplitter.IsEntryValidLength<ResolveAndRouteRequest>(bundleHeaderBytes, topicLength)) {
					if (connectivity == null) {
						connectivity = ContentManagerErrorHelper.DumpConnectivity(group.Connectivity);
					}
					bundleErrors.Add(
						BundleError.Create(
							"The specified topic exceeds the maximum size.",
							ErrorType.Error,
							new[] { Tuple.Create(connectivity, resultIdAndTopic) },
							AppendContentItemDump,
							GetResultIdForItem));
				} else {
					// The split check happens before adding the topic. Once ShouldSplit says yes,
					// the parts gathered so far are encoded, and this topic starts a new part with
					// topicBytes reset.
					if (RequestSplitter.ShouldSplit<ResolveAndRouteRequest>(
						bundleHeaderBytes,
						nextRequest.Count,
						topicBytes,
						topicLength)) {
						EncodeRequest();
						
						topicBytes = 0;
						nextRequest = new List<TopicAndResultId>();
					}

					topicBytes += topicLength;
					nextRequest.Add(resultIdAndTopic);
				}
			}

			// This flushes the final part. The Count check inside skips it when every topic was
			// rejected.
			EncodeRequest();

			HandleBundleErrors(bundleErrors);
		}

		private EncodedRequestWithHandler EncodeRequestPart(
			[NotNull]ResolveAndRouteRequest request,
			[NotNull]RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart)
		{
			var resolveAndRouteList = request.resolveAndRouteList();
			// The shared request may still hold the previous part's list, so it is cleared and
			// refilled. Ids run from 0 to n-1 in ResultItems order.
			resolveAndRouteList.Clear();
			resolveAndRouteList.Capacity = requestPart.ResultItems.Count;
			var topicRequestId = 0;
			foreach (var item in requestPart.ResultItems) {
				var resolveAndRoute = new ResolveAndRoute();
				resolveAndRoute.setTopic(item.Topic);
				resolveAndRoute.setId(topicRequestId);
				topicRequestId++;
				resolveAndRouteList.Add(resolveAndRoute);
			}

			var encodedRequest = requestContentEncoder.EncodeRequest(
				request,
				CreateResponseHandler(requestPart),
				MessageType.RESOLVEANDROUTE_REQUEST);

			Logger.Verbose("ResolveAndRouteRequest = {0}", request);
			return encodedRequest;
		}

		[NotNull]
		private IResponseHandler CreateResponseHandler(
			RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart)
		{
			return new DelegateResponseHandler(
				(status, prolog, payload, guid) => {
					responseContentDecoder.ProcessSubscriptionManagementResponse<ResolveAndRouteResponse, ResolveAndRouteResult, TopicAndResultId>(
						requestPart,
						status,
						prolog,
						payload,
						guid,
						ProcessMessage);
				});
		}

		private void ProcessMessage(
			RequestResult status,
			[NotNull] ResolveAndRouteResponse response,
			[NotNull] RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart,
			[CanBeNull] RequestGuid guid)
		{
			Logger.Verbose("ResolveAndRouteResponse = {0}", response);

			var results = response.resultList();

			var successfulResults = Wrapper.Set<ResultIdAndResult<ResolveAndRouteResult>>();
			for (int i = 0; i < results.Count; i++) {
				ResolveAndRouteResult result = results[i];
				var id = result.resolveAndRouteId();

				// Ids are indices into this part's ResultItems. For a part with three topics, ids
				// 0 to 2 are valid, and 3 or -1 is logged and skipped.
				if (id < 0 || id >= requestPart.ResultItems.Count) {
					Logger.Warning(
						"Unexpected route id: {0} in ResolveAndRouteResponse",
						id);
					continue;
				}

				var topicRequestInfo = requestPart.ResultItems[id];

				if (topicRequestInfo.ResultId == 0) {
					Logger.Warning(
						"Multiple results for resolve and route id: {0}. Ignoring.",
						id);
					continue;
				}

				successfulResults.Add(
					new ResultIdAndResult<ResolveAndRouteResult>(topicRequestInfo.ResultId, result));

				topicRequestInfo.ResultId = 0;
			}
			RaiseOnResultEvent(status, successfulResults, guid);
		}
	}
}
