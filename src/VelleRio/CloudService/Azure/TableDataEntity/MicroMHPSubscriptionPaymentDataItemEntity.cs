using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro MHP Profile with Real-Time Membership, Anytime Payment, Permanent Login(transparent login)
    /// </summary>
    public class MicroMHPSubscriptionPaymentDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Table Partition Key
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Table Row Key
        /// </summary>
        public string RowKey { get; set; }
        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// ETag
        /// </summary>
        public ETag ETag { get; set; }
        /// <summary>
        /// Used by the table client when it reads rows back.
        /// </summary>
        public MicroMHPSubscriptionPaymentDataItemEntity()
        {
        }

        /// <summary>
        /// MicroMHPSubscriptionPayment 속성을 정의하기 위한 스크마
        /// </summary>
        public MicroMHPSubscriptionPaymentDataItemEntity(string guid, string mcdguid)
        {
            // The payment partition comes from mcdguid, so the payments sharing that guid group
            // together. The date fields are not initialised here and stay DateTime.MinValue until
            // set.
            this.PartitionKey = mcdguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// Subscription Payment 종류
        /// </summary>
        public string PaymentKind { get; set; }
        /// <summary>
        /// 현재 결제 Micro Credit
        /// </summary>
        public double CurrentPayedMicroCredit { get; set; }
        /// <summary>
        /// 결제 내역 ID
        /// </summary>
        public string TransactionIdentifier { get; set; }
        /// <summary>
        /// 구매 일자
        /// </summary>
        public DateTime PurchasDate { get; set; }
        /// <summary>
        /// 환불 일자
        /// </summary>
        public DateTime RefundDate { get; set; }
        /// <summary>
        /// 결제 완료 일자
        /// </summary>
        public DateTime PayedCompleteDate { get; set; }
        /// <summary>
        /// 구매 상태
        /// </summary>
        public string PurchaseStatus { get; set; }
        /// <summary>
        /// 화폐 종류
        /// </summary>
        public string CurrencyKind { get; set; }
        /// <summary>
        /// 현제 구매 가격
        /// </summary>
        public double CurrentCostPrice { get; set; }
        /// <summary>
        /// 구매 수량
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// Subscripition ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Purchase ID
        /// </summary>
        public string SubscriptionPurchaseID { get; set; }
        /// <summary>
        /// Subscription Item ID
        /// </summary>
        public string SubscriptionPurchaseItemID { get; set; }
        /// <summary>
        /// Subscripiton Name
        /// </summary>
        public string SubscriptionPurchaseItemName { get; set; }
        /// <summary>
        /// Subscritpiton Option
        /// </summary>
        public string SubscriptionPurchaseItemOption { get; set; }
        /// <summary>
        /// Subscription 종류
        /// </summary>
        public string SubscriptionPurchaseKind { get; set; }
        /// <summary>
        /// 검증을 할수 있는 Guid
        /// </summary>
        public string SubscriptionPurchaseGuid { get; set; }
        /// <summary>
        /// Subscripton 확장 정보 Guid
        /// </summary>
        public string SubscriptionPurchaseMoreDataGuid { get; set; }
        /// <summary>
        /// Platform 종류
        /// Android, IoS
        /// </summary>
        public string PlatformKind { get; set; }
    }
}
