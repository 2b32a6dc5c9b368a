using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Spot 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSpotPostingItemEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 MicroCodeGuid+ETC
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
        /// Posting 리스 시작 날짜
        /// </summary>
        public DateTime LeaseStartTimeStamp { get; set; } = DateTime.Now;
        /// <summary>
        /// Posting 리스 종료 날짜
        /// </summary>
        public DateTime LeaseEndTimeStamp { get; set; } = DateTime.Now;
        /// <summary>
        /// Spot Posting 종류
        /// </summary>
        public string SpotPostingKind { get; set; } = "Org";
        /// <summary>
        /// Posting 활성 여부
        /// </summary>
        public bool IsPostingActive { get; set; } = true;
        /// <summary>
        /// The property initialisers still run with this constructor: the lease dates take local
        /// DateTime.Now, the kind is "Org" and the posting is active.
        /// </summary>
        public MicroSpotPostingItemEntity()
        {
        }
        /// <summary>
        /// The posting is partitioned by the owner id argument. The initialised defaults above also
        /// apply here.
        /// </summary>
        public MicroSpotPostingItemEntity(string guid, string ownerid)
        {
            this.RowKey = guid;
            this.PartitionKey = ownerid;
        }
        /// <summary>
        /// 게시물 타이틀
        /// </summary>
        public string CollectionTitle { get; set; }
        /// <summary>
        /// Spot 설명
        /// </summary>
        public string CollectionDescription { get; set; }
        /// <summary>
        /// Spot 종류 : Register or Review
        /// </summary>
        public string CollectionCategory { get; set; }
        /// <summary>
        /// Spot 종류
        /// </summary>
        public string SpotKind { get; set; }
        /// <summary>
        /// Micro Code Machine Id
        /// </summary>
        public string MachineID { get; set; }
        /// <summary>
        /// Machine Code
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// Micro Collection Guid
        /// </summary>
        public string MicroCollectionGuid { get; set; }
        /// <summary>
        /// Micro Code
        /// </summary>
        public string MicroCode { get; set; }
        /// <summary>
        /// MHP 종류
        /// </summary>
        public string MHPKind { get; set; }
        /// <summary>
        /// MHP Guid
        /// </summary>
        public string MHPGuid { get; set; }

        /// <summary>
        /// MHP Sign Code
        /// </summary>
        public string MHPSignCoode { get; set; }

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
        /// GPS Bound 그룹 데이타
        /// </summary>
        public string GPSBoundData { get; set; }
        /// <summary>
        /// Spot 등록 날짜
        /// </summary>
        public DateTime RegisterTimeStamp { get; set; }
        /// <summary>
        /// PostingTimeLineEnabled
        /// </summary>
        public bool PostingTimeLineEnabled { get; set; }
        /// <summary>
        /// Micro Document Guid
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// Micro Document Blob Name
        /// </summary>
        public string MicroDocumentBloBName { get; set; }
        /// <summary>
        /// 리뷰 개수
        /// </summary>
        public int ReviewCount { get; set; }
        /// <summary>
        /// 엑세스 모드
        /// </summary>
        public string AccessMode { get; set; }
        /// <summary>
        /// 엑세스 인증 정보
        /// </summary>
        public string AccessAuthentificationData { get; set; }
        /// <summary>
        /// 포스팅 활성 범위
        /// </summary>
        public int PostingActiveRange { get; set; }
        /// <summary>
        /// Posting Authorization - Public, Member, SuperMember, Admin
        /// </summary>
        public string PostingAuthorization { get; set; }
        /// <summary>
        /// Spot Posting Guid
        /// </summary>
        public string SpotPostingGuid { get; set; }
        /// <summary>
        /// 부여된 사용자 Guid
        /// </summary>
        public string AssignedUserGuid { get; set; }
        /// <summary>
        /// 변경 플래그
        /// </summary>
        public string UpdateFlag { get; set; }
        /// <summary>
        /// 결제 데이터 유무
        /// </summary>
        public bool HasPaymentData { get; set; }
        /// <summary>
        /// Payment Guid
        /// </summary>
        public string PaymentGuid { get; set; }
        /// <summary>
        /// Micro Code의 과금 형태 : Buy or Rent
        /// </summary>
        public string PaymentOption { get; set; }
        /// <summary>
        /// 지불 상태
        /// </summary>
        public string PaymentStatus { get; set; }
        /// <summary>
        /// MicroCodde의 지불 광고 Micro Document
        /// </summary>
        public string MicroADSPaymentGuid { get; set; }
        /// <summary>
        /// 광고 상태
        /// </summary>
        public string MicroADSPaymentStatus { get; set; }
        /// <summary>
        /// Active Locale
        /// </summary>
        public string ActiveLocale { get; set; }

        /// <summary>
        /// SortIndex
        /// </summary>
        public string SortIndex { get; set; }
    }

}
