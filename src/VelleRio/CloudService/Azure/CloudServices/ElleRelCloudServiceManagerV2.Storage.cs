/*
 * Opens one storage account for the cloud managers and reads blobs from it, turning every failure
 * into a fixed result instead of an exception. The private constructor builds a table client and a
 * blob client from StorageConnectionString, so tables and blobs always sit in the same account,
 * and other code reaches them only through Instance. Each blob helper builds its container and
 * blob clients per call, makes one request, and on any exception writes the message to Trace and
 * returns its own sentinel: false, null or 0. Callers must check that sentinel, since nothing is
 * thrown to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// The storage account behind the cloud managers, the table names of the other pieces and the
    /// blob helpers the pages call.
    /// </summary>
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// The one setting: the storage connection string from $TALMERIX_STORAGE, by default the
        /// local storage emulator (azurite on 127.0.0.1).
        /// </summary>
        internal static readonly string StorageConnectionString =
            Environment.GetEnvironmentVariable("TALMERIX_STORAGE") ?? "UseDevelopmentStorage=true";

        /// <summary>
        /// Built once in the constructor and shared by every blob helper below; only the container
        /// and blob clients are made per call.
        /// </summary>
        private BlobServiceClient _BlobServiceClient;

        /// <summary>
        /// Hands out the shared instance held by instanceHolder; the constructor is private, so
        /// this is the only way in.
        /// </summary>
        public static ElleRelCloudServiceManagerV2 Instance => instanceHolder.Value;

        /// <summary>
        /// Building the SDK clients here sends no request yet; a connection string the SDK cannot
        /// parse throws here, on first use of Instance.
        /// </summary>
        private ElleRelCloudServiceManagerV2()
        {
            // Table and blob clients read the same connection string, so the table names below and
            // the blob containers belong to one account.
            tableServiceClient = new TableServiceClient(StorageConnectionString);
            _BlobServiceClient = new BlobServiceClient(StorageConnectionString);
        }

        /// <summary>
        /// Names of the tables used by the other parts of this partial class. Each is lowercase
        /// letters only, which fits the storage rule that table names be alphanumeric and start
        /// with a letter.
        /// </summary>
        private const string _lanvofenauthdatatable = "lanvofenauthdatatable";
        private const string _lanvofenpaymentdatatable = "lanvofenpaymentdatatable";
        private const string _lanvofenreviewdatatable = "lanvofenreviewdatatable";
        private const string _microcoderegionmaptable = "microcoderegionmaptable";
        private const string _microcreditdatatable = "microcreditdatatable";
        private const string _microcreditexchangetable = "microcreditexchangetable";
        private const string _microcreditpaymentdatatable = "microcreditpaymentdatatable";
        private const string _microcreditpurchasedatatable = "microcreditpurchasedatatable";
        private const string _microdocumentcollaborationtable = "microdocumentcollaborationtable";
        private const string _microdocumentcollectiontable = "microdocumentcollectiontable";
        private const string _microdocumentcommentsdatatable = "microdocumentcommentsdatatable";
        private const string _microdocumentcontentstable = "microdocumentcontentstable";
        private const string _microdocumentinterestdatatable = "microdocumentinterestdatatable";
        private const string _microhomepagecollectiontable = "microhomepagecollectiontable";
        private const string _microhomepagemhpallowedtable = "microhomepagemhpallowedtable";
        private const string _microhomepagesubpaydatatable = "microhomepagesubpaydatatable";
        private const string _microhomepagesubscriptiondatatable = "microhomepagesubscriptiondatatable";
        private const string _microhomepagetable = "microhomepagetable";
        private const string _micromailtable = "micromailtable";
        private const string _micromarketgoodsdatatable = "micromarketgoodsdatatable";
        private const string _micromarkettable = "micromarkettable";
        private const string _micropaymenttable = "micropaymenttable";
        private const string _microplatformimrecordtable = "microplatformimrecordtable";
        private const string _microplatformlicensekeytable = "microplatformlicensekeytable";
        private const string _microplatformlogdatatable = "microplatformlogdatatable";
        private const string _microqncodeseachhistorytable = "microqncodeseachhistorytable";
        private const string _microsocialmediadatatable = "microsocialmediadatatable";
        private const string _microsocietymembertable = "microsocietymembertable";
        private const string _microsocietytable = "microsocietytable";
        private const string _microspotcollectiontable = "microspotcollectiontable";
        private const string _microspotpostingmembertable = "microspotpostingmembertable";
        private const string _microspotpostingtable = "microspotpostingtable";
        private const string _microstoreorderdatatable = "microstoreorderdatatable";
        private const string _microstoreshoppingbasketdatatable = "microstoreshoppingbasketdatatable";
        private const string _reservedmicrocodetable = "reservedmicrocodetable";
        private const string _smartkioskcollabusercollectiontable = "smartkioskcollabusercollectiontable";
        private const string _smartkioskcollectiontable = "smartkioskcollectiontable";
        private const string _smartkioskcontentslisttable = "smartkioskcontentslisttable";
        private const string _ssuserdatatable = "ssuserdatatable";
        private const string _ssuserinformationtable = "ssuserinformationtable";
        private const string _stockdatalibrarytable = "stockdatalibrarytable";
        private const string _talkdataitemstable = "talkdataitemstable";
        private const string _talkgroupdataitemstable = "talkgroupdataitemstable";

        /// <summary>
        /// Downloads a blob into a local file; false when it is missing or the download fails, and
        /// then no file is left (callers take an existing file for a finished download).
        /// </summary>
        public async Task<bool> DownloadFileFromContainerAsync(string localFilePath, string blobName, string containerName)
        {
            // DownloadToAsync with a path writes straight into that file, so a failure partway
            // through can leave a truncated file behind.
            try
            {
                // A missing container or blob only shows up here, as an exception from the
                // download request, and is handled by the catch below.
                await _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName).DownloadToAsync(localFilePath);
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception type and stack are dropped, and the
                // caller sees just false.
                Trace.WriteLine(string.Format("Error in DownloadFileFromContainerAsync = {0}", ex.Message));
                // This also removes a file that already sat at localFilePath before the call, not
                // only a partial download.
                if (File.Exists(localFilePath))
                    File.Delete(localFilePath);
            }
            return false;
        }

        /// <summary>
        /// Reads a blob as UTF-8 text; null when it is missing or the download fails.
        /// </summary>
        public async Task<string> DownloadToStringFromContainerAsync(string blobName, string containerName, IProgress<long> progress = null)
        {
            try
            {
                // The whole blob is buffered in memory before decoding, so memory use grows with
                // the blob's size.
                using var stream = new MemoryStream();
                // The progress handler gets the running count of bytes received; with progress
                // null, nothing is reported.
                await _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName)
                    .DownloadToAsync(stream, new BlobDownloadToOptions { ProgressHandler = progress });
                // GetString keeps a leading byte-order mark, so a blob saved with one starts with
                // U+FEFF.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DownloadToStringFromContainerAsync = {0}", ex.Message));
            }
            // An empty blob decodes to "" and a failure gives null, so callers can tell the two
            // apart.
            return null;
        }

        /// <summary>
        /// The blob's length in bytes; 0 when it cannot be read.
        /// </summary>
        public async Task<long> GetBlobFileSize(string blobName, string containerName)
        {
            try
            {
                // One properties request reads the length without downloading the content.
                var properties = await _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName).GetPropertiesAsync();
                return properties.Value.ContentLength;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetBlobFileSize = {0}", ex.Message));
            }
            // 0 is also the size of an empty blob, so it cannot tell an empty blob from a failed
            // read.
            return 0;
        }

        /// <summary>
        /// The blocking version of GetBlobFileSize, with the same 0 result on failure; it holds the
        /// calling thread for the whole request.
        /// </summary>
        public long GetBlobFileSizeNoAsync(string blobName, string containerName)
        {
            try
            {
                return _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName).GetProperties().Value.ContentLength;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetBlobFileSizeNoAsync = {0}", ex.Message));
            }
            return 0;
        }

        /// <summary>
        /// The blob's metadata with its content MD5 (base64, empty when the service has none) under
        /// "contentmd5"; null when it cannot be read.
        /// </summary>
        public async Task<IDictionary<string, string>> GetFileMetaDataAsync(string blobName, string containerName)
        {
            try
            {
                // The properties request returns both the user metadata and the service-computed
                // content hash.
                BlobProperties properties = await _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName).GetPropertiesAsync();
                // The copy is a new dictionary, so adding the hash does not change the SDK's
                // metadata. The indexer overwrites any user metadata key named "contentmd5". A
                // 16-byte MD5 becomes a 24-character base64 string.
                return new Dictionary<string, string>(properties.Metadata)
                {
                    ["contentmd5"] = properties.ContentHash == null ? "" : Convert.ToBase64String(properties.ContentHash)
                };
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetFileMetaDataAsync = {0}", ex.Message));
            }
            return null;
        }
    }
}
