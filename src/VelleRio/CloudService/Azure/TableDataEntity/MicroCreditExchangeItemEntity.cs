/*
 * Table entity for one exchange of credit into cash, partitioned by user guid and keyed by a
 * per-exchange guid. It stores the credit amount, cash amount and ratio as doubles, plus three
 * lifecycle dates and a status string.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroCreditExchangeItemEntity : ITableEntity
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

        public MicroCreditExchangeItemEntity()
        {
        }
        public MicroCreditExchangeItemEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        public string ID { get; set; }
        public string ExchangeKind { get; set; }
        public double CurrentPayedMicroCredit { get; set; }
        public double ExchangedCashAmount { get; set; }
        /// <summary>
        /// The credit amount, cash amount and ratio are independent columns; the entity derives
        /// none from the others, so writers must store consistent values.
        /// </summary>
        public double ExchnageRatio { get; set; }
        public DateTime RegisterDate { get; set; }
        public DateTime CancelDate { get; set; }
        public DateTime ExchangeCompleteDate { get; set; }
        public string ExchangeStatus { get; set; }

    }
}
