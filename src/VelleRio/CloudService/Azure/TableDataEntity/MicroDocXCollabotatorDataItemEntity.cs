using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Collaborator row under the document owner's partition; permissions are stored for each side.
    /// </summary>
    public class MicroDocXCollabotatorDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Partition key to mdx ownerguid
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Row key to collabotator guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MicroDocXCollabotatorDataItemEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        /// <param name="owneruserguid">Owner User Guid</param>
        public MicroDocXCollabotatorDataItemEntity(string guid, string owneruserguid)
        {
            this.RowKey = guid;
            this.PartitionKey = owneruserguid;
        }
        public DateTime RegietrationDate { get; set; }
        public string CollaboratorUserGuid { get; set; }
        public string CollaboratorUserID { get; set; }
        public string Permission { get; set; }
        public string Status { get; set; }
        public string OwnerPeerStatus { get; set; }
        public string PeerStatus { get; set; }
        /// <summary>
        /// Permission codes are strings "0", "1", "2" as noted, not integers.
        /// </summary>
        public string OwnerPermission { get; set; } //0 : no, 1:read , 2:cowork
        public string PeerPermission { get; set; } //0 : no, 1:read , 2:cowork

    }
}
