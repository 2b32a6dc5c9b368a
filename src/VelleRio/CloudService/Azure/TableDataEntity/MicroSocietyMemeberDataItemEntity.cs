using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    ///  Micro Society 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSocietyMemeberDataItemEntity : ITableEntity
    {
        /// <summary>
        /// MicroSocietyGuid으로 그룹화
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        ///  Micro Society Member 정보 Guid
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
        public MicroSocietyMemeberDataItemEntity()
        {
        }
        /// <summary>
        /// Members are partitioned by society guid, so listing the members of one society is a
        /// single partition query.
        /// </summary>
        public MicroSocietyMemeberDataItemEntity(string guid, string msguid)
        {
            this.PartitionKey = msguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// MicroSocietyMemberKind
        /// </summary>
        public string MicroSocietyMemberKind { get; set; }
        /// <summary>
        /// Society Member 상태
        /// </summary>
        public string MicroSocietyMemberStatus { get; set; }
        /// <summary>
        /// Micro Society에 등록한 Home Page Guid
        /// </summary>
        public string MicroHPGuid { get; set; }
        /// <summary>
        /// 그룹 Member 제목
        /// </summary>
        public string MicroSocietyMemberTitle { get; set; }
        /// <summary>
        /// Micro Group Member Description
        /// </summary>
        public string MicroSocietyMemberDescription { get; set; }
        /// <summary>
        /// 등록일
        /// </summary>
        public DateTime RegisterationDate { get; set; }
    }
}
