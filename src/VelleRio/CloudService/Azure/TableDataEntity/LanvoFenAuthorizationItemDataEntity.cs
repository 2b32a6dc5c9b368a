using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Table entity recording one grant between two users. Its partition is the guid passed as
    /// mdxguid, so every grant for one item shares a partition, and its row key is a per-grant
    /// guid. Both sides are stored as a guid and an ID string.
    /// </summary>
    public class LanvoFenAuthorizationItemDataEntity : ITableEntity
    {
        /// <summary>
        /// Document MAUX Guid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public LanvoFenAuthorizationItemDataEntity()
        {
        }
        /// <summary>
        /// First argument is the row key and second the partition key.
        /// </summary>
        public LanvoFenAuthorizationItemDataEntity(string guid,string mdxguid)
        {
            this.PartitionKey = mdxguid;
            this.RowKey = guid;
        }
        public string Kind { get; set; }
        public string AllowUserGuid { get; set; }
        public string AllowUserID { get; set; }
        public string AllowedUserGuid { get; set; }
        public string AllowedUserID { get; set; }
    }
}
