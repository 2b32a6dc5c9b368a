/*
 * Table entity for one record, partitioned by the user ID passed in and keyed by a per-record
 * guid. It holds owner, kind, code and document references plus an optional GPS point.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroContentsIMRecordDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by FromuserID and ToUserID
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public MicroContentsIMRecordDataItemEntity()
        {
        }
        public MicroContentsIMRecordDataItemEntity(string guid, string userid)

        {
            this.PartitionKey = userid;
            this.RowKey = guid;
        }
        public string OwnerUserID { get; set; }
        public string Kind { get; set; }
        public string MicroCode { get; set; }
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// HasGPSRecord tells whether Latitude and Longitude hold real values. Both default to 0,
        /// which is also a valid coordinate, so check the flag rather than testing for zero. The
        /// 0.0f literals widen to exactly 0.0.
        /// </summary>
        public bool HasGPSRecord { get; set; } = false;
        public double Latitude { get; set; } = 0.0f;
        public double Longitude { get; set; } = 0.0f;
    }
}
