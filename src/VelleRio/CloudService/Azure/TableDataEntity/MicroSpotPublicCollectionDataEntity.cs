using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Spot 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSpotPublicCollectionDataEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 Ownder Guid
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
        public MicroSpotPublicCollectionDataEntity()
        {
        }
        /// <summary>
        /// Partitioned by owner id, the same as the non-public collection entity.
        /// </summary>
        public MicroSpotPublicCollectionDataEntity(string guid, string ownerid)
        {
            this.RowKey = guid;
            this.PartitionKey = ownerid;
        }
        /// <summary>
        /// Collection 생성 날짜
        /// </summary>
        public DateTime CreationTimeStamp { get; set; }
        /// <summary>
        /// Collection 리스 시작 날짜
        /// </summary>
        public DateTime LeaseStartTimeStamp { get; set; }
        /// <summary>
        /// Collection 리스 종료 날짜
        /// </summary>
        public DateTime LeaseEndTimeStamp { get; set; }
        /// <summary>
        /// 접근 방식 - Full Public, Normal 
        /// </summary>
        public string AccessKind { get; set; }
        /// <summary>
        /// Collection 제목
        /// </summary>
        public string CollectionTitle { get; set; }
        /// <summary>
        /// Collection 설명
        /// </summary>
        public string CollectionDescription { get; set; }
        /// <summary>
        /// Collection 사용자 ID
        /// </summary>
        public string CollectionOnwer { get; set; }
        /// <summary>
        /// Collection 사용자 정보
        /// </summary>
        public string CollectionOnwerInfo { get; set; }
        /// <summary>
        /// Micro Code
        /// </summary>
        public string MicroCode { get; set; }
        /// <summary>
        /// Zip 코드
        /// </summary>
        public string ZipCode { get; set; }
        /// <summary>
        /// 주소 
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// GPS 위도
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// GPS 경도
        /// </summary>
        public double Longitude { get; set; }
    }
}
