namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A topic stays bound to the service that resolved it.
    /// </summary>
    public interface Topic 
	{
        /// <summary>
        /// Returns <c>true</c> if this topic is active.
        /// </summary>
        bool IsActive();

		/// <summary>
		/// Returns the service of this topic.
		/// </summary>
		Service Service {
			get;
		}
	}
}
