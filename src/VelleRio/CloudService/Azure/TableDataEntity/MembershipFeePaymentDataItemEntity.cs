using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Carries only keys, ETag and timestamp; no payment fields are declared on this type.
    /// </summary>
    public class MembershipFeePaymentDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Owner kind + Guid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Row Key by guid
        /// </summary>
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public MembershipFeePaymentDataItemEntity()
        {
        }
        /// <summary>
        /// parameter 생성자
        /// </summary>
        public MembershipFeePaymentDataItemEntity(string guid, string ownerguid)
        {
            this.RowKey = guid;
            this.PartitionKey = ownerguid;
        }
    }
}
