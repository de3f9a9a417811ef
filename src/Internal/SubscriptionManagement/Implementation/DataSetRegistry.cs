/*
 * Indexes data-set/subscription pairs for each connection in two ways: by stream id, where several
 * pairs can share one id in a set, and by stream handle, where each handle maps to a single pair.
 * AddDataSet writes both indexes and RemoveDataSet undoes both, while the list lookups read the id
 * index and GetDataSet reads the handle index. A data set whose stream id is -1 goes only into the
 * id index, so it can never be found by handle. Removing a connection drops its entries from both
 * indexes at once.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;
using static Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods.DictionaryExtensions;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation {
    internal class DataSetRegistry {
        /// <summary>
        /// Outer key is the connection, inner key the stream id; the hash set collapses pairs that
        /// compare equal, so adding the same pair twice keeps one copy.
        /// </summary>
        private readonly Dictionary<ConnectionContext, Dictionary<long, HashSet<Pair<DataSetInfo, SubscriptionInfo>>>> streamIdDataSetRegistry;
        /// <summary>
        /// Same connection keying, but one pair per stream handle, so the last pair stored under a
        /// handle is the only one reachable.
        /// </summary>
        private readonly Dictionary<ConnectionContext, Dictionary<long, Pair<DataSetInfo, SubscriptionInfo>>> streamHandleDataSetRegistry;

        public DataSetRegistry() {
            streamIdDataSetRegistry = new Dictionary<ConnectionContext, Dictionary<long, HashSet<Pair<DataSetInfo, SubscriptionInfo>>>>();
            streamHandleDataSetRegistry = new Dictionary<ConnectionContext, Dictionary<long, Pair<DataSetInfo, SubscriptionInfo>>>();
        }

        public void AddDataSet([NotNull] DataSetInfo dataSet, SubscriptionInfo subInfo) {
            Precondition.ParameterNotNull(dataSet, "dataSet");
            var newDataSet = new Pair<DataSetInfo, SubscriptionInfo>(dataSet, subInfo);
            ConnectionContext connection = dataSet.Connection;
            long streamId = dataSet.StreamId;
            long streamHandle = dataSet.StreamHandle;
            // The per-connection inner map is created on first use for that connection, so callers
            // never have to register a connection first.
            streamIdDataSetRegistry.GetValueOrStoreNew(connection).AddToSet(streamId, newDataSet);
            if (streamId != -1L) {
                // Dictionary.Add throws ArgumentException if this connection already holds a pair
                // under the same handle, so handles must be unique per connection while
                // registered.
                streamHandleDataSetRegistry.GetValueOrStoreNew(connection).Add(streamHandle, newDataSet);
            }
        }

        public void RemoveDataSet([NotNull] DataSetInfo dataSet, SubscriptionInfo subInfo) {
            Precondition.ParameterNotNull(dataSet, "dataSet");
            ConnectionContext connection = dataSet.Connection;
            // A data set without a connection was never indexed under one, so there is nothing to
            // remove.
            if (connection == null) {
                return;
            }

            var removingDataSet = new Pair<DataSetInfo, SubscriptionInfo>(dataSet, subInfo);
            long streamId = dataSet.StreamId;
            long streamHandle = dataSet.StreamHandle;
            // The null-conditional turns removal for an unknown connection into a no-op instead of
            // an exception.
            streamIdDataSetRegistry.GetValueOrDefault(connection)?.RemoveFromSet(streamId, removingDataSet);
            if (streamId != -1L) {
                // Removes whatever pair is stored under the handle, without checking that it is
                // the pair being removed.
                streamHandleDataSetRegistry.GetValueOrDefault(connection)?.Remove(streamHandle);
            }
        }

        /// <summary>
        /// Every data set in the list is removed paired with the same subscription.
        /// </summary>
        public void RemoveDataSets(IList<DataSetInfo> dataSetsToRemove, SubscriptionInfo subInfo) {
            foreach (DataSetInfo dataSetInfo in dataSetsToRemove) {
                RemoveDataSet(dataSetInfo, subInfo);
            }
        }

        public void RemoveDataSets(ConnectionContext connectionContext) {
            streamIdDataSetRegistry.Remove(connectionContext);
            streamHandleDataSetRegistry.Remove(connectionContext);
        }

        /// <summary>
        /// A null predicate keeps every pair, so this returns all pairs for the connection.
        /// </summary>
        public List<Pair<DataSetInfo, SubscriptionInfo>> GetDataSets(ConnectionContext connectionContext) {
            return GetFilteredDataSets(connectionContext, null);
        }

        public List<Pair<DataSetInfo, SubscriptionInfo>> GetDataSets([NotNull] ConnectionContext connectionContext, long streamId) {
            Precondition.ParameterNotNull(connectionContext, "connectionContext");
            var dataSets = new List<Pair<DataSetInfo, SubscriptionInfo>>();
            // Copied into a fresh list so callers can change the result without touching the
            // registry; an unknown connection or id gives an empty list.
            var hashSet = streamIdDataSetRegistry.GetValueOrDefault(connectionContext)?.GetValueOrDefault(streamId);
            if (hashSet != null) {
                dataSets.AddRange(hashSet);
            }

            return dataSets;
        }

        public List<Pair<DataSetInfo, SubscriptionInfo>> GetFilteredDataSets([NotNull] ConnectionContext connectionContext, System.Predicate<DataSetInfo> filterPredicate) {
            Precondition.ParameterNotNull(connectionContext, "connectionContext");
            var dictionary = streamIdDataSetRegistry.GetValueOrDefault(connectionContext);
            // Flattens every stream id's set into one list; the predicate sees only the data set
            // half of each pair, and an unknown connection yields an empty list.
            return dictionary
                ?.SelectMany(dataSetsPerStreamId => dataSetsPerStreamId.Value)
                 .Where(dataSet => filterPredicate?.Invoke(dataSet.First) ?? true)
                 .ToList() ?? new List<Pair<DataSetInfo, SubscriptionInfo>>();
        }

        public Pair<DataSetInfo, SubscriptionInfo> GetDataSet([NotNull] ConnectionContext connectionContext, long streamHandle) {
            Precondition.ParameterNotNull(connectionContext, "connectionContext");
            var dictionary = streamHandleDataSetRegistry.GetValueOrDefault(connectionContext);
            // Returns null when either the connection or the handle is not registered.
            return dictionary?.GetValueOrDefault(streamHandle);
        }
    }
}
