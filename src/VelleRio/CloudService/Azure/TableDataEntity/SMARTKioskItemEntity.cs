/*
 * Table row holding one kiosk's registration, placement, grouping, licensing and payload data.
 * Kiosk kind is the partition key and machine id is the row key, so kiosks of one kind share a
 * partition. The parameterless constructor lets the table client build instances when reading
 * rows, and the two-argument constructor sets both keys before a write.
 */
using System;
using Azure;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity.Data;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class SMARTKioskItemEntity : ITableEntity
    {
        public string PartitionKey { get; set; }
        // kiosk kind..
        public string RowKey { get; set; }
        // guid - machine id

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        /// <summary>
        /// Set from the local clock when the object is constructed, including when the table client
        /// builds one during a read; a stored value read from the row then replaces it.
        /// </summary>
        public DateTime RegisterationDate { get; set; } = DateTime.Now;  // start date


        public SMARTKioskItemEntity() { }

        /// <summary>
        /// Arguments come machine id first, but the machine id becomes the row key and the kind
        /// becomes the partition key. Each kind-and-machine pair identifies exactly one row in the
        /// table.
        /// </summary>
        public SMARTKioskItemEntity(string machineid, string kioskkind)
        {
            this.RowKey = machineid;
            this.PartitionKey = kioskkind;
        }

        public string KioskOperationMode { get; set; }  // active...

        public string MachinePlatform { get; set; }

        public string DeviceUID { get; set; }      // uid

        public string DeviceKind { get; set; }   // kind of device...

        public string UKey { get; set; }  // uniq key

        public string UKeyClassification { get; set; } // classification test user or operation work..

        public string KioskAdminID { get; set; }
        public string KioskAdminPassword { get; set; }

        public string KioskName { get; set; }
        public string KioskDescription { get; set; }
        public string KioskImage { get; set; }

        public string KioskLocationCode { get; set; }
        public string KioskLocationInfo { get; set; }

        public string KioskILAddress { get; set; }
        public string KioskILZipCode { get; set; }
        /// <summary>
        /// Longitude and latitude are doubles, so they are stored as numeric columns, unlike the
        /// string GPS pair in DeliveringInfoData.
        /// </summary>
        public double KioskILLng { get; set; }
        public double KioskILLat { get; set; }

        // Index
        public String DisplayIndex { get; set; } // by manipulation...

        public String MachineGroupName { get; set; }


        public String MachineGroup { get; set; }
        public String MachineGroupOption { get; set; }

        public String MachineGroupIndex { get; set; }
        public String MachineGroupID { get; set; }

        // kiosk key
        public string MachineLicenseKey { get; set; }
        public string MachineLicenseStatus { get; set; }

        public String LicenseKey { get; set; }
        public String LicenseKeyStatus { get; set; }

        // business model kind
        public string BizModelKind { get; set; }

        /// <summary>
        /// The amount is kept as text, so any arithmetic on it must parse it first.
        /// </summary>
        public String PaymentAmount { get; set; }

        // book guid
        public string OrderBookGuid { get; set; }

        public string DescriptionBookGuid { get; set; }

        // special category

        public string SpotCategory { get; set; }

        // data

        public string RCSDataJson { get; set; }

        // JSON data extended
        public string RCSDataJsonExt { get; set; }

        // other data
        public string JsonData { get; set; }


        // version
        public string Version { get; set; }



    }
}
