/*
 * Table entity for one talk message. It is partitioned by talk group ID, so a group's messages
 * share a partition, and keyed by a per-message guid. It holds the sender's user guid, a category,
 * from and to, a JSON body, a status and a message guid.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIATalkItemDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by TalkGroupID
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public PELTAVIATalkItemDataEntity()
        {
        }
        /// <summary>
        /// Row guid comes first, then the talk group ID.
        /// </summary>
        public PELTAVIATalkItemDataEntity(string guid, string talkgroupid)
        {
            this.PartitionKey = talkgroupid;
            this.RowKey = guid;
        }
        public string TalkUserGuid { get; set; }
        public string TalkCategory { get; set; }
        public string TalkFrom { get; set; } //Actor가 아닌 ID로 판단한다.
        public string TalkTo { get; set; }
        public string TalkJsonData { get; set; }
        public string TalkStatus { get; set; }
        public string TalkItemMsgGuid { get; set; }
    }
}
