/*
 * Entry row extending a user record, partitioned by the user key with one guid per entry. Each row
 * carries a kind, key, value and extra text fields, a timestamp, a JSON string and a version.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class UserInformationDataEntity : ITableEntity   //extended from main user data
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        /// <summary>
        /// The guid becomes the row key, so one user key can hold any number of entries in its
        /// partition, each with its own guid.
        /// </summary>
        public UserInformationDataEntity(string guid, string userkey)
        {
            this.PartitionKey = userkey;
            this.RowKey = guid;
        }

        public UserInformationDataEntity() { }


        public String DataKind { get; set; }

        public String DataKey { get; set; }

        public DateTime DataTimeStamp { get; set; }

        public String DataValue { get; set; }

        public String DataMore { get; set; }

        public String DataExtra { get; set; }



        // master data 

        public string JsonData { get; set; }
        public string Version { get; set; }



    }
}
