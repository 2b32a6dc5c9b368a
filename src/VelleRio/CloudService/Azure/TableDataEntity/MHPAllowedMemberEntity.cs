/*
 * Table entity linking a user, by guid and ID, to a data guid and a data item guid. It is
 * partitioned by an owner guid with a per-row guid key, so one owner's entries share a partition.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MHPAllowedMemberEntity : ITableEntity
    {
        /// <summary>
        /// Owner kind + Guid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MHPAllowedMemberEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MHPAllowedMemberEntity(string guid, string ownerguid)
        {
            // RowKey is assigned before PartitionKey here, but the argument order is the same as
            // its siblings: row guid first, then owner guid.
            this.RowKey = guid;
            this.PartitionKey = ownerguid;
        }
        public string DataGuid { get; set; }
        public string DataItemGuid { get; set; }
        public string UserGuid { get; set; }
        public string UserID { get; set; }
    }
}
