/*
 * Table entity for one credit payment. It is partitioned by the guid given as mcdguid, so all
 * payments under one credit record share a partition, and keyed by a per-payment guid. It tracks
 * paid, refunded, consumed and time-based credit amounts, lifecycle dates and status, the
 * purchased item, an income owner with a delegate, and the object paid for.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroCreditPaymentDataItemEntity : ITableEntity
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

        public MicroCreditPaymentDataItemEntity()
        {
        }
        public MicroCreditPaymentDataItemEntity(string guid, string mcdguid)
        {
            this.PartitionKey = mcdguid;
            this.RowKey = guid;
        }
        public string ID { get; set; }
        public string PaymentKind { get; set; }
        public double CurrentPayedMicroCredit { get; set; }
        public double CurrentRefundedMicroCredit { get; set; }
        public double ConsumedPayedMicroCredit { get; set; }
        /// <summary>
        /// for time policy
        /// </summary>
        public double TimeOfPayedMicroCredit { get; set; }
        /// <summary>
        /// The four dates are set by neither constructor and stay at DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime RegisterDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime RefundDate { get; set; }
        public DateTime CompleteDate { get; set; }
        public string PaymentStatus { get; set; }
        public string PurchaseID { get; set; }
        public string PurchaseItemID { get; set; }
        public string PurchaseItemCategory { get; set; }
        public string PurchaseItemName { get; set; }
        public string PurchaseItemOption { get; set; }
        /// <summary>
        /// The income owner and delegate guids are separate columns, and either stays null unless
        /// set.
        /// </summary>
        public string IncomeOwnerUserGuid { get; set; }
        public string IncomeOwnerDelegateUserGuid { get; set; }
        public string PaymentObjectKind { get; set; }
        public string PaymentObjectGuid { get; set; }
    }
}
