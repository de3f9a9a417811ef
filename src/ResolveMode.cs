namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Controls how topics are resolved.
    /// </summary>
    public enum ResolveMode 
	{
		/// <summary>
		/// Resolve the topic without registering services.
		/// </summary>
		DONT_REGISTER_SERVICES = 1,

        /// <summary>
        /// Automatically register services while resolving.
        /// </summary>
        AUTO_REGISTER_SERVICES = 2,
    }
}
