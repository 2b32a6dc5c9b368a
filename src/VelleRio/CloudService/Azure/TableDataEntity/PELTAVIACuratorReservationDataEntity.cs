/*
 * Table entity for one reservation against a curator, partitioned by the curatorguid argument and
 * keyed by a per-reservation guid. It stores the reservation window, the reserver's name, ID and
 * number with their kinds, a code, a status with JSON detail, booth references, a time band index,
 * linked content, and completion and notify states.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIACuratorReservationDataEntity : ITableEntity
    {
        /// <summary>
        /// by CuratorGuid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// by Guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// Start and end default to two separate UtcNow reads taken in declaration order, so a new
        /// instance has an end equal to or a few ticks after its start. Nothing later enforces
        /// start before end.
        /// </summary>
        public DateTime ReservationStartDate { get; set; } = DateTime.UtcNow;
        public DateTime ReservationEndDate { get; set; } = DateTime.UtcNow;
        public ETag ETag { get; set; }
        /// <summary>
        /// constructor
        /// </summary>
        public PELTAVIACuratorReservationDataEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public PELTAVIACuratorReservationDataEntity(string guid, string curatorguid)
        {
            this.RowKey = guid;
            this.PartitionKey = curatorguid;
        }
        public string Name { get; set; }
        public string ID { get; set; }
        public string IDKind { get; set; }
        public string Number { get; set; }
        public string NumberKind { get; set; }
        public string ReservationCode { get; set; }
        public string ReservationStatus { get; set; }
        public string ReservationStatusJson { get; set; }
        public string BoothMicroCode { get; set; }
        public string BoothGuid { get; set; }
        public string BoothIndex { get; set; }
        public string TimbandIndex { get; set; }
        public string ContentLinkKind { get; set; }
        public string ContentLinkStatus { get; set; }
        public string ContentLinkGuid { get; set; }
        public string CompleteState { get; set; }
        public string NotifyState { get; set; }
    }
}
