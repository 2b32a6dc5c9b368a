/*
 * Table entity for one credit purchase, partitioned by the mcdguid argument and keyed by a
 * per-purchase guid. It records paid credit, a transaction identifier, purchase, refund and
 * completion dates, status, currency, unit cost and quantity, plus the purchased item's
 * descriptors and platform kind.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroCreditPurchaseItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by MicroCreditDataGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public MicroCreditPurchaseItemEntity()
        {
        }
        public MicroCreditPurchaseItemEntity(string guid, string mcdguid)
        {
            this.PartitionKey = mcdguid;
            this.RowKey = guid;
        }
        public string PaymentKind { get; set; }
        public double CurrentPayedMicroCredit { get; set; }
        public string TransactionIdentifier { get; set; }
        public DateTime PurchasDate { get; set; }
        public DateTime RefundDate { get; set; }
        public DateTime PayedCompleteDate { get; set; }
        public string PurchaseStatus { get; set; }
        public string CurrencyKind { get; set; }
        /// <summary>
        /// No total is stored. A caller needing one multiplies (cost 2.5 × Quantity 4 = 10), and
        /// nothing here ties that result to CurrentPayedMicroCredit.
        /// </summary>
        public double CurrentCostPrice { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// ID is a column separate from RowKey, and nothing here enforces its uniqueness.
        /// </summary>
        public string ID { get; set; } //고유번호 관리 번호
        public string MCPurchaseID { get; set; }
        public string MCPurchaseItemID { get; set; }
        public string MCPurchaseItemName { get; set; }
        public string MCPurchaseItemOption { get; set; }
        public string MCPurchaseKind { get; set; }
        public string MCPurchaseGuid { get; set; }
        public string MCPurchaseMoreDataGuid { get; set; }
        public string PlatformKind { get; set; }
        
    }
}
