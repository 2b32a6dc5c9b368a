using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro MHP Profile with Real-Time Membership, Anytime Payment, Permanent Login(transparent login)
    /// </summary>
    public class MicroMHPSubscriptionItemEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 User GUID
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
        public MicroMHPSubscriptionItemEntity()
        {
        }

        /// <summary>
        /// MicroMHPSubscription 속성을 정의하기 위한 스크마
        /// </summary>
        public MicroMHPSubscriptionItemEntity(string guid, string userguid)
        {
            // Subscriptions are partitioned by user guid, so one user's subscriptions are read in
            // a single partition; guid names the subscription within it.
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// MHP Guid
        /// </summary>
        public string MHPGuid { get; set; }
        /// <summary>
        /// 구독 카테고리
        /// </summary>
        public string SubscriptionCategory { get; set; }
        /// <summary>
        /// 구독 종류
        /// </summary>
        public string SubscriptionKind { get; set; }
        /// <summary>
        /// 구독 상태
        /// </summary>
        public string SubscriptionPaymentStatus { get; set; }
        /// <summary>
        /// 구독 시작 일자
        /// </summary>
        public DateTime SubscriptionStartDate { get; set; }
        /// <summary>
        /// 구독 만료 일자
        /// </summary>
        public DateTime SubscriptionEndDate { get; set; }
        /// <summary>
        /// 통화 종류
        /// </summary>
        public string CurrencyKind { get; set; }
        /// <summary>
        /// 현제 Micro Credit
        /// </summary>
        public double CurrentMicroCredit { get; set; }
        /// <summary>
        /// Total Purchase Micro Credit
        /// </summary>
        public double TotalPurchaseMicroCredit { get; set; }
        /// <summary>
        /// Total Payment Micro Credit
        /// </summary>
        public double TotalPayedMicroCredit { get; set; }
    }
}
