/*
 * Fluent helpers that run a delegate on a value: Action always runs it and returns the same
 * instance for chaining, while NullCheck and NullableCheck run it only for a non-null reference or
 * a nullable struct with a value.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
  internal static class ObjectExtensions
  {
    public static T Action<T>(
      this T instance,
      Action<T> action)
    {
      action.Invoke(instance);
      return instance;
    }

    public static void NullCheck<T>(
      this T instance,
      Action<T> action) where T : class
    {
      if (instance == null)
        return;
      action.Invoke(instance);
    }

    public static TResult NullCheck<T, TResult>(
      this T instance,
      Func<T, TResult> func,
      TResult @default = default (TResult)) where T : class
    {
      // A null instance yields @default, which is default(TResult) unless supplied, e.g. null for
      // a string or 0 for an int.
      return instance == null ? @default : func.Invoke(instance);
    }

    public static void NullableCheck<T>(
      this T? value,
      Action<T> action)
      where T : struct
    {
      if (!value.HasValue)
        return;
      action.Invoke(value.Value);
    }

    public static TResult NullableCheck<T, TResult>(
      this T? value,
      Func<T, TResult> func,
      TResult @default = default (TResult))
      where T : struct
    {
      return value.HasValue ? func.Invoke(value.Value) : @default;
    }
  }
}
