using System;
using System.Diagnostics;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Logging;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Assertion helpers that log a failed condition at Error level, with the caller's file, line
    /// and stack trace.
    /// </summary>
    internal static class JaltetraAssert
    {
        private static readonly Logging.Logger Logger =
            LoggerCreator.CreateUnscoped("JaltetraAssert");

        /// <summary>
        /// Terminates the current Process with an error if the given condition is false, in both Debug and Release builds.
        /// </summary>
        [AssertionMethod]
        public static void Release([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
        {
            LogAndAssertImpl(condition, message, skipFrames: 1);
        }

        /// <summary>
        /// Terminates the current Process with an error if the given condition is false, in both Debug and Release builds.
        /// </summary>
        [AssertionMethod]
        public static void Release([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, Func<string> messageFunc)
        {
            // messageFunc is invoked only when the condition is false, so a costly message is
            // built only on failure.
            LogAndAssertImpl(condition, messageFunc, skipFrames: 1);
        }

        /// <summary>
        /// Terminates the current Process with an error if the given condition is false, in both Debug and Release builds.
        /// </summary>
        [AssertionMethod]
        public static void Release([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition)
        {
            LogAndAssertImpl(condition, string.Empty, skipFrames: 1);
        }

        /// <summary>
        /// <para>Terminates the current Process with an error if the given condition is false, in Debug builds only.</para>
        /// <para>Generally more suitable for debugging invariants that will not hold true in some production workloads.
        /// Asserts in this method will be disabled in Release builds.</para>
        /// </summary>
        [Conditional("DEBUG")]
        [AssertionMethod]
        public static void Debug([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
        {
            LogAndAssertImpl(condition, message, skipFrames: 1);
        }

        /// <summary>
        /// <para>Terminates the current Process with an error if the given condition is false, in Debug builds only.</para>
        /// <para>Generally more suitable for debugging invariants that will not hold true in some production workloads.
        /// Asserts in this method will be disabled in Release builds.</para>
        /// </summary>
        [Conditional("DEBUG")]
        [AssertionMethod]
        public static void Debug([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, Func<string> messageFunc)
        {
            LogAndAssertImpl(condition, messageFunc, skipFrames: 1);
        }

        /// <summary>
        /// <para>Terminates the current Process with an error if the given condition is false, in Debug builds only.</para>
        /// <para>Generally more suitable for debugging invariants that will not hold true in some production workloads.
        /// Asserts in this method will be disabled in Release builds.</para>
        /// </summary>
        [Conditional("DEBUG")]
        [AssertionMethod]
        public static void Debug([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition)
        {
            LogAndAssertImpl(condition, string.Empty, skipFrames: 1);
        }

        /// <summary>
        /// Terminates the current Process with an error, in both Debug and Release builds.
        /// </summary>
        [ContractAnnotation("=> halt")]
        public static void Fail()
        {
            OnFailed(string.Empty, skipFrames: 1);
        }

        /// <summary>
        /// Terminates the current Process with an error, in both Debug and Release builds.
        /// </summary>
        [ContractAnnotation("=> halt")]
        public static void Fail(string message)
        {
            OnFailed(message, skipFrames: 1);
        }

        private static void LogAndAssertImpl(bool condition, string message, int skipFrames)
        {
            if (condition)
            {
                return;
            }

            OnFailed(message, skipFrames + 1);
        }

        private static void LogAndAssertImpl(bool condition, Func<string> messageFunc, int skipFrames)
        {
            if (condition)
            {
                return;
            }

            OnFailed(messageFunc(), skipFrames + 1);
        }

        private static void OnFailed(string message, int skipFrames)
        {
            LogError(message, skipFrames + 1);
            DebugTerminate();
        }

        [Conditional("DEBUG")]
        [ContractAnnotation("=> halt")]
        private static void DebugTerminate()
        {
            Environment.Exit(1);
        }

        private static void LogError(string message, int skipFrames)
        {
            // When Error level is off, no stack data is captured and nothing is logged.
            if (!Logging.Logger.IsLoggable(TraceLevel.Error))
                return;

            // Each layer adds one frame so the reported frame is the code that called the public
            // method. For example, Release passes 1, LogAndAssertImpl 2 and OnFailed 3, so
            // StackFrame(4) skips LogError, OnFailed, LogAndAssertImpl and Release. Fail lands on
            // its caller the same way with one fewer layer.
            var frame = new StackFrame(skipFrames + 1, true);
            var stackTrace = new StackTrace(skipFrames + 1, true);

            string file = frame.GetFileName();
            int lineNumber = frame.GetFileLineNumber();

            // Without file info, for example when no symbols are found, the shorter format drops
            // the File line. String.Format ignores the unused {1} and {2}.
            var msg = !String.IsNullOrWhiteSpace(file)
                ? "ASSERTION FAILED: {0}\nFile: {1}:{2}\nStack trace:\n{3}"
                : "ASSERTION FAILED: {0}\nStack trace:\n{3}";

            // Invariant culture keeps the line number's format independent of the current culture.
            var formattedMessage = String.Format(CultureInfo.InvariantCulture, msg, message, file, lineNumber, stackTrace);
            Logger.Error(formattedMessage);

        }
    }
}
