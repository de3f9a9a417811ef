/*
 * Records one pending update, an operation plus its data sets, and decides whether a newer
 * operation should replace it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal
{
    internal class OngoingUpdate
    {
        public OngoingUpdate(
            OperationType operation, IList<DataSetInfo> dataSets)
        {
            Operation = operation;
            DataSets = dataSets;
        }

        public OperationType Operation { get; }
        public IList<DataSetInfo> DataSets { get; }


        /// <summary>
        /// True if either operation is Resubscribe, if the new one is Reresolve, or if the new one
        /// is ReresolveWithUts and the old one is not Reresolve; for example, old Reresolve with
        /// new ReresolveWithUts gives false, and the reverse gives true.
        /// </summary>
        public static bool ShouldReplaceOngoingUpdate(
            OperationType oldOperation, OperationType newOperation)
        {
            if(oldOperation == OperationType.Resubscribe
                || newOperation == OperationType.Resubscribe
                || (newOperation == OperationType.Reresolve
                    && oldOperation != OperationType.Resubscribe)
                || (newOperation == OperationType.ReresolveWithUts
                    && oldOperation != OperationType.Reresolve
                    && oldOperation != OperationType.Resubscribe))
            {
                return true;
            }

            return false;
        }

        public bool HasDataSets(DataSetInfo dataSet)
        {
            return DataSets.Contains(dataSet);
        }

        /// <summary>
        /// Modifies the list passed to the constructor and removes only the first equal item.
        /// </summary>
        public void RemoveDataSet(DataSetInfo dataSet)
        {
            DataSets.Remove(dataSet);
        }

        public override string ToString()
        {
            return Operation.ToString();
        }
    }
}
