/*
 * Table entity for a user's membership in a talk group, partitioned by group ID with the user guid
 * as row key, so a user appears at most once per group.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIATalkUserDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by TalkGroupid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by userguid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }



        public PELTAVIATalkUserDataEntity()
        {
        }
        /// <summary>
        /// Argument order is user guid, then group ID. RegisterationDate is left at
        /// DateTime.MinValue.
        /// </summary>
        public PELTAVIATalkUserDataEntity(string userguid, string talkgroupid)
        {
            this.PartitionKey = talkgroupid;
            this.RowKey = userguid;
        }
        public DateTime RegisterationDate { get; set; }
        public string UserKind { get; set; }
        public string Status { get; set; }
    }
}
