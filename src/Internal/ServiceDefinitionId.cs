/*
 * Identifies a service definition by a name and a version string. Equality requires both parts to
 * match, the hash is built from the same two fields, ToString gives a bracketed display form, and
 * compareVersion compares versions numerically field by field. The fields are readonly, which
 * suits the instances' use as Hashtable keys in ServiceDefinitionManager.
 */
using System;
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal;

internal class ServiceDefinitionId
{
    private readonly string d_svcDefinitionName;
    private readonly string d_svcDefinitionVersion;

    public ServiceDefinitionId(string svcDefinitionName,
        string svcDefinitionVersion)
    {
        d_svcDefinitionName = svcDefinitionName;
        d_svcDefinitionVersion = svcDefinitionVersion;
    }

    //-------------------------------------------------------------------------
    public ServiceDefinitionId(string svcDefinitionName)
    {
        d_svcDefinitionName = svcDefinitionName;
        // A name-only id carries the empty version. Equals treats it as distinct from any
        // non-empty version, ToString prints it without an underscore, and compareVersion throws
        // FormatException on it because int.Parse cannot read an empty field.
        d_svcDefinitionVersion = string.Empty;
    }

    //-------------------------------------------------------------------------
    public string svcDefinitionName()
    {
        return d_svcDefinitionName;
    }

    //-------------------------------------------------------------------------
    public string svcDefinitionVersion()
    {
        return d_svcDefinitionVersion;
    }

    //-------------------------------------------------------------------------
    public override bool Equals(object other)
    {
        // Both name and version must match; null or any other type yields false.
        if (other is ServiceDefinitionId otherDefId)
        {
            return d_svcDefinitionName.EqualsOrdinal(otherDefId.d_svcDefinitionName) &&
                                d_svcDefinitionVersion.EqualsOrdinal(otherDefId.d_svcDefinitionVersion);
        }

        return false;
    }

    //-------------------------------------------------------------------------
    public int compareVersion(ServiceDefinitionId other)
    {
        // Versions are only comparable for the same name. This check uses string.CompareTo, which
        // is culture-sensitive, while Equals uses EqualsOrdinal.
        if(d_svcDefinitionName.CompareTo(other.d_svcDefinitionName) != 0)
        {
            throw new ArgumentException("incomparable ServiceDefinitionId");
        }

        // split version strings by '.' and compare the values in each field
        var splitVersion = d_svcDefinitionVersion.Split('.');
        var otherSplitVersion = other.d_svcDefinitionVersion.Split('.');

        var lenCommon = splitVersion.Length > otherSplitVersion.Length
            ? otherSplitVersion.Length
            : splitVersion.Length;

        for(var i = 0; i < lenCommon; ++i)
        {
            // Each field is parsed as an integer, so 1.10 ranks above 1.9. The result is the raw
            // difference of the first unequal fields: 1.7 against 1.4 gives 3. Callers should
            // therefore test only the sign. A non-numeric field throws FormatException.
            var compareAtField = int.Parse(splitVersion[i], CultureInfo.InvariantCulture) -
                int.Parse(otherSplitVersion[i], CultureInfo.InvariantCulture);
            if (compareAtField != 0)
            {
                return compareAtField;
            }
        }

        // if versions have unequal numbers of fields then
        // the one with more fields is lexicographically greater
        // as long as all the extra fields are not 0
        if (splitVersion.Length == otherSplitVersion.Length)
        {
            return 0;
        }

        // When this side has more fields, the first non-zero extra field is returned as is: 1.2.3
        // against 1.2 gives 3, while 1.2.0 against 1.2 falls through to 0.
        if (splitVersion.Length > otherSplitVersion.Length)
        {
            for (var i = lenCommon; i < splitVersion.Length; ++i)
            {
                if (int.Parse(splitVersion[i], CultureInfo.InvariantCulture) != 0)
                {
                    return int.Parse(splitVersion[i], CultureInfo.InvariantCulture);
                }
            }
        }
        else
        {
            // The mirror case negates: 1.2 against 1.2.5 gives -5.
            for (var i = lenCommon; i < otherSplitVersion.Length; ++i)
            {
                if(int.Parse(otherSplitVersion[i], CultureInfo.InvariantCulture) != 0)
                {
                    return -1 * int.Parse(otherSplitVersion[i], CultureInfo.InvariantCulture);
                }
            }
        }

        // identical to the point where all extra versions are 0
        return 0;
    }

    //-------------------------------------------------------------------------
    public override int GetHashCode()
    {
        // Hashes the same two fields that Equals compares, which keeps hashing in line with
        // equality for Hashtable keys.
        return (int)HashCode<ServiceDefinitionId>.Hash(d_svcDefinitionName)
                                            .Hash(d_svcDefinitionVersion);
    }

    //-------------------------------------------------------------------------
    public override string ToString()
    {
        // A null version also takes this branch. A name svc with version 2.1 prints as [svc_2.1],
        // and with no version as [svc].
        if (string.IsNullOrEmpty(d_svcDefinitionVersion))
        {
            return "[" + d_svcDefinitionName
                + "]";
        }

        return "[" + d_svcDefinitionName + "_" + d_svcDefinitionVersion + "]";
    }
}
