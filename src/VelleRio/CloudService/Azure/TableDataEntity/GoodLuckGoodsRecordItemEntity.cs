/*
 * Table entity recording one acquired item: partitioned by user guid so a user's records share a
 * partition, keyed by a per-record guid, with acquire date, kind, spot and document guids and a
 * state string.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class GoodLuckGoodsRecordItemEntity : ITableEntity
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

        public GoodLuckGoodsRecordItemEntity()
        {
        }
        /// <summary>
        /// The first argument becomes RowKey and the second PartitionKey; swapping them files the
        /// record under the wrong partition.
        /// </summary>
        public GoodLuckGoodsRecordItemEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
        }
        public DateTime AccquireDate { get; set; }
        public string Kind { get; set; }
        public string SpotGuid { get; set; }
        public string MicroDocumentGuid { get; set; }
        public string State { get; set; }
    }
}
