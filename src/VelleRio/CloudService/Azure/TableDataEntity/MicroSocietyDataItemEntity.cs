using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Society 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSocietyDataItemEntity : ITableEntity
    {
        /// <summary>
        /// MicroHomePage로 그룹화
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
        public MicroSocietyDataItemEntity()
        {
        }
        /// <summary>
        /// Societies are partitioned by home page guid, so those of one home page are listed
        /// together. RegisterationDate is left for the caller to set.
        /// </summary>
        public MicroSocietyDataItemEntity(string guid, string mhpguid)
        {
            this.PartitionKey = mhpguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// MicroSocietyKind,
        /// </summary>
        public string MicroSocietyKind { get; set; }
        /// <summary>
        /// Society 상태
        /// </summary>
        public string MicroSocietyStatus { get; set; }
        /// <summary>
        /// Cover 이미지
        /// </summary>
        public string MicroSocietyCoverImage { get; set; }
        /// <summary>
        /// MicroSociety 인증 이미지
        /// </summary>
        public string MicroSocietyCertificationImage { get; set; }
        /// <summary>
        ///  MicroSociety Owner Guid
        /// </summary>
        public string MicroSocietyOwnerGuid { get; set; }
        /// <summary>
        /// 그룹 제목
        /// </summary>
        public string MicroSocietyTitle { get; set; }
        /// <summary>
        /// Micro Group Description
        /// </summary>
        public string MicroSocietyDescription { get; set; }
        /// <summary>
        /// 등록일
        /// </summary>
        public DateTime RegisterationDate { get; set; }
    }
}
