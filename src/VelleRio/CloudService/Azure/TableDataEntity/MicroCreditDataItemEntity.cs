/*
 * Table entity for one credit balance row, partitioned by user guid with a guid row key. It stores
 * a currency kind and three double totals: current, purchased and paid.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroCreditDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by UserGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public MicroCreditDataItemEntity()
        {
        }
        public MicroCreditDataItemEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        public string CurrencyKind { get; set; }
        /// <summary>
        /// Amounts are doubles, so sums of fractional values can carry binary rounding error.
        /// Nothing here keeps the current balance consistent with the two totals.
        /// </summary>
        public double CurrentMicroCredit { get; set; }
        public double TotalPurchaseMicroCredit { get; set; }
        public double TotalPayedMicroCredit { get; set; }
    }
}
