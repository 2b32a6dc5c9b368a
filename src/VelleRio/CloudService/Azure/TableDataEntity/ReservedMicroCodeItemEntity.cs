using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Code에 대한 예약 정보를 관리 하기 위한 Entity 스키마 (Interative Angency = Booking 이고 실제 예약 정보는 Order라는 이름으로 저장하려고 했지만 
    /// Customer Account의 Order와 명확이 구분하기 위하여 Reserved로 정의 한다.
    /// </summary>
    public class ReservedMicroCodeItemEntity : ITableEntity
    {
        /// <summary>
        /// MicroCode로 파티션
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
        public ReservedMicroCodeItemEntity()
        {
        }
        /// <summary>
        /// Reservations are partitioned by micro code, so all reservations of one code are read
        /// together. Rent dates and the price are strings and must be parsed before comparing them.
        /// </summary>
        public ReservedMicroCodeItemEntity(string guid, string microcode)
        {
            this.PartitionKey = microcode;
            this.RowKey = guid;
        }
        /// <summary>
        /// 부가 설명 (예약 정보는 Micro Collection GUID)
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 점유자의 Guid
        /// </summary>
        public string OnwerGuid { get; set; }
        /// <summary>
        /// 점유자의 User ID
        /// </summary>
        public string OnwerID { get; set; }
        /// <summary>
        /// Micro Code Rent Kind
        /// Time based Payment, Products Selling
        /// </summary>
        public string RentKind { get; set; }
        /// <summary>
        /// 대여 시간 또는 구매 금액
        /// </summary>
        public string RentPrice { get; set; }
        /// <summary>
        /// 대여 상태 및 구매 상태
        /// </summary>
        public string RentStatus { get; set; }
        /// <summary>
        /// 대여 시작 시간 또는 예약 시작 시간
        /// </summary>
        public string RentStartDate { get; set; }
        /// <summary>
        /// 대여 종료 시간 또는 예약 종료 시간
        /// </summary>
        public string RentEndDate { get; set; }
    }

}
