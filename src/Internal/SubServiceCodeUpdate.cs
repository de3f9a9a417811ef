/*
 * Carries the outcome of ComputeChanges in SubServiceCodeEntrySet: the entries to activate and the
 * ranges to deactivate.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    class SubServiceCodeUpdate
    {
        /// <summary>
        /// Both collections are kept as the references passed in; ComputeChanges passes the live
        /// key collection of a private set for the active side.
        /// </summary>
        public SubServiceCodeUpdate(ICollection<SubServiceCodeEntry> activeCodes,
                                    ICollection<SubServiceCodeEntryRange> inactiveCodes)
        {
            d_activeCodes = activeCodes;
            d_inactiveCodes = inactiveCodes;
        }

        public ICollection<SubServiceCodeEntry> GetActiveCodes()
        {
            return d_activeCodes;
        }

        public ICollection<SubServiceCodeEntryRange> GetInactiveCodes()
        {
            return d_inactiveCodes;
        }

        public void SetActiveCodes(List<SubServiceCodeEntry> activeCodes)
        {
            d_activeCodes = activeCodes;
        }

        public void SetInactiveCodes(List<SubServiceCodeEntryRange> inactiveCodes)
        {
            d_inactiveCodes = inactiveCodes;
        }

        private ICollection<SubServiceCodeEntry> d_activeCodes;
        private ICollection<SubServiceCodeEntryRange> d_inactiveCodes;
    }
}
