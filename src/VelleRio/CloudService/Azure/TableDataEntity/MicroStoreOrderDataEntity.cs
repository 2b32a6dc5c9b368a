using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// MicroStore Item 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroStoreOrderDataEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 User Guid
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
        /// Required by the table client for reads. The two dates come from storage here, not from
        /// the clock.
        /// </summary>
        public MicroStoreOrderDataEntity()
        {
        }
        /// <summary>
        /// Orders are partitioned by user guid, so the order history of one user is one partition.
        /// </summary>
        public MicroStoreOrderDataEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
            // The cancel date is also set to now, so a value in it does not mean the order was
            // cancelled. OrderState has to be checked for that.
            this.OrderDate = DateTime.UtcNow;
            this.OrderCancelDate = DateTime.UtcNow;
        }
        /// <summary>
        /// Order ID
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        ///   결제 시작
        ///   결제 성공
        ///   결제 실패
        ///   결제 취소(환불 시작)
        ///   결제 취소 실패
        ///   결제 환불 처리중
        ///   결제 환불 실패
        /// </summary>
        public string OrderState { get; set; }

        /// <summary>
        /// Order 일자
        /// </summary>
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Order 취소 일자
        /// </summary>
        public DateTime OrderCancelDate { get; set; }
        /// <summary>
        /// 남은 금액
        /// </summary>
        public string RemainingPrice { get; set; }
        /// <summary>
        /// 가격
        /// </summary>
        public string TotalPrice { get; set; }
        /// <summary>
        /// 배달 비용
        /// </summary>
        public string TotalDeliveryPrice { get; set; }
        /// <summary>
        /// 부가세
        /// </summary>
        public string TotalPriceVat { get; set; }
        /// <summary>
        /// 결제 수단 ID
        /// </summary>
        public string PaymentKindID { get; set; }
        /// <summary>
        /// Card "Card No"
        /// </summary>
        public string CardNo { get; set; }
        /// <summary>
        /// Card "Approval No"
        /// </summary>
        public string ApprovalCode { get; set; }
        /// <summary>
        /// Card "Approval Date"
        /// </summary>
        public string ApprovalDate { get; set; }
        /// <summary>
        /// Card "Installment"
        /// </summary>
        public string Installment { get; set; }
        /// <summary>
        /// 결제 코드
        /// </summary>
        public string TransactionCode { get; set; }
        /// <summary>
        /// 결제 ID
        /// </summary>
        public string TransactionID { get; set; }
        /// <summary>
        /// 결제 종류
        /// - 배송
        /// - 선물 수령
        /// - 연결
        /// </summary>
        public string PaymentType { get; set; }
    }
}
