/*
 * Table row tying a talk group to its owner, with the owner id as the partition key and the group
 * guid as the row key. It also carries member, status and peer fields plus registration and
 * last-read times.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class TalkGroupDataItemEntity : ITableEntity
    {
        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public TalkGroupDataItemEntity() { }

        public TalkGroupDataItemEntity(string guid, string groupownerid)
        {
            this.PartitionKey = groupownerid;
            this.RowKey = guid;
        }

        // time stamp  reg..
        public DateTime RegitserationTimeStamp { get; set; }

        /// <summary>
        /// Starts at DateTime.MinValue, so a row that has never recorded a read compares earlier
        /// than or equal to any other DateTime.
        /// </summary>
        public DateTime LastReadingTimeStamp { get; set; } = DateTime.MinValue;

        public String TalkGroupMemberID { get; set; }

        public String TalkGroupStatus { get; set; }  // ing...

        // peer id ( from to server ...)
        public String TalkGroupPeerID { get; set; }  // RemoteUkey for office AI ukey..  if guest ero

    }
}
