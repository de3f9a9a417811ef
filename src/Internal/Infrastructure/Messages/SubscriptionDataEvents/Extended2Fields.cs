/*
 * Combinable bit flags for extended fields; members use bits 0x10 to 0x80, and no member is zero.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents
{
  [Flags]
  internal enum Extended2Fields
  {
    E2FieldSeqno = 0x10,
    E2FieldPublisherId = 0x20,
    E2FieldDataSourceId = 0x40,
    E2FieldGroupId = 0x80
  }


}
