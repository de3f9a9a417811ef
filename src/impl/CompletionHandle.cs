/*
 * Declares a one-method callback interface that receives a result object.
 */
namespace Talrotrolp.Bravelor.impl
{
    using Talrotrolp.Bravelor.impl.infr.util;

    public interface CompletionHandle {
           void InvokeCompletion(object result);
    };
}
