/*
 * Thin string wrappers that put a comparison style in the method name, each forwarding to one
 * System.String call.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
  internal static class StringExtensions
  {
    public static int GetHashCodeInvariant(this string instance) => instance.GetHashCode();

    /// <summary>
    /// This and ContainsOrdinal both call string.Contains(string), which compares ordinally, so
    /// they return the same result.
    /// </summary>
    public static bool ContainsInvariant(this string instance, string value) => instance.Contains(value);

    public static bool ContainsOrdinal(this string instance, string value) => instance.Contains(value);

    /// <summary>
    /// IndexOf(char) searches ordinally and returns -1 when the character is absent.
    /// </summary>
    public static int IndexOfInvariant(this string instance, char value) => instance.IndexOf(value);

    public static bool EqualsOrdinal(this string instance, string value) => instance.Equals(value, StringComparison.Ordinal);

    public static bool EqualsOrdinalIgnoreCase(this string instance, string value) => instance.Equals(value, StringComparison.OrdinalIgnoreCase);

    public static string ReplaceInvariant(this string instance, string oldValue, string newValue) => instance.Replace(oldValue, newValue);
  }
}
