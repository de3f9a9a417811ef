/*
 * Ties a result id to either a result object or an error message, held in a Union whose side
 * depends on the constructor used. Equality and hashing use only the result id.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal struct ResultIdAndResult<TResult> : IEquatable<ResultIdAndResult<TResult>> where TResult : class
    {
        public ResultIdAndResult(long resultId, TResult result)
        {
            // The success form demands a non-null result, while the error form below takes the
            // message without a check.
            Precondition.ParameterNotNull(result, nameof(result));
            ResultId = resultId;
            Result = Union<TResult, string>.Create(result);
        }

        public ResultIdAndResult(long resultId, string message)
        {
            ResultId = resultId;
            Result = Union<TResult, string>.Create(message);
        }

        public long ResultId { get; }
        public Union<TResult, string> Result { get; }

        public override bool Equals(object obj)
        {
            return this.EqualsStruct(obj);
        }

        public bool Equals(ResultIdAndResult<TResult> other)
        {
            // Result is ignored here, so a success and an error for the same id, say 4, count as
            // equal.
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
            // HasItem1 picks the format: a result is printed after 'Result:', otherwise the
            // message is printed after 'Error:'.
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
