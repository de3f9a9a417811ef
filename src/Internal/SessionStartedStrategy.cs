/*
 * Keeps one PlatformStatus per platform and groups those statuses into an ordered list of
 * consideration sets, so that a session start is judged from whole groups rather than from single
 * platforms. The same PlatformStatus objects are held both by the platformStatuses lookup and by
 * the sets. A transition applied through the lookup is therefore seen when the sets are scanned.
 * Connection events arrive through the success, failure and reset methods, AddAssociated and
 * MergePlatforms reshape the sets, and AreStartConditionsMet scans the sets in list order. Public
 * methods that touch shared state take the same lock, and the private helpers rely on their
 * callers already holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
  /// <summary>
  ///   Tracks the connection state of each platform and decides when the
  ///   start conditions of a session are met.
  /// </summary>
  internal class SessionStartedStrategy
  {
    private readonly Logger logger;

    // Ordered list of consideration sets; each set groups platforms of one cluster.
    private readonly List<Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus>> considerationList;
    /// <summary>
    /// Owns every known platform's status, including platforms added later as associated ones; a
    /// platform removed from its set by MergePlatforms stays here and keeps receiving transitions.
    /// </summary>
    private readonly Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus> platformStatuses;
    /// <summary>
    /// Compared with FailureCount in IsDiscoveringCluster; a single discovering platform with fewer
    /// failures than this keeps AreStartConditionsMet waiting.
    /// </summary>
    private readonly int maximumFailures;
    /// <summary>
    /// Guards both platformStatuses and the considerationList sets; Monitor locks are reentrant, so
    /// a nested lock from IsAlreadyInCluster inside SubscriptionManagementConnected does not
    /// deadlock.
    /// </summary>
    private readonly object @lock = new object();

    /// <summary>
    /// Gives each initial platform its own single-entry set in the order of the list, so earlier
    /// platforms take priority in AreStartConditionsMet.
    /// </summary>
    public SessionStartedStrategy(List<ConnectionContext.PlatformIdentifier> initialConnectionList, int maximumFailures, LoggerCreator loggerCreator)
    {
      considerationList = new List<Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus>>();
      platformStatuses = new Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus>();
      this.maximumFailures = maximumFailures;
      logger = loggerCreator.Create(nameof(SessionStartedStrategy));

      initialConnectionList.ForEach(platformId =>
      {
        PlatformStatus status;
        // A platform listed twice shares one status object but still gets a separate set per
        // occurrence.
        if (!platformStatuses.TryGetValue(platformId, out status))
        {
          status = new PlatformStatus();
          platformStatuses.Add(platformId, status);
        }
        var considerationSet = new Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus>(1) { { platformId, status } };
        considerationList.Add(considerationSet);
      });
    }

    /// <summary>
    /// Requires id to be a key of platformStatuses, or the indexer throws KeyNotFoundException. The
    /// caller only uses it when id is in no set, so Add does not hit a duplicate key.
    /// </summary>
    private IDictionary<ConnectionContext.PlatformIdentifier, PlatformStatus> AddUnfoundPlatformToSet(
        ConnectionContext.PlatformIdentifier id,
        IDictionary<ConnectionContext.PlatformIdentifier, PlatformStatus> set)
    {
      Precondition.ParameterNotNull(id, nameof(id));
      logger.Warning("{0} could not find platform {1}.", nameof(AddUnfoundPlatformToSet), id);
      set.Add(id, platformStatuses[id]);
      return set;
    }

    /// <summary>
    ///   Determine whether the session can be considered started.
    /// </summary>
    public bool AreStartConditionsMet()
    {
      // The first non-empty set that is decisive wins. A set holding any Unknown platform blocks
      // the start, a set holding any connected platform allows it, and a lone platform still
      // discovering below the failure limit blocks it. Any other set is passed over, for example
      // one whose platforms are all Attempted, so a later set can decide.
      lock (@lock)
      {
        foreach (var considerationSet in considerationList)
        {
          // Sets emptied by MergeConsiderationSets stay in the list and are skipped here.
          if (considerationSet == null || considerationSet.Count == 0) { continue; }

          if (ContainsPlatformInUnknownState(considerationSet.Values)) { return false; }
          // With maximumFailures 3 and sets [A] and [B], where A is Attempted and B is
          // ConnectedIsolated, the first set falls through and the second returns true.
          if (ContainsPlatformInConnectedState(considerationSet.Values)) { return true; }
          if (IsDiscoveringCluster(considerationSet.Values)) { return false; }
        }
      }
      return false;
    }

    /// <summary>
    /// Only a singleton set counts. A Discovering platform reached through Fail and then
    /// SubscriptionManagementConnected keeps its FailureCount, so with maximumFailures 3 and a
    /// count of 3 the set is passed over.
    /// </summary>
    private bool IsDiscoveringCluster(ICollection<PlatformStatus> considerationSet)
    {
      Precondition.ParameterNotNull(considerationSet, nameof(considerationSet));
      if (considerationSet.Count != 1) { return false; }

      PlatformStatus status = considerationSet.First();
      return status.ConnectionState == PlatformConnectionState.Discovering
          && status.FailureCount < maximumFailures;
    }

    private bool ContainsPlatformInConnectedState(ICollection<PlatformStatus> considerationSet)
    {
      Precondition.ParameterNotNull(considerationSet, nameof(considerationSet));
      return ContainsPlatformSatisfying(considerationSet, platformStatus =>
          platformStatus.ConnectionState == PlatformConnectionState.ConnectedLegacy
          || platformStatus.ConnectionState == PlatformConnectionState.ConnectedIsolated
          || platformStatus.ConnectionState == PlatformConnectionState.ConnectedCluster);
    }

    private bool ContainsPlatformInUnknownState(ICollection<PlatformStatus> considerationSet)
    {
      Precondition.ParameterNotNull(considerationSet, nameof(considerationSet));
      return ContainsPlatformSatisfying(considerationSet,
          platformStatus => platformStatus.ConnectionState == PlatformConnectionState.Unknown);
    }

    private bool ContainsPlatformSatisfying(ICollection<PlatformStatus> considerationSet, Predicate<PlatformStatus> predicate)
    {
      Precondition.ParameterNotNull(considerationSet, nameof(considerationSet));
      Precondition.ParameterNotNull(predicate, nameof(predicate));
      return considerationSet.Any(platformStatus => predicate(platformStatus));
    }

    /// <summary>
    /// A platform counts as clustered when its set has more than one member, which happens after
    /// AddAssociated or a merge.
    /// </summary>
    private bool IsAlreadyInCluster(ConnectionContext.PlatformIdentifier pid)
    {
      Precondition.ParameterNotNull(pid, nameof(pid));
      lock (@lock)
      {
        // Find returns null when no set contains pid, so that case is logged and reported as not
        // clustered.
        var considerationSet = considerationList.Find(platformMap => platformMap != null && platformMap.ContainsKey(pid));
        if (considerationSet == null)
        {
          logger.Warning("No consideration set contains platform: {0}", pid);
          return false;
        }
        return considerationSet.Count > 1;
      }
    }

    /// <summary>
    /// Allowed only from Unknown or Attempted; other states are logged as illegal and left
    /// unchanged.
    /// </summary>
    public void LegacySuccess(ConnectionContext.PlatformIdentifier legacyPlatform)
    {
      Precondition.ParameterNotNull(legacyPlatform, nameof(legacyPlatform));
      logger.Info("LegacySuccess called for {0}", legacyPlatform);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(legacyPlatform, out status))
        {
          logger.Info("Platform is unknown {0}", legacyPlatform);
          return;
        }

        // A platform already Discovering or connected cannot switch to a legacy connection.
        if (status.ConnectionState == PlatformConnectionState.Unknown
            || status.ConnectionState == PlatformConnectionState.Attempted)
        {
          status.LegacySuccess();
          return;
        }

        logger.Error("Illegal state transition from {0} to {1} attempted.",
            status.ConnectionState, PlatformConnectionState.ConnectedLegacy);
      }
    }

    /// <summary>
    /// Moves an Unknown or Attempted platform to Discovering. If the platform already shares a set
    /// with others, it goes straight to ConnectedCluster, because membership already proves the
    /// cluster.
    /// </summary>
    public void SubscriptionManagementConnected(ConnectionContext.PlatformIdentifier connectedPlatform)
    {
      Precondition.ParameterNotNull(connectedPlatform, nameof(connectedPlatform));
      logger.Info("SubscriptionManagementConnected called for {0}", connectedPlatform);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(connectedPlatform, out status))
        {
          logger.Info("Platform is unknown {0}", connectedPlatform);
          return;
        }

        if (status.ConnectionState == PlatformConnectionState.Unknown
            || status.ConnectionState == PlatformConnectionState.Attempted)
        {
          status.SubscriptionManagementConnected();
          // For sets [A, C], created by AddAssociated(A, C), a call for A ends in ConnectedCluster
          // instead of Discovering.
          if (IsAlreadyInCluster(connectedPlatform))
          {
            status.ClusterSuccess();
          }
        }
        else
        {
          logger.Error("Illegal state transition from {0} to {1} attempted.",
              status.ConnectionState, PlatformConnectionState.Discovering);
        }
      }
    }

    /// <summary>
    /// Only a Discovering platform can become ConnectedIsolated.
    /// </summary>
    public void IsolatedSuccess(ConnectionContext.PlatformIdentifier isolatedPlatform)
    {
      Precondition.ParameterNotNull(isolatedPlatform, nameof(isolatedPlatform));
      logger.Info("IsolatedSuccess called for {0}", isolatedPlatform);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(isolatedPlatform, out status))
        {
          logger.Info("Platform is unknown {0}", isolatedPlatform);
          return;
        }

        if (status.ConnectionState == PlatformConnectionState.Discovering)
        {
          status.IsolatedSuccess();
          return;
        }

        logger.Error("Illegal state transition from {0} to {1} attempted.",
            status.ConnectionState, PlatformConnectionState.ConnectedIsolated);
      }
    }

    /// <summary>
    /// A repeated cluster success is logged at verbose level and ignored. Any state other than
    /// Discovering or ConnectedCluster is reported as illegal.
    /// </summary>
    public void ClusterSuccess(ConnectionContext.PlatformIdentifier clusterPlatform)
    {
      Precondition.ParameterNotNull(clusterPlatform, nameof(clusterPlatform));
      logger.Info("ClusterSuccess called for {0}", clusterPlatform);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(clusterPlatform, out status))
        {
          logger.Info("Platform is unknown {0}", clusterPlatform);
          return;
        }

        switch (status.ConnectionState)
        {
          case PlatformConnectionState.Discovering:
            status.ClusterSuccess();
            break;
          case PlatformConnectionState.ConnectedCluster:
            logger.Verbose("State transition from {0} to {1} attempted and ignored.",
                status.ConnectionState, PlatformConnectionState.ConnectedCluster);
            break;
          default:
            logger.Error("Illegal state transition from {0} to {1} attempted.",
                status.ConnectionState, PlatformConnectionState.ConnectedCluster);
            break;
        }
      }
    }

    /// <summary>
    /// Main must already be known. An unknown associated platform gets a fresh Unknown status
    /// before the merge, which AddUnfoundPlatformToSet's indexer lookup depends on.
    /// </summary>
    public void AddAssociated(ConnectionContext.PlatformIdentifier main, ConnectionContext.PlatformIdentifier associated)
    {
      Precondition.ParameterNotNull(main, nameof(main));
      Precondition.ParameterNotNull(associated, nameof(associated));
      logger.Verbose("{0} called for {1} (main), {2} (associated)", nameof(AddAssociated), main, associated);
      lock (@lock)
      {
        if (!platformStatuses.ContainsKey(main))
        {
          logger.Warning("main not known, no platform added.");
          return;
        }

        if (!platformStatuses.ContainsKey(associated))
        {
          platformStatuses[associated] = new PlatformStatus();
        }

        // For sets [A] and [B], AddAssociated(A, C) yields [A, C] and [B]. The new Unknown status
        // of C then blocks AreStartConditionsMet when that set is reached.
        MergeConsiderationSets(main, associated);
      }
    }

    /// <summary>
    /// Linear scan that returns the first index holding pid, or -1; it reads the list without
    /// locking, so callers must hold the lock.
    /// </summary>
    private int FindSetContaining(ConnectionContext.PlatformIdentifier pid)
    {
      Precondition.ParameterNotNull(pid, nameof(pid));
      for (int index = 0; index < considerationList.Count; ++index)
      {
        if (considerationList[index].ContainsKey(pid)) { return index; }
      }
      return -1;
    }

    /// <summary>
    /// Returns the set now holding both ids, or null when neither is in any set. Entries from the
    /// later set move into the earlier one, so the merged group keeps the higher priority.
    /// </summary>
    private IDictionary<ConnectionContext.PlatformIdentifier, PlatformStatus> MergeConsiderationSets(
        ConnectionContext.PlatformIdentifier id1,
        ConnectionContext.PlatformIdentifier id2)
    {
      Precondition.ParameterNotNull(id1, nameof(id1));
      Precondition.ParameterNotNull(id2, nameof(id2));

      int index1 = FindSetContaining(id1);
      int index2 = FindSetContaining(id2);
      bool found1 = index1 != -1;
      bool found2 = index2 != -1;

      if (found1 && found2)
      {
        // Both ids already share a set, so nothing moves.
        if (index1 == index2) { return considerationList[index1]; }

        // Merge into the set that appears first in the list.
        Dictionary<ConnectionContext.PlatformIdentifier, PlatformStatus> source, target;
        if (index2 < index1)
        {
          source = considerationList[index1];
          target = considerationList[index2];
        }
        else
        {
          source = considerationList[index2];
          target = considerationList[index1];
        }

        foreach (var entry in source)
        {
          target[entry.Key] = entry.Value;
        }
        // The emptied source stays in the list, so the indices of the other sets do not shift.
        source.Clear();
        return target;
      }

      // When only one id has a set, the other is added to it through AddUnfoundPlatformToSet.
      if (found1) { return AddUnfoundPlatformToSet(id2, considerationList[index1]); }
      if (found2) { return AddUnfoundPlatformToSet(id1, considerationList[index2]); }

      logger.Warning("Could not find consideration sets for platforms {0} or {1}", id1, id2);
      return null;
    }

    /// <summary>
    /// Allowed from any state; it increments FailureCount and moves the platform to Attempted,
    /// which only a later success resets to zero.
    /// </summary>
    public void Fail(ConnectionContext.PlatformIdentifier failedPlatform)
    {
      Precondition.ParameterNotNull(failedPlatform, nameof(failedPlatform));
      logger.Info("Fail called for {0}", failedPlatform);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(failedPlatform, out status))
        {
          logger.Info("Platform is not known {0}", failedPlatform);
          return;
        }
        status.Fail();
      }
    }

    /// <summary>
    /// Folds the duplicate's set into the one holding platformToKeep and then drops the duplicate
    /// from it. For sets [A] and [B], MergePlatforms(B, A) leaves [A] and an empty set, while B's
    /// status remains in platformStatuses.
    /// </summary>
    public void MergePlatforms(ConnectionContext.PlatformIdentifier duplicatePlatform, ConnectionContext.PlatformIdentifier platformToKeep)
    {
      Precondition.ParameterNotNull(duplicatePlatform, nameof(duplicatePlatform));
      Precondition.ParameterNotNull(platformToKeep, nameof(platformToKeep));
      logger.Verbose("{0} called for {1} (duplicate), {2} (to keep)", nameof(MergePlatforms), duplicatePlatform, platformToKeep);
      lock (@lock)
      {
        // An unknown duplicate is ignored without logging.
        if (!platformStatuses.ContainsKey(duplicatePlatform)) { return; }

        var mergedSet = MergeConsiderationSets(platformToKeep, duplicatePlatform);
        if (mergedSet != null)
        {
          // Removing the duplicate stops its state from counting toward the start conditions of
          // the merged set.
          mergedSet.Remove(duplicatePlatform);
          return;
        }

        logger.Warning("{0} failed to find consideration set for platforms {1} or {2}",
            nameof(MergePlatforms), platformToKeep, duplicatePlatform);
      }
    }

    /// <summary>
    /// The bool distinguishes an unknown platform (false, with Unknown as a placeholder) from a
    /// known platform that is in the Unknown state (true).
    /// </summary>
    public bool GetPlatformConnectionState(out PlatformConnectionState state, ConnectionContext.PlatformIdentifier platformId)
    {
      Precondition.ParameterNotNull(platformId, nameof(platformId));
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(platformId, out status))
        {
          logger.Info("Platform is unknown {0}", platformId);
          state = PlatformConnectionState.Unknown;
          return false;
        }
        state = status.ConnectionState;
        return true;
      }
    }

    /// <summary>
    /// Restores Unknown with zero failures, without touching set membership. The platform's set
    /// then blocks AreStartConditionsMet again once it is reached.
    /// </summary>
    public void Reset(ConnectionContext.PlatformIdentifier platformId)
    {
      logger.Debug("Resetting platform {0}", platformId);
      lock (@lock)
      {
        PlatformStatus status;
        if (!platformStatuses.TryGetValue(platformId, out status))
        {
          logger.Debug("Unknown platform {0}", platformId);
          return;
        }
        status.Reset();
      }
    }

    /// <summary>
    /// Mutable per-platform record that is shared by reference between the lookup and the sets; its
    /// setters are private, so state changes only through the transition methods below.
    /// </summary>
    private class PlatformStatus
    {
      public int FailureCount { get; private set; }

      public PlatformConnectionState ConnectionState { get; private set; }

      public PlatformStatus() { Initialize(); }

      public void Fail()
      {
        ++FailureCount;
        ConnectionState = PlatformConnectionState.Attempted;
      }

      public void LegacySuccess()
      {
        FailureCount = 0;
        ConnectionState = PlatformConnectionState.ConnectedLegacy;
      }

      /// <summary>
      /// Unlike the success transitions, this leaves FailureCount as it is, which is what
      /// IsDiscoveringCluster compares with maximumFailures.
      /// </summary>
      public void SubscriptionManagementConnected()
      {
        ConnectionState = PlatformConnectionState.Discovering;
      }

      public void IsolatedSuccess()
      {
        FailureCount = 0;
        ConnectionState = PlatformConnectionState.ConnectedIsolated;
      }

      public void ClusterSuccess()
      {
        FailureCount = 0;
        ConnectionState = PlatformConnectionState.ConnectedCluster;
      }

      public void Reset() { Initialize(); }

      private void Initialize()
      {
        FailureCount = 0;
        ConnectionState = PlatformConnectionState.Unknown;
      }
    }

    /// <summary>
    /// Unknown is 0, so it is also the default value of the enum.
    /// </summary>
    public enum PlatformConnectionState
    {
      Unknown = 0,
      Attempted = 1,
      Discovering = 2,
      ConnectedLegacy = 3,
      ConnectedIsolated = 4,
      ConnectedCluster = 5,
    }
  }
}
