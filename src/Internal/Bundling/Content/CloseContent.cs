/*
 * Value object that identifies a close request by its stream handle alone; Equals and GetHashCode
 * both use only StreamHandle, so two instances built with the same handle compare equal and hash
 * alike.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
  internal class CloseContent : IEquatable<CloseContent>
  {
    public CloseContent(long streamHandle)
    {
      StreamHandle = streamHandle;
    }

    public long StreamHandle { get; }

    public override bool Equals(object obj)
    {
      return ObjectEx.EqualsClass(this, obj);
    }

    public bool Equals(CloseContent other)
    {
      if (other == null)
      {
        return false;
      }
      return StreamHandle == other.StreamHandle;
    }

    public override int GetHashCode()
    {
      return (int)HashCode<CloseContent>.Hash(StreamHandle);
    }
  }
}
