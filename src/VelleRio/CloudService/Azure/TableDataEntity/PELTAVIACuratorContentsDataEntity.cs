/*
 * Table entity for one content item attached to a curator, partitioned by the curatorguid argument
 * and keyed by a per-item guid. It holds name and number fields with their kinds, an owner,
 * content kind, status and state, the content with an extension column, and a link to other
 * content by kind and guid.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIACuratorContentsDataEntity : ITableEntity
    {
        /// <summary>
        /// by CuratorGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// The initializer runs for both constructors, including when the SDK creates an instance
        /// to read a row. A stored value overwrites it, but rows lacking this column read back with
        /// the time of the read.
        /// </summary>
        public DateTime ReiserationDate { get; set; } = DateTime.UtcNow;
        public ETag ETag { get; set; }
        /// <summary>
        /// constructor
        /// </summary>
        public PELTAVIACuratorContentsDataEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public PELTAVIACuratorContentsDataEntity(string guid, string curatorguid)
        {
            this.RowKey = guid;
            this.PartitionKey = curatorguid;
        }
        public string Name { get; set; }
        public string ID { get; set; }
        public string IDKind { get; set; }
        public string Number { get; set; }
        public string NumberKind { get; set; }
        public string OwnerKind { get; set; }
        public string OwnerGuid { get; set; }
        public string ContentKind { get; set; }
        public string ContentStatus { get; set; }
        public string ContentState { get; set; }
        public string Content { get; set; }
        public string ContentExt { get; set; }
        public string ContentLinkKind { get; set; }
        public string ContentLinkGuid { get; set; }
    }
}
