/*
 * Indexes topics both by id and by their normalized topic string, rebuilt with the service's own
 * name, creating topics through the factory when needed. Every public method is synchronized on
 * the instance, so the two maps change together under one lock. findOrAdd looks the service up in
 * the service manager and returns null, not an exception, when it cannot resolve a topic.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.ServiceManagement;

namespace Talrotrolp.Bravelor.Internal
{
    internal class TopicImplRegistry
    {
        private readonly Dictionary<long, TopicImpl>         d_topicIdMap;
        private readonly Dictionary<TopicString.Normalized, TopicImpl>  d_resolvedUtsMap;
        private readonly TopicImplFactory                    d_topicFactory;
        private readonly IServiceManager                    d_serviceManager;
        private readonly Logger                             logger;

        /// <summary>
        /// Caller must hold the instance lock, as the synchronized methods do. It writes both maps
        /// so an id lookup and a topic-string lookup reach the same object; an existing entry under
        /// either key is overwritten.
        /// </summary>
        private void addTopicToMaps_unlocked(TopicImpl topic)
        {
            d_topicIdMap[topic.TopicId] = topic;
            d_resolvedUtsMap[topic.NormalizedTopic] = topic;
        }
        
        public TopicImplRegistry(
            IServiceManager serviceManager,
            LoggerCreator loggerCreator)
        {
            d_topicIdMap = new Dictionary<long, TopicImpl>();
            d_resolvedUtsMap = new Dictionary<TopicString.Normalized, TopicImpl>();
            // With -1 as the start, the first generated id is -2.
            d_topicFactory = new TopicImplFactory(-1L);
            d_serviceManager = serviceManager;
            logger = loggerCreator.Create("TopicImplRegistry");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public TopicImpl find(long topicId)
        {
            if (d_topicIdMap.TryGetValue(topicId, out var ret))
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// When the rebuilt topic string is already mapped, the existing topic is returned
        /// unchanged, so its UserTopic stays the one from its first creation. Returns null when the
        /// service name cannot be extracted, the service is unknown or unregistered, or the string
        /// cannot be rebuilt.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TopicImpl findOrAdd(
            TopicString.FromUser   userTopic,
            TopicString.Normalized normalizedTopic)
        {
            string             serviceName = null;
            ServiceImplementation.ServiceImpl service;
            TopicString.Normalized             resolvedUts;

            try
            {
                serviceName = TopicString.Util.getServiceName(normalizedTopic);
            }
            catch (System.ArgumentException e)
            {
                logger.Warning(
                    "Unable to extract service name from uts {0}",
                    normalizedTopic,
                    e);

                return null;
            }

            service = d_serviceManager.GetService(serviceName);
            if (service == null || !service.IsRegistered)
            {
                logger.Warning(
                    "Unable to create Topic on unknown service {0}",
                    serviceName, null);
                return null;
            }

            try
            {
                // The map key is rebuilt with the name the service object reports, not the string
                // extracted above.
                resolvedUts = TopicString.Util.cloneWithServiceName(
                    normalizedTopic,
                    service.Name);
            }
            catch (System.ArgumentException e)
            {
                logger.Warning(
                    "Unable to extract topic name from uts {0}",
                    userTopic,
                    e);

                return null;
            }

            var ret = default(TopicImpl);
            if (d_resolvedUtsMap.TryGetValue(resolvedUts, out ret))
            {
                return ret;
            }

            ret = d_topicFactory.MakeTopic(
                userTopic,
                resolvedUts,
                service);

            addTopicToMaps_unlocked(ret);
            return ret;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<long, TopicImpl> getTopicIdMap()
        {
            // Returns a copy, so callers can iterate without the lock; the TopicImpl objects
            // inside are still shared.
            return new Dictionary<long, TopicImpl>(d_topicIdMap);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<TopicImpl> findTopics(ServiceImplementation.ServiceImpl service)
        {
            List<TopicImpl> retval = new List<TopicImpl>();
            foreach (TopicImpl topic in d_topicIdMap.Values)
            {
                // Matches by reference, not by equality.
                if (ReferenceEquals(topic.Service, service))
                {
                    retval.Add(topic);
                }
            }

            return retval;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public TopicImpl removeTopic(long topicId)
        {
            if (d_topicIdMap.TryGetValue(topicId, out var removedTopic))
            {
                d_topicIdMap.Remove(topicId);
                d_resolvedUtsMap.Remove(removedTopic.NormalizedTopic);
            }

            return removedTopic;
        }
    }
}
