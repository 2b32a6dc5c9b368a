using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Mail 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroMailDataItemEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 Mail Group GUID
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
        /// Kept for the table client, which builds the entity with this constructor before filling
        /// in the stored properties.
        /// </summary>
        public MicroMailDataItemEntity()
        {
        }

        /// <summary>
        /// MicroMail 속성을 정의하기 위한 스크마
        /// </summary>
        public MicroMailDataItemEntity(string guid, string mailgroup)
        {
            // Mail is partitioned by mail group, not by user, so one query on the group returns
            // every mail in it; the guid alone must be unique within the group.
            this.PartitionKey = mailgroup;
            this.RowKey = guid;
        }
        /// <summary>
        /// This has no summary and is not set by the constructor, so it is null until a caller
        /// assigns it.
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// Mail 등록 일자
        /// </summary>
        public DateTime RegisterationTimestamp { get; set; }
        /// <summary>
        /// UserID
        /// </summary>
        public string SenderUserID { get; set; }
        /// <summary>
        /// User Guid
        /// </summary>
        public string SenderUserGuid { get; set; }

        /// <summary>
        /// UserID
        /// </summary>
        public string ReceiverUserID { get; set; }
        /// <summary>
        /// User Guid
        /// </summary>
        public string ReceiverUserGuid { get; set; }
        /// <summary>
        /// 제목
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// 내용
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 데이터 종류별 식별자
        /// </summary>
        public string DataKind { get; set; }
        /// <summary>
        /// 데이터 식별자
        /// </summary>
        public string DataProperty { get; set; }
        /// <summary>
        /// Mail 관련 연결 Data
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Mail 관련 Data 확장 
        /// </summary>
        public string DataExt { get; set; }
        /// <summary>
        /// 상태
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 첨부 정보(Micro Document 연결 정보 등등)
        /// </summary>
        public string Attachments { get; set; }
        /// <summary>
        /// Mail Thread 연결 Guid
        /// </summary>
        public string MailThreadGuid { get; set; }
    }
}
