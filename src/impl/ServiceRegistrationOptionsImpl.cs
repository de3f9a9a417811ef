/*
 * Holds the group id and priority used when registering a service, defaulting to null and
 * int.MaxValue; the setters cap the group id at 64 characters and ignore negative priorities.
 */
using System;

namespace Talrotrolp.Bravelor.impl
{
  class ServiceRegistrationOptionsImpl
  {
    private string d_groupId;
    private int d_priority = DEFAULT_PRIORITY;

    public sealed class ServiceRegistrationOptionsImplUtil
    {
        public static string generateUniqueGroupId()
        {
            // A new random GUID string of 36 characters, which fits within MAX_GROUP_ID_SIZE.
            return Guid.NewGuid().ToString();
        }
    }

    public ServiceRegistrationOptionsImpl()
    {
        d_groupId = null;
        d_priority = DEFAULT_PRIORITY;
    }

    public string groupId()
    {
        return d_groupId;
    }

    public int servicePriority()
    {
        return d_priority;
    }

    public void setGroupId(string groupId)
    {
      if (groupId != null) 
      {
        if (groupId.Length > MAX_GROUP_ID_SIZE)
        {
          // A 100-character id keeps only its first 64 characters.
          d_groupId = groupId.Substring(0, MAX_GROUP_ID_SIZE);
        }
        else 
        {
          d_groupId = groupId;
        }
      }
      else 
      {
          d_groupId = null;
      }
    }

    public void setServicePriority(int priority)
    {
      // Negative values are ignored and the previous priority is kept.
      if (priority < 0) {
        return;
      }

      d_priority = priority;
    }

    public const int DEFAULT_PRIORITY = int.MaxValue;
    public const int MAX_GROUP_ID_SIZE = 64;
  }
}
