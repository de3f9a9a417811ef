/*
 * Creates an IBackOffRetry around the Action to rerun, returned inside a DisposableInstance
 * wrapper.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IBackOffRetryFactory
    {
        DisposableInstance<IBackOffRetry> CreateInstance(Action retryFunction, LoggerCreator loggerCreator);
    }
}
