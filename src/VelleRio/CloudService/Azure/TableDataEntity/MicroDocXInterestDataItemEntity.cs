/*
 * Table entity recording one interest entry for a document item, partitioned by the mdxguid
 * argument with the guid argument as row key. The interest value and its JSON detail are free
 * strings.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroDocXInterestDataItemEntity : ITableEntity
    {
        /// <summary>
        ///  Partition key to mdx guid
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Row key to user guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MicroDocXInterestDataItemEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MicroDocXInterestDataItemEntity(string guid, string mdxguid)
        {
            // Because PartitionKey plus RowKey is unique, passing a user guid as the first
            // argument allows one interest row per user per document partition. Adding a second
            // row with the same pair conflicts.
            this.RowKey = guid;
            this.PartitionKey = mdxguid;
        }
        public string DMXContentItemGuid { get; set; }
        public DateTime RegisterationDate { get; set; }
        public string UserGuid { get; set; }
        public string Interest { get; set; }
        public string InterestJsonData { get; set; }
    }
}
