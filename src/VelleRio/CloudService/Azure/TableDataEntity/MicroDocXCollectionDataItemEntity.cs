using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Collection entry under the item owner's partition; kind is noted as bookmark, link, note or
    /// reference.
    /// </summary>
    public class MicroDocXCollectionDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition key to Item ownerguid
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Row key to Item guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MicroDocXCollectionDataItemEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MicroDocXCollectionDataItemEntity(string guid, string owneruserguid)
        {
            this.RowKey = guid;
            this.PartitionKey = owneruserguid;
        }
        /// <summary>
        /// Not set by the constructors, so it reads default(DateTime) until assigned.
        /// </summary>
        public DateTime RegietrationDate { get; set; }
        /// <summary>
        /// info : bookmark, link, note, refernce
        /// </summary>
        public string CollectionKind { get; set; }
        public string CollectionGuid { get; set; }
        /// <summary>
        /// 8limit db
        /// </summary>
        public string CollectionCategory { get; set; }
        public string OwnerUserID { get; set; }
        public string MDXContentGuid { get; set; }
        public string MDXContentComment { get; set; }
        public string MDXContentCategoryGuid { get; set; }
        public string MDXContentCategoryName { get; set; }
        public string MDXContentAcquireLocation { get; set; }
        public string MDXContentAcquireMID { get; set; }

    }
}
