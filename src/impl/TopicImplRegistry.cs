/*
 * Keeps the topics of one session indexed two ways, by topic id and by a "service/topic" name, and
 * creates the ones that are missing. Each public method locks the instance through
 * MethodImplOptions.Synchronized, and addTopicToMaps_unlocked relies on its caller holding that
 * lock. A topic is created only when the service named in the string is known to the service
 * manager. Parse failures and unknown services are logged as warnings and return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {
	
	internal class TopicImplRegistry {
		
	    private IDictionary<long, TopicImpl> d_topicIdMap;
	    private IDictionary<string, TopicImpl> d_resolvedUtsMap;
	    private TopicImplFactory d_topicFactory;
	    private ServiceManager d_serviceManager;
	    private Logger d_logger;
		
		/// <summary>
		/// Indexer assignment replaces any topic already stored under the same id or name instead
		/// of throwing.
		/// </summary>
		private void addTopicToMaps_unlocked(TopicImpl topic) {
			d_topicIdMap[topic.topicId()] = topic;
			d_resolvedUtsMap[topic.resolvedUts()] = topic;
		}
		
		public TopicImplRegistry(ServiceManager serviceManager, int sessionId) {
			d_topicIdMap = new Dictionary<long, TopicImpl>();
			d_resolvedUtsMap = new Dictionary<string, TopicImpl>();
			// Locally created topics therefore get ids starting at -2.
			d_topicFactory = new TopicImplFactory(-1);
			d_serviceManager = serviceManager;
			d_logger = Logger.getLogger("bravelor.ProviderSession.TopicImplRegistry." + sessionId);
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public TopicImpl find(long topicId) {
			TopicImpl retVal;
			if (d_topicIdMap.TryGetValue(topicId, out retVal)) {
				return retVal;
			} else {
				return null;
			}
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public TopicImpl findOrAdd(string resolvedUts) {
			string serviceName = null;
			try {
				serviceName = TopicStringUtil.getServiceName(resolvedUts);
			} catch(ArgumentException e) {
				d_logger.log(TraceLevel.Warning, "Unable to extract service name from uts " + resolvedUts, e);
				return null;
			}
			ServiceImpl service = d_serviceManager.getService(serviceName);
			// the provider is attempting to create a topic on a service that doesn't exist
			// this is not allowed because we have to assign a topicID, which is bound to a service
			if(service == null) {
				d_logger.warning("Unable to create Topic on unknown service " + serviceName);
				return null;
			}
			string topicName = null;
			try {
				topicName = TopicStringUtil.extractTopicFromUts(resolvedUts);
			} catch(ArgumentException e) {
				d_logger.log(TraceLevel.Warning, "Unable to extract topic name from uts " + resolvedUts, e);
				return null;
			}
			// The name key is rebuilt from service.Name and the extracted topic, so two input
			// strings that resolve to the same service and topic share one entry. The new topic
			// keeps the input string as its uts and this key as its resolvedUts.
			string serviceAndTopicName = service.Name + "/" + topicName;
			
			TopicImpl retVal = null;
			if (d_resolvedUtsMap.TryGetValue(serviceAndTopicName, out retVal)) {
				return retVal;
			}

			// Topics created through this overload get a locally generated negative id.
			retVal = d_topicFactory.makeTopic(resolvedUts, serviceAndTopicName, service);
			addTopicToMaps_unlocked(retVal);
			return retVal;
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public TopicImpl findOrAdd(string resolvedUts, long topicId) {
			TopicImpl retVal = null;
			// Only the id map is checked here. If the name is already mapped to a topic with a
			// different id, the name entry is replaced by the new topic, while the older topic
			// stays reachable by its id.
			if (d_topicIdMap.TryGetValue(topicId, out retVal)) {
				return retVal;
			}

			string serviceName = null;
			try {
				serviceName = TopicStringUtil.getServiceName(resolvedUts);
			} catch(ArgumentException e) {
				d_logger.log(TraceLevel.Warning, "Unable to extract service name from uts " + resolvedUts, e);
				return null;
			}
			ServiceImpl service = d_serviceManager.getService(serviceName);
			// the provider is attempting to create a topic on a service that doesn't exist
			// this is not allowed because we have to assign a topicID, which is bound to a service
			if(service == null) {
				d_logger.warning("Unable to create Topic on unknown service " + serviceName);
				return null;
			}
			string topicName = null;
			try {
				topicName = TopicStringUtil.extractTopicFromUts(resolvedUts);
			} catch(ArgumentException e) {
				d_logger.log(TraceLevel.Warning, "Unable to extract topic name from uts " + resolvedUts, e);
				return null;
			}
			string serviceAndTopicName = service.Name + "/" + topicName;
			
			// not present, construct and add to the maps
			retVal = d_topicFactory.makeTopic(resolvedUts, serviceAndTopicName, topicId, service);
			addTopicToMaps_unlocked(retVal);
			return retVal;
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Dictionary<long, TopicImpl> getTopicIdMap() {
			// Returns a copy so callers can iterate without holding the lock; the TopicImpl
			// objects inside are shared, not copied.
			return new Dictionary<long, TopicImpl>(d_topicIdMap);
		}
		
	}
}
