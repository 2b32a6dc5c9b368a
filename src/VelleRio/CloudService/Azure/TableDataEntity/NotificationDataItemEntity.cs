using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// 알림 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class NotificationDataItemEntity : ITableEntity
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
        /// Required by the table client for reads.
        /// </summary>
        public NotificationDataItemEntity()
        {
        }

        /// <summary>
        /// NotificationData 속성을 정의하기 위한 스크마
        /// </summary>
        public NotificationDataItemEntity(string guid, string userguid, string from)
        {
            // Notifications are partitioned by the recipient's user guid, and the sender info is
            // stored as it is passed in.
            this.PartitionKey = userguid;
            this.RowKey = guid;
            this.From = from;
            this.RegisterationDate = DateTime.UtcNow;
        }

        /// <summary>
        /// 알림 등록 일자
        /// </summary>
        public DateTime RegisterationDate { get; set; }


        /// <summary>
        /// 링크 연계용 Guid
        /// </summary>
        public string LinkGuid { get; set; }
        /// <summary>
        /// 알림 발신 정보 (날짜, 서비스 종류)
        /// </summary>
        public string From { get; set; }
        /// <summary>
        /// 알림 종류
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// 상태
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        ///  제목
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 설명
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// These two message fields have no summary; they are free strings, stored without any
        /// format check.
        /// </summary>
        public string MsgData { get; set; }
        public string MsgLinkData { get; set; }

        /// <summary>
        /// Object 종류
        /// </summary>
        public string ObjectKind { get; set; }

        /// <summary>
        /// Object Guid
        /// </summary>
        public string ObjectGuid { get; set; }
    }
}
