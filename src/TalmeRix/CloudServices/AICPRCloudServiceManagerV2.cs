/*
 * A lazily created singleton that keeps one table client and one blob client, both opened with the
 * connection string of ElleRelCloudServiceManagerV2, and uses them for CPR result files (blobs)
 * and their records (entities in one fixed table). Each method catches its own exceptions, writes
 * the message to the trace and returns false or null instead of throwing, so callers must check
 * the result. Containers and the table are created on demand before writes, so no setup call is
 * needed first; the reads create nothing. Downloads go through ElleRelCloudServiceManagerV2's own
 * instance rather than this class's clients.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using TalmeRix.TableDataEntity.Specific;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix.CloudServices
{
    /// <summary>
    /// CPR results in the cloud: the result files as blobs and their records (AICPRDataItemEntity), in
    /// the storage account of ElleRelCloudServiceManagerV2.
    /// </summary>
    public class AICPRCloudServiceManagerV2
    {
        /// <summary>
        /// Every record is written to and read from this one table name.
        /// </summary>
        private const string _aicprdataitemtable = "aicprdataitemtable";

        /// <summary>
        /// Both clients are built when the instance is built, on the first read of Instance, so
        /// anything that goes wrong while building them surfaces there, outside the methods' try
        /// blocks.
        /// </summary>
        private readonly TableServiceClient tableServiceClient = new TableServiceClient(ElleRelCloudServiceManagerV2.StorageConnectionString);
        private readonly BlobServiceClient _BlobServiceClient = new BlobServiceClient(ElleRelCloudServiceManagerV2.StorageConnectionString);

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the single instance once, on first
        /// access, even when several callers arrive together.
        /// </summary>
        private static readonly Lazy<AICPRCloudServiceManagerV2> instanceHolder = new Lazy<AICPRCloudServiceManagerV2>(() => new AICPRCloudServiceManagerV2());
        public static AICPRCloudServiceManagerV2 Instance => instanceHolder.Value;

        /// <summary>
        /// Uploads a local file as the named blob, replacing it, creating the container first;
        /// progress gets the bytes sent so far. False when the upload fails.
        /// </summary>
        public async Task<bool> UploadFileToContainerAsync(string filePath, string blobName, string containerName, IProgress<long> progress = null, object targetItem = null)
        {
            try
            {
                // Getting the container client makes no request; CreateIfNotExistsAsync does, and
                // it lets an upload to a container name never used before succeed.
                var container = _BlobServiceClient.GetBlobContainerClient(containerName);
                await container.CreateIfNotExistsAsync();
                // Uploading with options replaces a blob of the same name, and the progress
                // handler receives the running total of bytes sent.
                await container.GetBlobClient(blobName).UploadAsync(filePath, new BlobUploadOptions { ProgressHandler = progress });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in UploadFileToContainerAsync = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Calls with exactly four arguments bind to this overload and are forwarded with a null
        /// targetItem.
        /// </summary>
        public Task<bool> UploadFileToContainerAsync(string filePath, string btypePath, string containername, IProgress<long> progress)
            => UploadFileToContainerAsync(filePath, btypePath, containername, progress, null);

        /// <summary>
        /// A request error is traced and also reported as false, so a false result does not tell a
        /// missing blob from a failed call.
        /// </summary>
        public async Task<bool> IsBolbExistsAsync(string blobName, string containerName)
        {
            try
            {
                // The Response<bool> from ExistsAsync converts implicitly to its Value.
                return await _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName).ExistsAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in IsBolbExistsAsync = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Delegated as it stands, so downloads do not use this class's blob client.
        /// </summary>
        public Task<string> DownloadToStringFromContainerAsync(string blobName, string containerName, IProgress<long> progress = null)
            => ElleRelCloudServiceManagerV2.Instance.DownloadToStringFromContainerAsync(blobName, containerName, progress);

        public async Task<bool> SaveAICPRDataItemEntityAsync(AICPRDataItemEntity entity)
        {
            try
            {
                // Table creation is attempted before every save, which costs one extra request per
                // call but lets the first save into a fresh account succeed.
                await tableServiceClient.CreateTableIfNotExistsAsync(_aicprdataitemtable);
                // In Merge mode an entity with the same PartitionKey and RowKey keeps the
                // properties the new entity leaves unset instead of being replaced; a new key is
                // inserted.
                await tableServiceClient.GetTableClient(_aicprdataitemtable).UpsertEntityAsync(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveAICPRDataItemEntityAsync = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>The record of a result by the result's data guid (its partition).</summary>
        public async Task<AICPRDataItemEntity> GetAICPRDataItemEntityByDataGuidAsync(string dataGuid)
        {
            try
            {
                // Returns the first entity of the partition and stops enumerating; when a
                // partition holds several records, the service's order (RowKey ascending within a
                // partition) decides which one is returned.
                await foreach (var item in tableServiceClient.GetTableClient(_aicprdataitemtable).QueryAsync<AICPRDataItemEntity>(e => e.PartitionKey == dataGuid))
                {
                    return item;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetAICPRDataItemEntityByDataGuidAsync = {0}", ex.Message));
            }
            // Reached both when the partition is empty and when the query failed, so null covers
            // either case.
            return null;
        }

        public async Task<AICPRDataItemEntity> GetAICPRDataItemEntity(string rowKey)
        {
            try
            {
                // Filters on RowKey alone across all partitions, so the service has to scan the
                // table; if the same RowKey appears in several partitions, the one in the lowest
                // PartitionKey comes back.
                await foreach (var item in tableServiceClient.GetTableClient(_aicprdataitemtable).QueryAsync<AICPRDataItemEntity>(e => e.RowKey == rowKey))
                {
                    return item;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetAICPRDataItemEntity = {0}", ex.Message));
            }
            return null;
        }
    }
}
