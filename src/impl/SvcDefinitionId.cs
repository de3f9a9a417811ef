/*
 * Identifies a service definition by name plus version. Two ids are equal only when both strings
 * match by String.Equals, and the hash adds the two string hashes, so equal ids hash alike.
 * ToString renders name "a" with version "2" as "[a_2]". Both fields must be non-null for Equals
 * and GetHashCode.
 */
using System;
namespace Talrotrolp.Bravelor.impl
{
	class SvcDefinitionId
	{
		private string d_svcDefinitionName;
		private string d_svcDefinitionVersion;
		
		public SvcDefinitionId(string svcDefinitionName, string svcDefinitionVersion)
		{
			d_svcDefinitionName = svcDefinitionName;
			d_svcDefinitionVersion = svcDefinitionVersion;
		}
		
		public string svcDefinitionName()
		{
			return d_svcDefinitionName;
		}
		
		public string svcDefinitionVersion()
		{
			return d_svcDefinitionVersion;
		}
		
		public override bool Equals(System.Object other)
		{
			if (other is SvcDefinitionId)
			{
				SvcDefinitionId otherDef = (SvcDefinitionId) other;
				return (d_svcDefinitionName.Equals(otherDef.d_svcDefinitionName) && (d_svcDefinitionVersion.Equals(otherDef.d_svcDefinitionVersion)));
			}
            return false;
		}
		
		public override int GetHashCode()
		{
			return (d_svcDefinitionName.GetHashCode() + d_svcDefinitionVersion.GetHashCode());
		}
		
		public override string ToString()
		{
			return "[" + d_svcDefinitionName + "_" + d_svcDefinitionVersion + "]";
		}
	}
}
