/*
 * Hands an Action to the implementation to be run.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Threading
{
  internal interface IAsyncDispatcher
  {
    void Dispatch(Action action);
  }
}
