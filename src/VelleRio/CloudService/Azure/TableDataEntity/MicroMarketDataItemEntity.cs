using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{

    /// <summary>
    /// Market 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroMarketDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Market Group by Property
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Market Items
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
        /// Needed by the table client to build the entity on read; RegisterDate then takes the
        /// stored value, not the current time.
        /// </summary>
        public MicroMarketDataItemEntity()
        {
        }

        /// <summary>
        /// Market items are partitioned by kind, so a listing of one kind stays in one partition.
        /// </summary>
        public MicroMarketDataItemEntity(string guid, string kind)
        {
            this.PartitionKey = kind;
            this.RowKey = guid;
            // Only this constructor stamps the registration time, in UTC. Entities built with the
            // empty constructor keep DateTime.MinValue until it is set or loaded from storage.
            this.RegisterDate = DateTime.UtcNow;
        }
        /// <summary>
        /// 등록한 Guid
        /// </summary>
        public string CreateUserGuid { get; set; }
        /// <summary>
        /// 등록일자
        /// </summary>
        public DateTime RegisterDate { get; set; }

        /// <summary>
        /// Goods 종류 : MarketPlace, Library, Platform 
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// Goods 그룹
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Goes with Group above. Nothing in this class keeps the two consistent, so callers must
        /// set both together.
        /// </summary>
        public string GroupGuid { get; set; }
        /// <summary>
        /// 제품 Title 혹은 상품명
        /// </summary>
        public string MarketTitle { get; set; }

        /// <summary>
        /// Market Goods에 대한 설명 (상세 설명은 Micro document를 참조하도록 한다.)
        /// </summary>
        public string MarketDescription { get; set; }
        /// <summary>
        /// 상품/서비스 Preview 이미지 URL
        /// </summary>
        public string MarketCoverImage { get; set; }

        /// <summary>
        /// The market item refers to a book entity through this guid. Nothing here enforces the
        /// link.
        /// </summary>
        public string MarketBookGuid { get; set; }
        /// <summary>
        /// MHP 사이트에서 검색하기 위한 Tag 정보
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 연계 페이지 정보
        /// </summary>
        public string Link { get; set; }
    }
}
