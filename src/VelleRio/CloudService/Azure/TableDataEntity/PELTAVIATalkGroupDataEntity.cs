using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Talk group membership row, partitioned by the owner ID, so one owner's groups are read
    /// together.
    /// </summary>
    public class PELTAVIATalkGroupDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by GroupOwnerID
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// DateTime.MinValue marks "never read"; any real message time compares later than it.
        /// </summary>
        public DateTime LastReadingTimeStamp { get; set; } = DateTime.MinValue;

        public ETag ETag { get; set; }

        public PELTAVIATalkGroupDataEntity()
        {
        }
        /// <summary>
        /// Takes the guid first although it becomes the row key, not the partition key.
        /// </summary>
        public PELTAVIATalkGroupDataEntity(string guid, string groupownerid)
        {
            this.PartitionKey = groupownerid;
            this.RowKey = guid;
        }
        public DateTime RegitserationTimeStamp { get; set; }
        public string TalkGroupMemberID { get; set; } //그룹에 참여된 CM ID
        public string TalkGroupStatus { get; set; }
        public string TalkGroupPeerID { get; set; } //그룹에 참여된 상대방 CM ID    
    }
}
