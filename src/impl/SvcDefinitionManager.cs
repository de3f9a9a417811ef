/*
 * Process-wide store of service definitions keyed by SvcDefinitionId. It is reached through
 * getInstance, and each read or write is guarded by a lock on the single instance.
 */
using System.Collections;

namespace Talrotrolp.Bravelor.impl {
    internal sealed class SvcDefinitionManager {
        public interface SchemaCb {
            void handleSchema(Schema.Status status,
                              SvcDefinitionId svcDefinitionId,
                              SvcDefinition svcDefinition);
        }

        public static SvcDefinitionManager getInstance() {
            return s_schemaManager;
        }

        /// <summary>
        /// Returns null for an id that was never added.
        /// </summary>
        public SvcDefinition getSvcDefinition(
            SvcDefinitionId svcDefinitionId) {
            SvcDefinition definition;
            lock (this) {
                definition = (SvcDefinition)d_managedSchemas[svcDefinitionId];
            }
            return definition;
        }

        /// <summary>
        /// Adding an id that already exists replaces the stored definition.
        /// </summary>
        public void addSvcDefinition(SvcDefinitionId svcDefinitionId,
                                     SvcDefinition svcDefinition) {
            lock (this) {
                d_managedSchemas[svcDefinitionId] = svcDefinition;
            }
        }

        private SvcDefinitionManager() {
            d_managedSchemas = new Hashtable();
        }

        private Hashtable d_managedSchemas;

        /// <summary>
        /// Created eagerly when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static SvcDefinitionManager s_schemaManager =
            new SvcDefinitionManager();
    };
}
