/*
 * Wraps one Uts string fixed at construction; DataSetInfo replaces the wrapper to change it.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal
{
    internal class DataSetInfoUts
    {
        public DataSetInfoUts(string uts) => Uts = uts;

        public string Uts { get; }
    }
}
