/*
 * Event data for the outcome of a platform request. It holds a status, a read-only set of
 * per-result entries and an optional request GUID for matching callbacks, and renders them as one
 * line of text.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Components
{
	/// <summary>Operation result of a session operation</summary>
	internal class ResultEventArgs<T> : EventArgs
		where T : class
	{
		/// <summary>
		/// No argument is checked. guid may be null, but ToString enumerates results, so a null
		/// results set makes it throw.
		/// </summary>
		public ResultEventArgs(
			PlatformProxy.RequestResult status,
			IReadOnlySet<ResultIdAndResult<T>> results,
			[JetBrains.Annotations.CanBeNull] RequestGuid guid)
		{
			Status = status;
			Results = results;
			RequestGuid = guid;
		}

		/// <summary>Gets the result state</summary>
		public PlatformProxy.RequestResult Status { get; }

		/// <summary>Gets the result operation results</summary>
		public IReadOnlySet<ResultIdAndResult<T>> Results { get; }

		/// <summary>Gets the request GUID for callback matching</summary>
		[JetBrains.Annotations.CanBeNull]
		public RequestGuid RequestGuid { get; }

		/// <summary>Gets the info string</summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append($"Status = '{Status}' ");
			// A null RequestGuid prints as '' because interpolation turns null into an empty
			// string.
			builder.Append($"RequestId = '{RequestGuid}' ");
			builder.Append("Results = {");

			// Entries appear in the set's enumeration order, each in quotes with spaces around it.
			// For example, entries a and b give "Results = { 'a'  'b' } ".
			foreach (ResultIdAndResult<T> result in Results)
			{
				builder.Append($" '{result}' ");
			}

			builder.Append("} ");

			return builder.ToString();
		}
	}
}
