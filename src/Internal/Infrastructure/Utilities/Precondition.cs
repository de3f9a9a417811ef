using System;
using System.Diagnostics;
using Talrotrolp.Bravelor.Internal.Logging;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Checks made on entry to a method: a null argument throws, a broken condition ends the
    /// process through JaltetraAssert, or is only logged where the caller goes on.
    /// </summary>
    internal static class Precondition
    {
        private static readonly Logging.Logger Logger =
            LoggerCreator.CreateUnscoped("Precondition");

        [AssertionMethod]
        public static void ParameterNotNull<T>(
            [AssertionCondition(AssertionConditionType.IS_NOT_NULL)]
            [CanBeNull] T argument,
            [NotNull] string parameterName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        [AssertionMethod]
        public static void Release([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
        {
            JaltetraAssert.Release(condition, message);
        }

        public static void ReleaseLogAndContinue(bool condition, string message)
        {
            if (!condition && Logging.Logger.IsLoggable(TraceLevel.Error))
            {
                Logger.Error(message);
            }
        }
    }
}
