namespace Talrotrolp.Bravelor
{
	/// <summary>
	/// A <c>RequestTemplate</c> can be used to send the same request many times.
	/// </summary>
	public interface RequestTemplate
	{
		/// <summary>
		/// Releases the template; it must not be sent after this.
		/// </summary>
		void close();
	}
}
