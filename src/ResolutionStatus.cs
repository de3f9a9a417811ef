namespace Talrotrolp.Bravelor
{
	/// <summary>
	/// Values are fixed: 0 is unresolved, 1 resolved and 2 to 5 distinct failure reasons.
	/// </summary>
	public enum ResolutionStatus
	{
		/// <summary>
		///  The topic has not been resolved.
		/// </summary>
		UNRESOLVED = 0,

		/// <summary>
		///  The topic has been successfully resolved for service and service has authorized user on topic
		/// </summary>
		RESOLVED = 1,

		/// <summary>
		///  Cannot resolve topic because the service cannot be resolved
		/// </summary>
		RESOLUTION_FAILURE_BAD_SERVICE = 2,

		/// <summary>
		///  Cannot resolve topic because the service authorization failed
		/// </summary>
		RESOLUTION_FAILURE_SERVICE_AUTHORIZATION_FAILED = 3,

		/// <summary>
		///  Cannot resolve topic because of topic name
		/// </summary>
		RESOLUTION_FAILURE_BAD_TOPIC = 4,

        /// <summary>
        /// Cannot resolve topic because user does not have an entitlement for the topic
        /// </summary>
        RESOLUTION_FAILURE_TOPIC_AUTHORIZATION_FAILED = 5,
    }
}
