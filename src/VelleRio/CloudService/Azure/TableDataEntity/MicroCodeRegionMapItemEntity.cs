/*
 * Table entity mapping a code to a region. The region is the partition key and the code the row
 * key, so a code appears at most once per region. City and Region are extra columns, and Region is
 * never filled from PartitionKey.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroCodeRegionMapItemEntity : ITableEntity
    {
        /// <summary>
        /// Region 
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Sub Region -> ZipCode
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public MicroCodeRegionMapItemEntity()
        {
        }
        public MicroCodeRegionMapItemEntity(string microcodeu, string regiona)
        {
            this.PartitionKey = regiona;
            this.RowKey = microcodeu;
        }
        public string City { get; set; }
        public string Region { get; set; }
    }
}
