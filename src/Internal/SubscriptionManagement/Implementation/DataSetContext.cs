using JetBrains.Annotations;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation {
    /// <summary>
    ///     Provides the context to <see cref="OpenReceivedSubscriptionDataSet" /> method.
    /// </summary>
    internal class DataSetContext {
        /// <summary>
        /// Links the data set to open with its subscription and the data sets it replaces.
        /// </summary>
        private readonly DataSetInfo dataSet;
        private readonly SubscriptionInfo subInfo;

        [NotNull] private readonly List<DataSetInfo> dataSetsToReplace;

        /// <summary>
        ///     Creates new instance of the class
        /// </summary>
        /// <param name="dataSet">Data set associated with context.</param>
        /// <param name="subInfo">Subscription data associated with the <paramref name="dataSet" />.</param>
        public DataSetContext([NotNull] DataSetInfo dataSet, [NotNull] SubscriptionInfo subInfo) {
            this.dataSet = dataSet;
            this.subInfo = subInfo;
            dataSetsToReplace = new List<DataSetInfo>();
        }

        /// <summary>
        ///     Creates new instance of the class
        /// </summary>
        /// <param name="dataSet">Data set associated with context.</param>
        /// <param name="subInfo">Subscription data associated with the <paramref name="dataSet" />.</param>
        /// <param name="dataSetToReplace">Data set to replace with the current <paramref name="dataSet" />.</param>
        public DataSetContext([NotNull] DataSetInfo dataSet, [NotNull] SubscriptionInfo subInfo, [NotNull] DataSetInfo dataSetToReplace) {
            this.dataSet = dataSet;
            this.subInfo = subInfo;
            // Wraps a single replaced data set in a new list so every constructor yields a list.
            dataSetsToReplace = new List<DataSetInfo> {dataSetToReplace};
        }

        /// <summary>
        ///     Creates new instance of the class
        /// </summary>
        /// <param name="dataSet">Data set associated with context.</param>
        /// <param name="subInfo">Subscription data associated with the <paramref name="dataSet" />.</param>
        /// <param name="dataSetsToReplace">Data set to replace with the current <paramref name="dataSet" />.</param>
        public DataSetContext([NotNull] DataSetInfo dataSet, [NotNull] SubscriptionInfo subInfo, [NotNull] List<DataSetInfo> dataSetsToReplace) {
            this.dataSet = dataSet;
            this.subInfo = subInfo;
            // The caller's list is stored as-is, so changes made through DataSetsToReplace reach
            // the caller's list and the reverse.
            this.dataSetsToReplace = dataSetsToReplace;
        }

        /// <summary>
        ///     Gets the information describing subscription data set.
        /// </summary>
        [NotNull]
        public DataSetInfo DataSet {
            get { return dataSet; }
        }

        /// <summary>
        ///     Gets the subscription information associated with the <see cref="DataSet" />.
        /// </summary>
        [NotNull]
        public SubscriptionInfo SubscriptionInfo {
            get { return subInfo; }
        }

        /// <summary>
        ///     Gets the reference to the data sets to replace.
        /// </summary>
        [NotNull]
        public List<DataSetInfo> DataSetsToReplace {
            // Returns the live list, not a copy; an empty list means nothing is replaced.
            get { return dataSetsToReplace; }
        }
    }
}
