/*
 * Lets code await a WaitHandle by turning its signal into a task that a thread-pool wait callback
 * completes.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
  internal static class WaitHandleExtensions
  {
    public static TaskAwaiter GetAwaiter(this WaitHandle waitHandle) => waitHandle.ToTask().GetAwaiter();

    public static Task ToTask(this WaitHandle waitHandle)
    {
      Precondition.ParameterNotNull(waitHandle, nameof (waitHandle));
      Talrotrolp.Bravelor.Internal.Infrastructure.Components.TaskCompletionSource tcs = new Talrotrolp.Bravelor.Internal.Infrastructure.Components.TaskCompletionSource();
      ManualResetEventSlim mres = new ManualResetEventSlim(false);
      // Waits with no timeout (-1) and fires once, so the callback completes the task only when
      // the handle is signaled.
      RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(waitHandle, (state, timedout) => tcs.TrySetComplete(), (object) null, -1, true);
      mres.Set();
      return tcs.Task.ContinueWith(antecedent =>
      {
        // Blocks until mres.Set has run, because the handle may fire before
        // RegisterWaitForSingleObject returns and assigns registration.
        mres.Wait();
        mres.Dispose();
        registration.Unregister((WaitHandle) null);
        antecedent.Wait();
      });
    }
  }
}
