/*
 * Table entity describing one document record, partitioned by user ID with a per-document guid row
 * key, plus a plain wrapper that pairs such a record with a spot posting entity. The row carries
 * kind and mode, title and abstract text, blob name, access level, category, location, JSON
 * extensions, version and payment fields.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class MicroDocumentItemDataEntity : ITableEntity
    {
        /// <summary>
        /// Partition Key by UserID
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by Guid
        /// </summary>
        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }
       
        public ETag ETag { get; set; }

        public MicroDocumentItemDataEntity()
        {
        }
        /// <summary>
        /// Argument order is row guid first, then user ID.
        /// </summary>
        public MicroDocumentItemDataEntity(string guid,string userid)
        {
            this.RowKey = guid;
            this.PartitionKey = userid;
        }
        /// <summary>
        /// (BookKind)
        /// </summary>
        public string MDXKind { get; set; }
        /// <summary>
        /// Request,Pub
        /// </summary>
        public string BookMode { get; set; }
        public string BookExtInfoJason { get; set; }
        public int InventoryIndex { get; set; }
        public DateTime DocumentCreationTimeStamp { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// 실제 Title Colunn을 활용하지 않고 Title Text를 사용함 Cloud DB쿼리에서 지원하지 않음
        /// </summary>
        public string TitleText { get; set; }
        public string AbstractText { get; set; }
        public string AuthorInfo { get; set; }
        public string CoverImage { get; set; }
        public string MicroDocumentGuid { get; set; }
        public string MicroDocumentBloBName { get; set; }
        public string AccessLevel { get; set; }
        public string CategoryGuid { get; set; }
        public string ContentLength { get; set; }
        public string Ukey { get; set; }
        public string GKey { get; set; }
        /// <summary>
        /// HasLocationInfo flags whether the address and coordinate columns hold real data. GPSX
        /// and GPSY are strings while Latitude and Longitude are doubles, and nothing here keeps
        /// the two pairs in step.
        /// </summary>
        public bool HasLocationInfo { get; set; }
        public string ZipCode { get; set; }
        public string Address { get; set; }
        public string GPSX { get; set; }
        public string GPSY { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// JsonData and BookExtInfoJason are stored as opaque strings, so table queries cannot
        /// filter on fields inside them.
        /// </summary>
        public string JsonData { get; set; }
        public string Version { get; set; }
        public string UpdateFlag { get; set; }
        /// <summary>
        /// The payment fields are strings, so PaymentAmount must be parsed before any arithmetic.
        /// </summary>
        public string PaymentKind { get; set; }
        public string PaymentInfo { get; set; }
        public string PaymentAmount { get; set; }
        public string SupportLocale { get; set; }
    }
    /// <summary>
    /// Not a table entity: a plain object that carries a spot posting together with its document
    /// row.
    /// </summary>
    public class MicroDocumentViewModelDataEntity
    {
        public MicroDocumentViewModelDataEntity() { }
        /// <summary>
        /// Stores both references as given, with no null checks.
        /// </summary>
        public MicroDocumentViewModelDataEntity(MicroSpotPostingItemEntity spotPostingEntity,MicroDocumentItemDataEntity entity)
        {
            this.SpotPostingEntity = spotPostingEntity;
            this.Entity = entity;
        }
        public MicroSpotPostingItemEntity SpotPostingEntity { get; set; }
        public MicroDocumentItemDataEntity Entity { get; set; }
    }
}
