/*
 * Reduced user row that carries only identity, contact and thumbnail fields. It is keyed by user
 * kind as the partition and a guid as the row.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{

    public class SSSimpleUserSignInItemEntity : ITableEntity
    {

        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }



        /// <summary>
        /// The guid becomes the row key and the user kind the partition key, so all users of one
        /// kind are grouped in one partition.
        /// </summary>
        public SSSimpleUserSignInItemEntity(string guid, string userkind)
        {
            this.PartitionKey = userkind;
            this.RowKey = guid;
        }

        public SSSimpleUserSignInItemEntity() { }


        public string UserID { get; set; }

        public string UserPhoneNumberID { get; set; }

        public string UserEmailAddress { get; set; }

        public string UserName { get; set; }


        public string UserPhotoThumbnail { get; set; }

    }

}
