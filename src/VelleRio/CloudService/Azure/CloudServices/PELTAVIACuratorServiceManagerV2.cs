/*
 * Stores curator records and their reservations in two tables of the shared storage account. Every
 * public method only picks a table and a filter or an entity. It hands them to GetFirstAsync,
 * which returns the first row the query yields, or to SaveAsync, which upserts one entity.
 * Failures are logged to Trace and come back as null or false, never as exceptions. Reservations
 * are partitioned by curator guid, so lookups that pass one stay in a single partition.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// Curator (booth) registry and its reservations, in the storage account of
    /// ElleRelCloudServiceManagerV2. Lookups give the first match, or null when nothing matches or the
    /// query fails; saves merge into the row and create the table first.
    /// </summary>
    public class PELTAVIACuratorServiceManagerV2
    {
        private const string _peltaviacuratortable = "peltaviacuratortable";
        private const string _peltaviacuratorreservationtable = "peltaviacuratorreservationtable";

        /// <summary>
        /// This manager opens its own table client on the same connection string as
        /// ElleRelCloudServiceManagerV2, so the curator tables sit in the same account.
        /// </summary>
        private readonly TableServiceClient tableServiceClient = new TableServiceClient(ElleRelCloudServiceManagerV2.StorageConnectionString);

        /// <summary>
        /// Lazy's default mode runs the constructor once even if several threads ask for Instance
        /// at the same time.
        /// </summary>
        private static readonly Lazy<PELTAVIACuratorServiceManagerV2> instanceHolder = new Lazy<PELTAVIACuratorServiceManagerV2>(() => new PELTAVIACuratorServiceManagerV2());
        public static PELTAVIACuratorServiceManagerV2 Instance => instanceHolder.Value;

        /// <summary>
        /// Filters on two properties and not on the keys, so the query scans every partition of the
        /// curator table.
        /// </summary>
        public Task<PELTAVIACuratorDataEntity> GetPELTAVIACuratorDataEntityByCuratorUIDAsync(string platform, string duid)
            => GetFirstAsync<PELTAVIACuratorDataEntity>(_peltaviacuratortable, e => e.CuratorPlatform == platform && e.CuratorDeviceUID == duid);

        /// <summary>The curator guid is the row key (the machine id).</summary>
        public Task<PELTAVIACuratorDataEntity> GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(string guid)
            => GetFirstAsync<PELTAVIACuratorDataEntity>(_peltaviacuratortable, e => e.RowKey == guid);

        /// <summary>
        /// If several curators share a micro code, the first row the service returns wins.
        /// </summary>
        public Task<PELTAVIACuratorDataEntity> GetPELTAVIACuratorDataEntityByMicroCodeAsync(string microcode)
            => GetFirstAsync<PELTAVIACuratorDataEntity>(_peltaviacuratortable, e => e.MicroCode == microcode);

        /// <summary>
        /// Merge mode keeps the properties of an existing row that the entity does not carry.
        /// </summary>
        public Task<bool> SavePELTAVIACuratorDataEntityAsync(PELTAVIACuratorDataEntity entity)
            => SaveAsync(_peltaviacuratortable, entity);

        /// <summary>Without a curator guid the code is looked up under every curator.</summary>
        public Task<PELTAVIACuratorReservationDataEntity> GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(string code, string curatorguid = null)
            => curatorguid == null
                ? GetFirstAsync<PELTAVIACuratorReservationDataEntity>(_peltaviacuratorreservationtable, e => e.ReservationCode == code)
                : GetFirstAsync<PELTAVIACuratorReservationDataEntity>(_peltaviacuratorreservationtable, e => e.ReservationCode == code && e.PartitionKey == curatorguid);

        /// <summary>
        /// Both the reservation ID and the curator guid must match, and the guid is the
        /// reservation's partition key.
        /// </summary>
        public Task<PELTAVIACuratorReservationDataEntity> GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(string id, string curatorguid)
            => GetFirstAsync<PELTAVIACuratorReservationDataEntity>(_peltaviacuratorreservationtable, e => e.ID == id && e.PartitionKey == curatorguid);

        /// <summary>
        /// Matches the row key alone, so the same key under several curators returns whichever the
        /// service lists first.
        /// </summary>
        public Task<PELTAVIACuratorReservationDataEntity> GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(string rowkey)
            => GetFirstAsync<PELTAVIACuratorReservationDataEntity>(_peltaviacuratorreservationtable, e => e.RowKey == rowkey);

        public Task<bool> SavePELTAVIACuratorReservationDataEntityAsync(PELTAVIACuratorReservationDataEntity entity)
            => SaveAsync(_peltaviacuratorreservationtable, entity);

        /// <summary>
        /// The SDK turns the expression into a service-side filter, so only comparisons it can
        /// translate may be used here.
        /// </summary>
        private async Task<T> GetFirstAsync<T>(string table, Expression<Func<T, bool>> filter) where T : class, ITableEntity, new()
        {
            try
            {
                // Returning on the first item stops the enumeration, so no further result pages
                // are requested.
                await foreach (T item in tableServiceClient.GetTableClient(table).QueryAsync(filter))
                {
                    return item;
                }
            }
            catch (Exception ex)
            {
                // Logs with the table name, for example "Error in peltaviacuratortable lookup =
                // ..."; a table that does not exist also ends here and yields null.
                Trace.WriteLine(string.Format("Error in {0} lookup = {1}", table, ex.Message));
            }
            return null;
        }

        private async Task<bool> SaveAsync<T>(string table, T entity) where T : ITableEntity
        {
            try
            {
                // Makes one extra request on every save; when the table already exists it returns
                // without error.
                await tableServiceClient.CreateTableIfNotExistsAsync(table);
                // Upsert inserts the row when its partition and row keys are new, otherwise it
                // merges into the stored row.
                await tableServiceClient.GetTableClient(table).UpsertEntityAsync(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in {0} save = {1}", table, ex.Message));
            }
            // Reached only when creating the table or upserting the row threw.
            return false;
        }
    }
}
