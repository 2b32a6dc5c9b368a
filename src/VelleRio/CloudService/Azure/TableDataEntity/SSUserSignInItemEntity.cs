/*
 * Full user sign-in row, keyed like the reduced variant with user kind as the partition and a guid
 * as the row. It holds credentials, first and last access dates, device fields, remote sign codes
 * and a JSON string for further user data.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{

    public class SSUserSignInItemEntity : ITableEntity
    {

        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }



        /// <summary>
        /// Only the two keys are set here; the UserKind property is not filled from the userkind
        /// argument and must be assigned separately if it is to be stored as its own column.
        /// </summary>
        public SSUserSignInItemEntity(string guid, string userkind)
        {
            this.PartitionKey = userkind;
            this.RowKey = guid;
        }

        public SSUserSignInItemEntity() { }


        public string UserID { get; set; }

        public string UserPhoneNumberID { get; set; }

        public string UserEmailAddress { get; set; }

        public string UserName { get; set; }

        public string UserKind { get; set; }
        public string UserStatus { get; set; }

        public string Country { get; set; }


        public string UserPhotoThumbnail { get; set; }


        /// <summary>
        /// These dates are non-nullable, so a fresh instance holds default(DateTime) until a caller
        /// assigns them.
        /// </summary>
        public DateTime FirstRegisteredDate { get; set; }

        public DateTime LastAccessDate { get; set; }


        public string Password { get; set; }

        public string AccessKey { get; set; }

        public string SecureKeyID { get; set; }

        public string CertificationID { get; set; }


        public string ExtentedTableID { get; set; }

        public string UseInformationTableID { get; set; }


        public String ControlAuthorization { get; set; }

        public String ControlAuthorizationCode { get; set; }



        // mobile device kind  ea
        public string MobileDeviceKind { get; set; }

        public string MobileDeviceID { get; set; }

        // remote sign access code
        public string RemoteSignAccessCode { get; set; }
        public string RemotePeerSignAccessCode { get; set; }
        public string RemoteSignData { get; set; }




        /// <summary>
        /// A single string column, so any structured extra data is serialized by the caller before
        /// a write and parsed after a read.
        /// </summary>
        public string JsonUserData { get; set; }


        public string Version { get; set; }
    }

}
