using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Gift record, partitioned by the recipient guid; the RowKey is the order index guid.
    /// </summary>
    public class SellingBookGiftItemDataEntity : ITableEntity
    {
        /// <summary>
        /// 수신을 받는 Guid 파티셔닝
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// 주문의 Order Index Guid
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
        /// Required by the table client for reads.
        /// </summary>
        public SellingBookGiftItemDataEntity()
        {
        }

        /// <summary>
        /// SellingBookGiftItemData 속성을 정의하기 위한 스크마
        /// </summary>
        public SellingBookGiftItemDataEntity(string guid, string userguid, string from)
        {
            // The registration date is stamped in UTC at construction, and the sender info is kept
            // as it is passed in.
            this.PartitionKey = userguid;
            this.RowKey = guid;
            this.From = from;
            this.RegisterationDate = DateTime.UtcNow;
        }

        /// <summary>
        /// 등록 일자
        /// </summary>
        public DateTime RegisterationDate { get; set; }

        /// <summary>
        /// 선물 종류
        /// </summary>
        public string GiftKind { get; set; }
        /// <summary>
        /// 발신 정보
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// 종류
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// 상태
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// OrderItemGuid
        /// </summary>
        public string OrderItemGuid { get; set; }

        /// <summary>
        /// 선물 메세지
        /// </summary>
        public string GiftMessage { get; set; }

        /// <summary>
        /// 선물 보내는 (처리 )알림 JSON 정보
        /// </summary>
        public string GiftMessageJsondata { get; set; }
    }
}
