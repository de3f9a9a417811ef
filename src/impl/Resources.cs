namespace Talrotrolp.Bravelor.impl
{
    using System.Resources;

    using Talrotrolp.Bravelor.Properties;

    class Resources
    {
        private Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Lazy and unsynchronised, so concurrent first calls may each build a manager, and
                // the last assignment wins.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Talrotrolp.Bravelor.Properties.schema", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Returns the file as a byte case
        /// </summary>
        internal static byte[] FileBytes(string name)
        {
            // "jaltetra.admin" is matched by prefix but schemadownload only exactly; any other name
            // gives null.
            return (name.StartsWith("jaltetra.admin"))
                ? (byte[]) Talrotrolp.Bravelor.Properties.Resources.jaltetra_admin
                : (name.Equals("jaltetra.schemadownload"))
                    ? (byte[]) Talrotrolp.Bravelor.Properties.Resources.jaltetra_schemadownload
                    : null;
        }

        private static global::System.Resources.ResourceManager resourceMan;
    }
}
