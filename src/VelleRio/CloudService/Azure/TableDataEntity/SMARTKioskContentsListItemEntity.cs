/*
 * Table row for one content item assigned to a kiosk machine. The machine id is the partition key
 * and an item guid is the row key, so all items of one machine sit in one partition and can be
 * listed with a single partition query.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class SMARTKioskContentsListItemEntity : ITableEntity
    {
        public string PartitionKey { get; set; }
        // machine id
        public string RowKey { get; set; }
        // guid

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public SMARTKioskContentsListItemEntity() { }

        /// <summary>
        /// Arguments come guid first, but the machine id becomes the partition key and the guid the
        /// row key. Passing them in the wrong order scatters one machine's items across partitions.
        /// </summary>
        public SMARTKioskContentsListItemEntity(string guid, string machineid)
        {
            this.RowKey = guid;
            this.PartitionKey = machineid;
        }

        public DateTime RegisterationDate { get; set; }  // start date

        public string LastUpdateFlag { get; set; }
        public string ContentLinkGuid { get; set; }            // guid

        public string ContentKind { get; set; }   // price, info, traffic, taxi...

        public string ContentIndex { get; set; }   

        public string ContentStatus { get; set; }


        public string RCSDesignJsonData { get; set; }

        public string JsonData { get; set; }


        // version
        public string Version { get; set; }
    }
}
