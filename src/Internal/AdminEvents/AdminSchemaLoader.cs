namespace Talrotrolp.Bravelor.Internal.AdminEvents
{
    /// <summary>
    /// Loads the admin service definition ahead of its first use, so that a session has its admin
    /// schema before it publishes any status event.
    /// </summary>
    internal static class AdminSchemaLoader
    {
        /// <summary>
        /// Loads and registers the admin service definition unless it is already registered. A
        /// failure is logged by the loader; the admin schema is then tried again on its next use.
        /// </summary>
        public static void Preload()
        {
            AdminEventsUtil.LoadAdminDataDictionary();
        }

        /// <summary>
        /// The schema of the admin service definition, loaded on first use.
        /// </summary>
        public static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }
    }
}
