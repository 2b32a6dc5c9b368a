/*
 * Table entity for one order and payment record, partitioned by the guid passed as postingguid and
 * keyed by a per-payment guid. It carries order identity and state, a date window, totals, card
 * approval and transaction fields, almost all stored as strings.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroADSPaymentItemEntity : ITableEntity
    {
        /// <summary>
        /// type+ADGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public MicroADSPaymentItemEntity()
        {
        }
        public MicroADSPaymentItemEntity(string guid, string postingguid)
        {
            this.PartitionKey = postingguid;
            this.RowKey = guid;
            // Each line reads UtcNow separately, so the four dates start at construction time and
            // may differ by a few ticks. The parameterless constructor leaves them at
            // DateTime.MinValue.
            this.OrderDate = DateTime.UtcNow;
            this.OrderCancelDate = DateTime.UtcNow;
            this.ADSStartDate = DateTime.UtcNow;
            this.ADSEndDate = DateTime.UtcNow;
        }
        public string OrderID { get; set; }
        public string OrderKind { get; set; }
        public string OrderGuid { get; set; }
        public string OrderState { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime OrderCancelDate { get; set; }
        public DateTime ADSStartDate { get; set; }
        public DateTime ADSEndDate { get; set; }
        /// <summary>
        /// RemainingDate is a string and is not derived from ADSStartDate or ADSEndDate here, so
        /// writers must keep it consistent.
        /// </summary>
        public string RemainingDate { get; set; }
        public string TotalPrice { get; set; }
        public string TotalPriceVat { get; set; }
        public string PaymentKindID { get; set; }
        public string CardNo { get; set; }
        public string ApprovalCode { get; set; }
        public string ApprovalDate { get; set; }
        public string Installment { get; set; }
        public string TransactionCode { get; set; }
        public string TransactionID { get; set; }
        public string PaymentType { get; set; }
    }
}
