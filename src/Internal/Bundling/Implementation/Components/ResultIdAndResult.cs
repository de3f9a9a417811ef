/*
 * Pairs a result id with either a result or an error message, held in a Union whose first item is
 * the result and second is the message. Equality and hashing look only at ResultId, so two values
 * with the same id are equal even when one holds a result and the other an error.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal struct ResultIdAndResult<TResult> : System.IEquatable<ResultIdAndResult<TResult>>
        where TResult: class
  {
    public ResultIdAndResult(long resultId, [NotNull] TResult result)
    {
      // Only the result constructor rejects null; the message constructor accepts any string.
      Precondition.ParameterNotNull(result, "result");

      ResultId = resultId;
      Result = Union<TResult, string>.Create(result);
    }

    public ResultIdAndResult(long resultId, string message)
    {
      ResultId = resultId;
      Result = Union<TResult, string>.Create(message);
    }

    public long ResultId { get; }

    [NotNull]
    public Union<TResult, string> Result { get; }

    public override bool Equals(object obj)
    {
      return ObjectEx.EqualsStruct(this, obj);
    }

    public bool Equals(ResultIdAndResult<TResult> other)
    {
      return ResultId == other.ResultId;
    }

    public override int GetHashCode()
    {
      return (int) HashCode<ResultIdAndResult<TResult>>.Hash(ResultId);
    }

    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append($"ResultId = '{ResultId}' ");
      // HasItem1 tells a result from an error: for example, id 7 built with a message prints
      // ResultId = '7' followed by Error: and the message.
      if (Result.HasItem1)
      {
        sb.Append($"Result: '{Result.Item1}' ");
      }
      else
      {
        sb.Append("Error: '" + Result.Item2 + "' ");
      }
      return sb.ToString();
    }
  }
}
