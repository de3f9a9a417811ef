/*
 * Argument checks that throw ArgumentNullException, ArgumentException or NotFoundException when a
 * value is unusable. Every method except GetName and NameNullCheck first checks its own name or
 * message argument through Precondition.
 */
using System;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    static class Guard
    {
        /// <summary>
        /// Because this is an extension on object, it can be called as
        /// value.ParameterNotNull(nameof(value)); a null value throws ArgumentNullException
        /// carrying parameterName.
        /// </summary>
        [AssertionMethod]
        public static void ParameterNotNull(
            [AssertionCondition(AssertionConditionType.IS_NOT_NULL)]
            [CanBeNull] this object argument,
            [NotNull] string parameterName)
        {
            Precondition.ParameterNotNull(parameterName, nameof(parameterName));

            if (argument == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
        
        public static void StringParameterNotBlank(
           [CanBeNull] string argument,
            [NotNull] string parameterName)
        {
            Precondition.ParameterNotNull(parameterName, nameof(parameterName));

            // Null, empty and whitespace-only strings such as "  " all throw; the exception
            // carries parameterName only inside its message text.
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentException(parameterName + " must not be null or blank");
            }
        }
        
        public static void ArrayParameterNotEmpty<T>(
            [CanBeNull] T[] argument,
            [NotNull] string parameterName)
        {
            Precondition.ParameterNotNull(parameterName, nameof(parameterName));

            // Null is tested before length, so a null array throws ArgumentNullException while an
            // empty one throws ArgumentException.
            if (argument == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (argument.Length == 0)
            {
                throw new ArgumentException(parameterName + " must not be empty");
            }
        }
        
        [NotNull]
        public static TExpected CastToInternal<TExpected>(
            [CanBeNull] object argument,
            [NotNull] string message)
        {
            Precondition.ParameterNotNull(message, nameof(message));

            // The is test is false for null, so a null argument throws ArgumentException even when
            // TExpected is a reference type.
            if (argument is TExpected)
            {
                return (TExpected) argument;
            }

            throw new ArgumentException(message);
        }
        
        [NotNull]
        [AssertionMethod]
        public static Name GetName(
            [AssertionCondition(AssertionConditionType.IS_NOT_NULL)]
            [CanBeNull] string nameAsString,
            [NotNull] string message)
        {
            // The lookup result goes through NameNullCheck, so a null result or Name.NullName
            // throws NotFoundException with the given message.
            var name = Name.FindName(nameAsString);
            NameNullCheck(name, message);
            return name;
        }
        
        [AssertionMethod]
        public static void NameNullCheck(
            [AssertionCondition(AssertionConditionType.IS_NOT_NULL)]
            [CanBeNull] Name name,
            [NotNull] string message)
        {
            // Both the Name.NullName sentinel and null count as not found.
            if (Equals(Name.NullName, name) || name == null)
            {
                throw new NotFoundException(message);
            }
        }
    }
}
