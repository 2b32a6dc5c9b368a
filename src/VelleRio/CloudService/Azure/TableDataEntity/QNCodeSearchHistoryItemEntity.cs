using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// QNCode Search History를 보관하기 위한 Entity 스키마
    /// </summary>
    public class QNCodeSearchHistoryItemEntity : ITableEntity
    {
        /// <summary>
        /// 사용자 Guid로 파티션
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
        public QNCodeSearchHistoryItemEntity()
        {
        }
        /// <summary>
        /// History is partitioned by the owner id, so one user's search history is one partition.
        /// </summary>
        public QNCodeSearchHistoryItemEntity(string guid, string ownerid)
        {
            this.PartitionKey = ownerid;
            this.RowKey = guid;
        }
        /// <summary>
        /// QNCode 검색 종류 (Manual, Voice, Image)
        /// </summary>
        public string SearchKind { get; set; }
        /// <summary>
        /// QNCode 인식 결과 - MicroCode며식
        /// </summary>
        public string QNCode { get; set; }
        /// <summary>
        /// 선택한 주소값
        /// </summary>
        public string SearchAddress { get; set; }
        /// <summary>
        /// 검색 주소값의 X좌표
        /// </summary>
        public string SearchAddressGPSX { get; set; }
        /// <summary>
        /// 검새 주소값의 GPSY 좌표
        /// </summary>
        public string SearchAddressGPSY { get; set; }
        /// <summary>
        /// QNCode 인식 결과 데이터 
        /// 예) MicroCode. MicroHome Page, MicroDocument의 검색 결과 리커드 수 : Document에 대한 이미지.
        /// </summary>
        public string SearchRecord { get; set; }
        /// <summary>
        /// JSON 데이터 
        /// </summary>
        public string JsonData { get; set; }
        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }
    }
}
