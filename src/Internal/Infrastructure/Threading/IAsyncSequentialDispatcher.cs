/*
 * Same Dispatch shape as IAsyncDispatcher but a distinct type, so neither can be passed where the
 * other is required.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Threading
{
  internal interface IAsyncSequentialDispatcher
  {
    void Dispatch(Action action);
  }
}
