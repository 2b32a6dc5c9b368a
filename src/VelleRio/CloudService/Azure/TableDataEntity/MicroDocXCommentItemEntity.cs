/*
 * Table entity for one comment. It is partitioned by the mdxguid argument, so a document's
 * comments share a partition, and keyed by a per-comment guid. It references content, item and
 * sub-item guids, the writer's user guid, the comment text, a value, a JSON payload and an
 * attached comment guid.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroDocXCommentItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition key to mdx owner guid
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Row key to mdx comment guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MicroDocXCommentItemEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MicroDocXCommentItemEntity(string guid, string mdxguid)
        {
            this.RowKey = guid;
            this.PartitionKey = mdxguid;
        }
        public string DMXContentGuid { get; set; }
        public string DMXContentItemGuid { get; set; }
        public string DMXContentSubItemGuid { get; set; }
        /// <summary>
        /// RegisterationDate is set by neither constructor and stays at DateTime.MinValue until
        /// assigned. It is separate from the service-maintained Timestamp.
        /// </summary>
        public DateTime RegisterationDate { get; set; }
        public string UserGuid { get; set; }
        public string Comment { get; set; }
        public string CommentValue { get; set; }
        public string CommentJsonData { get; set; }
        public string AttacchedCommentGuid { get; set; }
    }
}
