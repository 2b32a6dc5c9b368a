using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Data Item 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSocialMediaItemDataEntity : ITableEntity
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
        /// Required by the table client for reads.
        /// </summary>
        public MicroSocialMediaItemDataEntity()
        {
        }
        /// <summary>
        /// Items are partitioned by user guid; RegisterationDate is not set here and stays
        /// DateTime.MinValue until assigned.
        /// </summary>
        public MicroSocialMediaItemDataEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// 등록일
        /// </summary>
        public DateTime RegisterationDate { get; set; }
        /// <summary>
        /// This kind value has no summary. It is a free string, and no set of allowed values is
        /// enforced.
        /// </summary>
        public string ItemKind { get; set; }
        /// <summary>
        ///  LanvoFen  Guid 코드
        /// </summary>
        public string LanvoFenGuid { get; set; }
        /// <summary>
        /// LanvoFen Item Guid 코드
        /// </summary>
        public string LanvoFenItemGuid { get; set; }
    }
}
