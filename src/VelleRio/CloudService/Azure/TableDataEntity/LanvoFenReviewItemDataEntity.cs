using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Table entity for one review entry, partitioned by user guid and keyed by a per-review guid,
    /// linking to a document, an MHP item and a spot by guid.
    /// </summary>
    public class LanvoFenReviewItemDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by Userguid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public LanvoFenReviewItemDataEntity()
        {
        }
        /// <summary>
        /// The row key comes from the first argument and the partition key from the second. At is a
        /// string, not a DateTime, so ordering by posting date depends on the text format the
        /// writer uses.
        /// </summary>
        public LanvoFenReviewItemDataEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// Posting Date
        /// </summary>
        public string At { get; set; }
        public string MicroDocumentGuid { get; set; }
        public string MHPGuid { get; set; }
        public string SpotGuid { get; set; }
    }
}
