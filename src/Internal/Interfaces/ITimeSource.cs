/*
 * Disposable clock that reports the current time as milliseconds and as a DateTime.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface ITimeSource : IDisposable
  {
    long currentTimeMillis();
    DateTime getDateTime();
  }
}
