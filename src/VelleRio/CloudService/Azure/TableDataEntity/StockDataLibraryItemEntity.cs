/*
 * Table row describing one stored blob item. The owner guid is the partition key and the item's
 * own guid is the row key, so all items of one owner can be listed with a single partition query.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class StockDataLibraryItemEntity : ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public StockDataLibraryItemEntity() { }

        public StockDataLibraryItemEntity(string guid, string useguid)
        {
            this.PartitionKey = useguid;
            this.RowKey = guid;
        }

        public DateTime RegisterationDate { get; set; }
        public string BlobName { get; set; }

        public string Blob { get; set; }  //URI
        public string Kind { get; set; }  // MyPicture, ...

        public string Ext { get; set; }   // png, jpg....

        /// <summary>
        /// Both dimensions sit in one string, so code that needs them as numbers has to split and
        /// parse it.
        /// </summary>
        public string Size { get; set; }   // width x height

        public string Access { get; set; }  // Access setting

    }
}
