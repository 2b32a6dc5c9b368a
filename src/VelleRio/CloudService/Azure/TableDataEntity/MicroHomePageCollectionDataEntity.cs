using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Participant row under a home page partition.
    /// </summary>
    public class MicroHomePageCollectionDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by MHPGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MicroHomePageCollectionDataEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MicroHomePageCollectionDataEntity(string guid, string mhpguid)
        {
            this.RowKey = guid;
            this.PartitionKey = mhpguid;
        }
        public DateTime CollectionTimeStamp { get; set; }
        public string ParticipantUserID { get; set; }
        public string ParticipantUserGuid { get; set; }
        /// <summary>
        /// 차후 용도가 명확하지 않음.
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// 이미 Added 등으로 처리 되므로 추가 정보를 넣지 않고 중복되는 정보만 입력해서 사용하면 된다.
        /// </summary>
        public string AccessMode { get; set; }
        /// <summary>
        /// Described as holding expired or none.
        /// </summary>
        public string AccessStaus { get; set; } /* expired or none*/
        public string UserActionStatus { get; set; }
        /// <summary>
        /// Notifications are on by default for newly built objects.
        /// </summary>
        public bool EnableNotification { get; set; } = true;
    }
}
