using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// SMARTKiosk CollabUser 정보를 보관하기 위한 Entity 스키마 
    /// </summary>
    public class SMARTKioskCollabUserDataEntity : ITableEntity
    {
        /// <summary>
        /// MicroCode를 보관하는 MachineID 
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Table Row Key
        /// </summary>
        public string RowKey { get; set; }
        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// ETag
        /// </summary>
        public ETag ETag { get; set; }
        /// <summary>
        /// Required by the table client for reads.
        /// </summary>
        public SMARTKioskCollabUserDataEntity()
        {
        }
        public SMARTKioskCollabUserDataEntity(string guid, string machineid)
        {
            // Collaborators are partitioned by machine id, so all collaborators of one kiosk are
            // listed together.
            this.RowKey = guid;
            this.PartitionKey = machineid;
        }
        /// <summary>
        /// 등록한 날짜
        /// </summary>
        public DateTime RegisterationDate { get; set; }
        /// <summary>
        /// 소유자 UserID
        /// </summary>
        public string OwnerUserID { get; set; }
        /// <summary>
        /// 소유자 UserGuid
        /// </summary>
        public string OwnerUserGuid { get; set; }
        /// <summary>
        /// 협업자 UserID
        /// </summary>
        public string CollabUserID { get; set; }
        /// <summary>
        /// 협업자 GUID
        /// </summary>
        public string CollabUserGuid { get; set; }
        /// <summary>
        /// 접근 권한
        /// </summary>
        public string AccessMode { get; set; }
    }
}
