using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Table entity for one payment between two users, partitioned by the guid given as mdxguid and
    /// keyed by a per-payment guid. Price, unit and amount are kept as strings, so callers must
    /// parse them before any arithmetic. Three DateTime fields mark purchase, cancel and
    /// completion.
    /// </summary>
    public class LanvoFenPaymentItemEntity : ITableEntity
    {
        /// <summary>
        /// Document MAUX Guid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public LanvoFenPaymentItemEntity()
        {
        }
        /// <summary>
        /// mdxitemguid is optional; when omitted, MDXItemGuid is set to null.
        /// </summary>
        public LanvoFenPaymentItemEntity(string guid, string mdxguid, string mdxitemguid = null)
        {
            this.PartitionKey = mdxguid;
            this.RowKey = guid;
            this.MDXItemGuid = mdxitemguid;
        }
        public string FromUserGuid { get; set; }
        public string FromUserID { get; set; }
        public string ToUserGuid { get; set; }
        public string ToUserID { get; set; }
        /// <summary>
        /// every item kind and guid
        /// </summary>
        public string Option { get; set; }
        public string MDXItemGuid { get; set; }
        public string Kind { get; set; }
        public string Status { get; set; }
        public string PayPrice { get; set; }
        public string PayPriceUnit { get; set; }
        public string PayAmount { get; set; }
        /// <summary>
        /// These DateTime fields are not set by either constructor and stay at DateTime.MinValue
        /// until a caller assigns them.
        /// </summary>
        public DateTime PurchaseTimeStamp { get; set; }
        public DateTime PurchaseCancelTimeStamp { get; set; }
        public DateTime PayCompleteTimeStamp { get; set; }
        public string MicroCreaditExchangeItemGuid { get; set; }
    }
}
