using System.IO;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
	/// <summary>
	///  A <c>Request</c> object is passed as an argument to the <c>Session.sendRequest()</c> method.
	/// </summary>
	public interface Request
	{
		/// <summary>
		///  Returns if this request has an <code>Element</code>
		///  with the field of the specified <paramref name="name"/>.
		/// </summary>
		bool HasElement(Name name);
		/// <summary>
		/// String overload kept for compatibility; use the Name overload.
		/// </summary>
		[System.Obsolete("Deprecated, use HasElement(Name) instead.")]
		bool HasElement(string name);

		/// <summary>
		///  Returns the <see cref="Operation"/> for this request.</summary>
		Operation Operation { get; }

		/// <summary>
		///  Returns the identifier of this request.
		/// </summary>
		string RequestId { get; }

		/// <summary>
		///  Returns the <c>Element</c> identified by the specified <paramref name="name"/>
		///  in this <c>Request</c>.
		/// </summary>
		Element GetElement(Name name);
		/// <summary>
		/// String overload kept for compatibility; use the Name overload.
		/// </summary>
		[System.Obsolete("Deprecated, use GetElement(Name) instead.")]
		Element GetElement(string name);

		/// <summary>
		/// Append adds a value to an array element; each type has a Name overload and an obsolete
		/// string overload.
		/// </summary>
		void Append(Name name, bool elementValue);
		[System.Obsolete("Deprecated, use Append(Name, bool) instead.")]
		void Append(string name, bool elementValue);
		void Append(Name name, char elementValue);
		[System.Obsolete("Deprecated, use Append(Name, char) instead.")]
		void Append(string name, char elementValue);
		void Append(Name name, int elementValue);
		[System.Obsolete("Deprecated, use Append(Name, int) instead.")]
		void Append(string name, int elementValue);
		void Append(Name name, long elementValue);
		[System.Obsolete("Deprecated, use Append(Name, long) instead.")]
		void Append(string name, long elementValue);
		void Append(Name name, double elementValue);
		[System.Obsolete("Deprecated, use Append(Name, double) instead.")]
		void Append(string name, double elementValue);
		void Append(Name name, float elementValue);
		[System.Obsolete("Deprecated, use Append(Name, float) instead.")]
		void Append(string name, float elementValue);
		void Append(Name name, Datetime elementValue);
		[System.Obsolete("Deprecated, use Append(Name, Datetime) instead.")]
		void Append(string name, Datetime elementValue);
		void Append(Name name, Constant elementValue);
		[System.Obsolete("Deprecated, use Append(Name, Constant) instead.")]
		void Append(string name, Constant elementValue);
		void Append(Name name, Name elementValue);
		[System.Obsolete("Deprecated, use Append(Name, Name) instead.")]
		void Append(string name, Name elementValue);
		void Append(Name name, string elementValue);
		[System.Obsolete("Deprecated, use Append(Name, string) instead.")]
		void Append(string name, string elementValue);
		/// <summary>
		/// Both byte-array Append overloads are obsolete, since arrays of byte arrays are
		/// unsupported.
		/// </summary>
		[System.Obsolete("Deprecated, arrays of byte arrays are not supported.")]
		void Append(Name name, byte[] elementValue);
		[System.Obsolete("Deprecated, arrays of byte arrays are not supported.")]
		void Append(string name, byte[] elementValue);

		/// <summary>
		/// Set assigns a single value; each type has a Name overload and an obsolete string
		/// overload.
		/// </summary>
		void Set(Name name, bool elementValue);
		[System.Obsolete("Deprecated, use Set(Name, bool) instead.")]
		void Set(string name, bool elementValue);
		void Set(Name name, char elementValue);
		[System.Obsolete("Deprecated, use Set(Name, char) instead.")]
		void Set(string name, char elementValue);
		void Set(Name name, int elementValue);
		[System.Obsolete("Deprecated, use Set(Name, int) instead.")]
		void Set(string name, int elementValue);
		void Set(Name name, long elementValue);
		[System.Obsolete("Deprecated, use Set(Name, long) instead.")]
		void Set(string name, long elementValue);
		void Set(Name name, double elementValue);
		[System.Obsolete("Deprecated, use Set(Name, double) instead.")]
		void Set(string name, double elementValue);
		void Set(Name name, float elementValue);
		[System.Obsolete("Deprecated, use Set(Name, float) instead.")]
		void Set(string name, float elementValue);
		void Set(Name name, Datetime elementValue);
		[System.Obsolete("Deprecated, use Set(Name, Datetime) instead.")]
		void Set(string name, Datetime elementValue);
		void Set(Name name, Constant elementValue);
		[System.Obsolete("Deprecated, use Set(Name, Constant) instead.")]
		void Set(string name, Constant elementValue);
		void Set(Name name, Name elementValue);
		[System.Obsolete("Deprecated, use Set(Name, Name) instead.")]
		void Set(string name, Name elementValue);
		void Set(Name name, string elementValue);
		[System.Obsolete("Deprecated, use Set(Name, string) instead.")]
		void Set(string name, string elementValue);
		/// <summary>
		/// Unlike Append, Set with a byte array stays supported for Name.
		/// </summary>
		void Set(Name name, byte[] elementValue);
		[System.Obsolete("Deprecated, use Set(Name, byte[]) instead.")]
		void Set(string name, byte[] elementValue);

		/// <summary>
		/// Name indexer for an element of the request.
		/// </summary>
		Element this[Name name] { get; }
		/// <summary>
		/// String indexer, not marked obsolete unlike the string methods.
		/// </summary>
		Element this[string name] { get; }

		/// <summary>
		///  Returns this request as an element.
		/// </summary>
		Element AsElement { get; }

		/// <summary>
		/// Enumerates the top-level elements of the request.
		/// </summary>
		IEnumerable<Element> Elements { get; }

		/// <summary>
		///  Print the textual representation of this request to the specified <c>Stream</c>.
		/// </summary>
		void Print(Stream output);

		/// <summary>
		///  Print the textual representation of this request to the specified <c>TextWriter</c>.
		/// </summary>
		void Print(TextWriter writer);
	}
}
