using Azure;
using Azure.Data.Tables;
using System;

namespace TalmeRix.TableDataEntity.Specific
{
    /// <summary>
    /// The record of one uploaded CPR result: the JSON data blob it names (BlobGuid) and who and which
    /// device made it.
    /// </summary>
    public class AICPRDataItemEntity : ITableEntity
    {
        /// <summary>
        /// by the result's data guid ("Public" for results of the public booth)
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
        public DateTime RegiserationDate { get; set; } = DateTime.UtcNow;

        public AICPRDataItemEntity()
        {
        }
        public AICPRDataItemEntity(string guid, string partitionkey)
        {
            this.RowKey = guid;
            this.PartitionKey = partitionkey;
        }
        public string BlobGuid { get; set; }
        public string DataKind { get; set; }
        public string JsonData { get; set; }
        public string DeviceID { get; set; }
        public string MicroCode { get; set; }
        public string MicroCodeLink { get; set; }
        public string PayStatus { get; set; }
        public string UserGuid { get; set; }
        public string UserKey { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string UserContact { get; set; }
    }
}
