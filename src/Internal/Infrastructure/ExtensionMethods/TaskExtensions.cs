using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
  internal static class TaskExtensions
  {
    /// <summary>
    /// Returns the equivalent asynchronous operation that can be called via the pattern used in the .NET Framework 4
    /// (see .NET Framework 1.0 Asynchronous Programming Design Pattern MSDN Documentation). For example: 
    /// https://msdn.microsoft.com/en-us/library/8f0e627b(v=vs.100).aspx
    /// </summary>
    /// <typeparam name="TResult">The type of the result of the source task.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="callback">The delegate that is to be invoked at when the operation completes.</param>
    /// <param name="state">The user defined state to be passed along when the operation completes. </param>
    /// <returns>
    /// An IAsyncResult that represents the asynchronous operation.
    /// </returns>
    public static IAsyncResult ToApm<TResult>(
      this Task<TResult> task,
      AsyncCallback callback,
      object state)
    {
      Precondition.ParameterNotNull(task, nameof (task));
      // The state is stored on the task so that AsyncState on the returned IAsyncResult carries
      // the caller's value.
      TaskCompletionSource<TResult> tcs = new TaskCompletionSource<TResult>(state);
      _ = task.ContinueWith(antecedent =>
      {
        if (antecedent.IsFaulted)
        {
          AggregateException exception = antecedent.Exception;
          // Unwraps the inner exceptions so the returned task faults with the originals rather
          // than a nested AggregateException.
          tcs.TrySetException((IEnumerable<Exception>) exception.InnerExceptions);
        }
        else if (antecedent.IsCanceled)
        {
          tcs.TrySetCanceled();
        }
        else
        {
          // Reading Result here cannot block, because the antecedent has already run to
          // completion.
          TResult resultCopy = antecedent.Result;
          tcs.TrySetResult(resultCopy);
        }
        // The callback runs only after the result is set, so an End call made inside it sees a
        // finished task carrying the caller's state.
        callback?.Invoke((IAsyncResult) tcs.Task);
      }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
      return (IAsyncResult) tcs.Task;
    }

    /// <summary>
    /// Returns the equivalent asynchronous operation that can be called via the pattern used in the .NET Framework 4
    /// (see .NET Framework 1.0 Asynchronous Programming Design Pattern MSDN Documentation). For example: 
    /// https://msdn.microsoft.com/en-us/library/8f0e627b(v=vs.100).aspx
    /// </summary>
    /// <param name="task">The source task.</param>
    /// <param name="callback">The delegate that is to be invoked at when the operation completes.</param>
    /// <param name="state">The user defined state to be passed along when the operation completes. </param>
    /// <returns>
    /// An IAsyncResult that represents the asynchronous operation.
    /// </returns>
    public static IAsyncResult ToApm(
      this Task task,
      AsyncCallback callback,
      object state)
    {
      Precondition.ParameterNotNull(task, nameof (task));
      Talrotrolp.Bravelor.Internal.Infrastructure.Components.TaskCompletionSource tcs = new Talrotrolp.Bravelor.Internal.Infrastructure.Components.TaskCompletionSource(state);
      _ = task.ContinueWith(antecedent =>
      {
        if (antecedent.IsFaulted)
        {
          AggregateException exception = antecedent.Exception;
          tcs.TrySetException((IEnumerable<Exception>) exception.InnerExceptions);
        }
        else if (antecedent.IsCanceled)
        {
          tcs.TrySetCanceled();
        }
        else
        {
          // The antecedent finished without fault or cancel, so this wait returns at once.
          antecedent.Wait();
          tcs.TrySetComplete();
        }
        // As in the generic overload, the callback fires only after the completion source has been
        // settled.
        callback?.Invoke((IAsyncResult) tcs.Task);
      }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
      return (IAsyncResult) tcs.Task;
    }
  }
}
