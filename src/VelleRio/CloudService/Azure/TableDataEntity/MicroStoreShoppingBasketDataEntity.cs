using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// MicroStore Shopping Basket 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroStoreShoppingBasketDataEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 User Guid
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
        public MicroStoreShoppingBasketDataEntity()
        {
        }

        /// <summary>
        /// Basket entries are partitioned by user guid, and the registration time is taken in UTC
        /// here.
        /// </summary>
        public MicroStoreShoppingBasketDataEntity(string guid, string userguid)
        {
            this.PartitionKey = userguid;
            this.RowKey = guid;
            this.RegisterDate = DateTime.UtcNow;
        }
        /// <summary>
        /// 등록 종류
        /// </summary>
        public string ShoppingBasketKind { get; set; }

        /// <summary>
        /// 판매 Item Guid
        /// </summary>
        public string SellingBookItemGuid { get; set; }

        /// <summary>
        /// 등록 일자
        /// </summary>
        public DateTime RegisterDate { get; set; }


        /// <summary>
        /// 상품 옵션
        /// </summary>
        public string POption { get; set; }

        /// <summary>
        /// 수량
        /// </summary>
        public int Amount { get; set; }
    }
}
