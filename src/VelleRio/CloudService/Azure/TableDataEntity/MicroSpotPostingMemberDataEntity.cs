using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Micro Spot 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroSpotPostingMemberDataEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 postingguid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        ///  MicroCode Post ing 그룹 관리용 사용자 Guid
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
        /// Spot 등록 날짜
        /// </summary>
        public DateTime RegisterTimeStamp { get; set; } = DateTime.Now;
        /// <summary>
        /// Micro Code의 옵션 메뉴의 시작 시간
        /// </summary>
        public DateTime PermissionStartTimeStamp { get; set; } = DateTime.Now;

        /// <summary>
        /// Micro Code 옵션 메뉴의 종료 시간 (UserEnd시간이 NowTime 보다 높을경우는 제한)
        /// </summary>
        public DateTime PermissionEndTimeStamp { get; set; } = DateTime.Now;
        /// <summary>
        /// The initialisers still run, so all three timestamps start at the same local
        /// DateTime.Now, giving a permission window of zero length.
        /// </summary>
        public MicroSpotPostingMemberDataEntity()
        {
        }
        /// <summary>
        /// Members are partitioned by posting guid, so all members of one posting are read
        /// together; the guid stands for the user.
        /// </summary>
        public MicroSpotPostingMemberDataEntity(string guid, string postingguid)
        {
            this.RowKey = guid;
            this.PartitionKey = postingguid;
        }
        /// <summary>
        /// Allowed userid
        /// </summary>
        public string AllowedUserID { get; set; }
        /// <summary>
        /// Allowed UserGuid
        /// </summary>
        public string AllowedUserGuid { get; set; }
         /// <summary>
        /// 사용자 Role 정보
        /// </summary>
        public string PermissionLevel { get; set; }
        /// <summary>
        /// Micro Spot형
        /// Edit
        /// Review
        /// Ads
        /// </summary>
        public string SpotKind { get; set; }
    }
}
