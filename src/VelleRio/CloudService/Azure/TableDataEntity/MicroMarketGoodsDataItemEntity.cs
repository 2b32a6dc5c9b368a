using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Market GoodsInfo 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroMarketGoodsDataItemEntity : ITableEntity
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
        /// Required by the table client for reads.
        /// </summary>
        public MicroMarketGoodsDataItemEntity()
        {
        }

        /// <summary>
        /// Goods rows are partitioned by the guid of their market, so all goods of one market are
        /// fetched together.
        /// </summary>
        public MicroMarketGoodsDataItemEntity(string guid, string marketguid)
        {
            this.PartitionKey = marketguid;
            this.RowKey = guid;
        }
        /// <summary>
        /// Goods 종류 : MarketPlace, Library, Platform 
        /// </summary>
        public string Kind { get; set; }
        /// <summary>
        /// Goods Kind
        /// </summary>
        public string GooddsKind { get; set; }
        /// <summary>
        /// Goods 그룹
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Goes with Group above, the same as in the market entity. No check ties the two together.
        /// </summary>
        public string GroupGuid { get; set; }


        /// <summary>
        /// Guid of the related book. It is stored as a plain string, and nothing checks it.
        /// </summary>
        public string LanvoFenGuid { get; set; }

        /// <summary>
        /// Market Goods에 대한 설명 (상세 설명은 Micro document를 참조하도록 한다.)
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 연계 페이지 정보
        /// </summary>
        public string Link { get; set; }
    }
}
