using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// License key record; no summary covers the class itself. License dates here are strings, not
    /// DateTime, so comparing them means parsing them first.
    /// </summary>
    public class MicroPlatformLicenseKeyDataEntity : ITableEntity
    {
        /// <summary>
        /// This holds the license key, set by the constructor below.
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// This holds the region, so one key can have a row for each region.
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        /// <summary>
        /// Note the order of the arguments: the key comes first and becomes the partition, the
        /// region second and becomes the row.
        /// </summary>
        public MicroPlatformLicenseKeyDataEntity(string licensekey, string region)
        {
            this.PartitionKey = licensekey;
            this.RowKey = region;
        }

        /// <summary>
        /// Required by the table client for reads.
        /// </summary>
        public MicroPlatformLicenseKeyDataEntity()
        {
        }

        /// <summary>
        /// 라이센스 승인 상태
        /// </summary>
        public string ApprovalState { get; set; }

        /// <summary>
        /// 라이센스 승인 Key
        /// </summary>
        public string ApprovalKey { get; set; }

        /// <summary>
        /// 라이센스 정보
        /// </summary>
        public string LicenseData { get; set; }

        /// <summary>
        /// CPU ID
        /// </summary>
        public string CPUID { get; set; }

        /// <summary>
        /// VelleRio ID (Customer Data와 연결되어 있다.)
        /// </summary>
        public string VelleRioID { get; set; }

        /// <summary>
        /// 승인 등급
        /// </summary>
        public string CertificationLevel { get; set; }

        /// <summary>
        /// Micro 코드 방식에 발급되어 최종 승인 처리
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// 추가 정보
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// 연결 정보
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Platform 사용 권한 정보
        /// </summary>
        public string Authorization { get; set; }

        #region Customer info.
        /// <summary>
        /// Customer License Serial Number
        /// </summary>
        public string CustomerSerialNo { get; set; }

        /// <summary>
        /// Serial Code
        /// </summary>
        public string CustomerSerialCode { get; set; }

        /// <summary>
        /// License Scope
        /// </summary>
        public string CustomerLicScope { get; set; }

        /// <summary>
        /// License Start Date
        /// </summary>
        public string CustomerLicStartDate { get; set; }

        /// <summary>
        /// License End Date
        /// </summary>
        public string CustomerLicEndDate { get; set; }

        /// <summary>
        /// Customer Region
        /// </summary>
        public string CustomerRegion { get; set; }

        /// <summary>
        /// Customer email
        /// </summary>
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Customer Organization
        /// </summary>
        public string CustomerOrganization { get; set; }

        /// <summary>
        /// Customer Address
        /// </summary>
        public string CustomerAddress { get; set; }

        /// <summary>
        /// Customer Country
        /// </summary>
        public string CustomerCountry { get; set; }

        /// <summary>
        /// Customer Extended JSON Data
        /// </summary>
        public string ExtenedJsonData { get; set; }

        #endregion
    }
}
