/*
 * Table row for one message in a talk group. The group id is the partition key and the message
 * guid is the row key, so a group's messages are read with a single partition query.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class TalkDataItemEntity : ITableEntity
    {
        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public TalkDataItemEntity() { }

        // user id and group id
        public TalkDataItemEntity(string guid, string talkgroupid)
        {
            this.PartitionKey = talkgroupid;
            this.RowKey = guid;
        }

        public String TalkFrom { get; set; }

        public String TalkTo { get; set; }

        /// <summary>
        /// The message body is stored as serialized JSON text in one column.
        /// </summary>
        public string TalkJsonData { get; set; }

        public string TalkStatus { get; set; }

        public string TalkItemMsgGuid { get; set; }
    }
}
