/*
 * Records one content-interaction item in cloud table storage in the background. The single shared
 * instance builds an entity from the caller's values and hands it to the shared cloud service
 * manager's save method, then traces the key on success.
 */
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Diagnostics;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public class MicroElleRelUtilityManager
    {
        private static readonly Lazy<MicroElleRelUtilityManager> instanceHolder = new Lazy<MicroElleRelUtilityManager>(() => new MicroElleRelUtilityManager());
        public static MicroElleRelUtilityManager Instance
        {
            get
            {
                return instanceHolder.Value;
            }
        }

        public MicroElleRelUtilityManager()
        {

        }
        
        /// <summary>
        /// This returns at once while the save runs on a thread-pool task. Callers get no result,
        /// and they are not told when a save fails or throws.
        /// </summary>
        public void RecordIMData(string userid, string microcode, string kind, string mdxguid, bool hasgpsdata = false, double lat = 0, double lng = 0, string owneruserid = null)
        {
            Task.Run(async () =>
            {
                MicroContentsIMRecordDataItemEntity entity;
                // Each call gets a fresh upper-case GUID key, and a null or empty userid is
                // replaced by the fixed "Anoymous" value.
                entity = new MicroContentsIMRecordDataItemEntity(Guid.NewGuid().ToString().ToUpper(), string.IsNullOrEmpty(userid)? "Anoymous" : userid)
                {
                    Kind = kind,
                    MicroCode = microcode,
                    MicroDocumentGuid = mdxguid,
                    HasGPSRecord = hasgpsdata,
                    Latitude = lat,
                    Longitude = lng,
                    OwnerUserID = owneruserid
                };

                if (await ElleRelCloudServiceManagerV2.Instance.SaveMicroContentsIMRecordDataItemEntity(entity))
                {
                    Trace.WriteLine(" ______________" + entity.PartitionKey + "_____________________");
                }

            });
        }

    }
}
