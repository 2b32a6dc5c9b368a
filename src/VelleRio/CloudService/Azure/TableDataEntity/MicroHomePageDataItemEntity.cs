using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    ///  Home Page 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroHomePageDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Table Partition Key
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
        /// Azure.Data.Tables needs a public parameterless constructor to create this entity when it
        /// reads rows back, so this one must stay even though it sets nothing.
        /// </summary>
        public MicroHomePageDataItemEntity()
        {
        }

        /// <summary>
        /// MicroHomePage 속성을 정의하기 위한 스크마
        /// </summary>
        public MicroHomePageDataItemEntity(string guid, string ownerid)
        {
            // The guid becomes the RowKey and the owner id the PartitionKey, so all home pages of
            // one owner share a partition and can be read with a single partition query. The pair
            // must be unique, or an insert fails.
            this.RowKey = guid;
            this.PartitionKey = ownerid;
        }

        /// <summary>
        /// MicroHomePage 생성 날짜
        /// </summary>
        public DateTime MicroHomePageCreationTimeStamp { get; set; }
        /// <summary>
        /// 제목
        /// </summary>
        public string TitleText { get; set; }
        /// <summary>
        /// 요약
        /// </summary>
        public string AbstractText { get; set; }
        /// <summary>
        /// 작성자
        /// </summary>
        public string AuthorInfo { get; set; }
        /// <summary>
        /// 커버 이미지
        /// </summary>
        public string CoverImage { get; set; }
        /// <summary>
        /// Micro Document Guid
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// Micro Document Blob Name
        /// </summary>
        public string MicroDocumentBloBName { get; set; }
        /// <summary>
        /// Properties from here down have no summary; they are stored as plain string columns, and
        /// renaming any of them changes the column name, so rows already written lose that value on
        /// read.
        /// </summary>
        public string MicroCollectionCode { get; set; }
        public string MembershipMicroDocumentGuid { get; set; }
        public string MembershipMicroDocumentBloBName { get; set; }
        public string MSMicroDocumentGuid { get; set; }
        public string MSMicroDocumentBloBName { get; set; }
        public string MSKeyword { get; set; }
        public string MSCategory { get; set; }
        public string MSCategoryGuid { get; set; }
        /// <summary>
        /// Micro Code
        /// </summary>
        public string MicroCode { get; set; }
        /// <summary>
        /// 중분류
        /// </summary>
        public string ShortMicroCode { get; set; }
        /// <summary>
        /// 해시태그
        /// </summary>
        public string HashTag { get; set; }
        /// <summary>
        /// Home Page 종류
        /// </summary>
        public string MicroHPOwnerKind { get; set; }
        /// <summary>
        /// 사업자 등록번호
        /// </summary>
        public string RegisterNo { get; set; }
        /// <summary>
        /// 사업자 등록번호 Sub 번호
        /// </summary>
        public string RegisterSubNo { get; set; }
        /// <summary>
        /// Home Page업종 
        /// </summary>
        public string BusinessKind { get; set; }
        /// <summary>
        /// 연락처
        /// </summary>
        public string RegisterContactNo { get; set; }
        /// <summary>
        /// Zip 코드
        /// </summary>
        public string ZipCode { get; set; }
        /// <summary>
        /// 주소 
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// GPS X 좌표
        /// </summary>
        public string GPSX { get; set; }
        /// <summary>
        /// GPS Y 좌표
        /// </summary>
        public string GPSY { get; set; }
        /// <summary>
        /// GPS 위도
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// GPS 경도
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// Membership 모드
        /// </summary>
        public string MembershipMode { get; set; }
        /// <summary>
        /// 환영 메세지
        /// </summary>
        public string WelcomeMessage { get; set; }
        /// <summary>
        /// 추가 프로퍼티
        /// </summary>
        public string MicroStoreProperty { get; set; }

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
