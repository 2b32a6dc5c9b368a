using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Table entity for one log record, partitioned by user guid so a user's entries can be read
    /// with a single partition query, and keyed by a per-entry guid. Kind, Action, TargetObject,
    /// Content and Link are free strings with no validation here.
    /// </summary>
    public class LogItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by UserGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public LogItemEntity()
        {
        }
        public LogItemEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        public string Kind { get; set; }
        public string Action { get; set; }
        public string TargetObject { get; set; }
        public string Content { get; set; }
        public string Link { get; set; }
    }
}
