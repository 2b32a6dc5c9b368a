using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Spot 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSpotCollectionDataEntity : ITableEntity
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
        public MicroSpotCollectionDataEntity()
        {
        }
        /// <summary>
        /// The RowKey is set before the PartitionKey here; the order has no effect. The collection
        /// is partitioned by owner id.
        /// </summary>
        public MicroSpotCollectionDataEntity(string guid, string ownerid)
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
        /// Spot 종류
        /// Normal, Ads, Business
        /// </summary>
        public string CollectionKind { get; set; }
        /// <summary>
        /// 접근 방식 - Full Public, Normal 
        /// </summary>
        public string AccessKind { get; set; }
        /// <summary>
        /// Spot 제목
        /// </summary>
        public string CollectionTitle { get; set; }
        /// <summary>
        /// Spot 설명
        /// </summary>
        public string CollectionDescription { get; set; }
        /// <summary>
        /// Spot 이미지
        /// </summary>
        public string CollectionTImage { get; set; }
        /// <summary>
        /// Spot 사용자 ID
        /// </summary>
        public string CollectionOnwer { get; set; }
        /// <summary>
        /// Spot 사용자 정보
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
        /// <summary>
        /// Micro Document Guid
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// Micro Document Blob Name
        /// </summary>
        public string MicroDocumentBloBName { get; set; }
        /// <summary>
        /// Spot category with no summary; it is a free string.
        /// </summary>
        public string SpotCategory { get; set; }
        /// <summary>
        /// 비즈니스 모델 종류
        /// </summary>
        public string BizModelKind { get; set; }
        /// <summary>
        /// The amount is stored as a string, so it has to be parsed before any arithmetic or
        /// numeric comparison.
        /// </summary>
        public string PaymentAmount { get; set; }
        /// <summary>
        /// Guid of the order book for this spot. Nothing in this entity checks it.
        /// </summary>
        public string OrderBookGuid { get; set; }
        /// <summary>
        /// Menu Description Micro Collection
        /// </summary>
        public string DescriptionBookGuid { get; set; }
        /// <summary>
        /// Microコードに登録された LanvoFen の 個数
        /// </summary>
        public int MBCollectionCount { get; set; }
        /// <summary>
        /// GPS Bound 그룹 데이타
        /// </summary>
        public string GPSBoundData { get; set; }
    }
}
