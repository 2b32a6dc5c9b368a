/*
 * Table entity describing one curator, partitioned by curator kind and keyed by curator ID, so an
 * ID is unique only within its kind. Columns cover grouping and operation mode, platform and
 * device, admin credentials, display name, description and image, location, license, JSON data
 * with extension columns, talk settings and a version.
 */
using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIACuratorDataEntity : ITableEntity
    {
        /// <summary>
        /// by CuratorKind
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// by CuratorID
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// Set to the UTC time of construction; rows read without this column keep the time of the
        /// read.
        /// </summary>
        public DateTime RegisterationDate { get; set; } = DateTime.UtcNow;
        public ETag ETag { get; set; }
        /// <summary>
        /// constructor
        /// </summary>
        public PELTAVIACuratorDataEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public PELTAVIACuratorDataEntity(string curatorid, string curatorkind)
        {
            // The first argument becomes RowKey (ID) and the second PartitionKey (kind). The
            // CuratorKind column is separate and is not filled from PartitionKey.
            this.RowKey = curatorid;
            this.PartitionKey = curatorkind;
        }
        /// <summary>
        /// 다수의 Curator를 그룹핑하기 위한 것으로 각 부스 또는 정치적 조직별로 분리하는 기준이 된다.
        /// </summary>
        public string CuratorGroupKey { get; set; }
        public string CuratorKey { get; set; }
        public string CuratorOperationMode { get; set; }
        public string CuratorPlatform { get; set; }
        public string CuratorDeviceUID { get; set; }
        public string CuratorKind { get; set; }
        public string MicroCode { get; set; }
        public string CuratorAdminID { get; set; }
        public string CuratorAdminPassword { get; set; }
        public string CuratorName { get; set; }
        public string CuratorDescription { get; set; }
        public string CuratorImage { get; set; }
        public string LocationCode { get; set; }
        public string LocationInfo { get; set; }
        public string LocationDisplayName { get; set; }
        public string DisplayIndex { get; set; }
        public string CuratorLicenseKey { get; set; }
        public string CuratorLicenseStatus { get; set; }
        /// <summary>
        /// The JSON payloads are raw strings that this class neither parses nor validates.
        /// </summary>
        public string RCSDataJson { get; set; }
        public string RCSDataJsonExt { get; set; }
        public string ControlDataJson { get; set; }
        public string ControlDataJsonExt { get; set; }
        public string TalkMode { get; set; }
        public string TalkAccessKey { get; set; }
        public string TalkDataGuid { get; set; }
        public string JsonData { get; set; }
        public string Version { get; set; }
    }
}
