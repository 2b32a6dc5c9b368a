/*
 * Copies one blob to another container with a server-side copy, and reads table entities for one
 * partition key from a given time onward. Both methods use client fields of the class and report
 * failures by logging and returning false or null, not by throwing.
 */
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {

        public enum UserDataQueryKind
        {
            UserID,
            MobilePhoneNo,
            CertificationID,
            ControlAuthorizationCode,
            RemoteSignAccessCode,
            RemotePeerSignAccessCode
        }
        /// <summary>
        /// Returns true once the copy operation has completed. It returns false when the source
        /// blob does not exist or when a RequestFailedException is thrown; any other exception
        /// reaches the caller.
        /// </summary>
        public async Task<bool> TransferToBlobAsync(string srcblobcontainer, string desblobcontainer, string srcblob, string desblob)
        {
            try
            {
                var sourceBlobContainerClient = _BlobServiceClient.GetBlobContainerClient(srcblobcontainer);
                var destinationBlobContainerClient = _BlobServiceClient.GetBlobContainerClient(desblobcontainer);
                var sourceBlobClient = sourceBlobContainerClient.GetBlobClient(srcblob);

                // The source is checked first, so a missing source never starts a copy on the
                // destination.
                var check = await sourceBlobClient.ExistsAsync();
                if (check)
                {
                    var destinationBlobClient = destinationBlobContainerClient.GetBlobClient(desblob);
                    // The copy is started by the service from the source blob's URI, so the data
                    // does not pass through this process.
                    var copyOperation = await destinationBlobClient.StartCopyFromUriAsync(sourceBlobClient.Uri);
                    // Waits until the service reports that the copy has finished.
                    await copyOperation.WaitForCompletionAsync();
                    // Properties are read only after completion, so the logged status, progress,
                    // time and length describe the finished copy.
                    var result = await destinationBlobClient.GetPropertiesAsync();
                    Console.WriteLine($"Copy status: {result.Value.CopyStatus}");
                    Console.WriteLine($"Copy progress: {result.Value.CopyProgress}");
                    Console.WriteLine($"Completion time: {result.Value.CopyCompletedOn}");
                    Console.WriteLine($"Total bytes: {result.Value.ContentLength}");
                    return true;
                }
                else
                {
                    Trace.WriteLine($"Not found  = {srcblob}");
                    destinationBlobContainerClient = null;
                    sourceBlobClient = null;
                }
            }
            catch (global::Azure.RequestFailedException e)
            {
                Console.WriteLine(e.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns every entity in partition ownerid whose Timestamp is at or after date. On any
        /// error it returns null, never a partial list.
        /// </summary>
        public async Task<List<TalkDataItemEntity>>? GetTalkGroupDataItemEnityList(string ownerid, DateTime date)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
            List<TalkDataItemEntity> talkdataitems = new List<TalkDataItemEntity>();
            try
            {
                // QueryAsync sends no request here; pages are fetched only as the loop below
                // enumerates them.
                var queryResultsMaxPerPage = tableClient.QueryAsync<TalkDataItemEntity>(e => e.PartitionKey == ownerid && e.Timestamp >= date);
                Exception? _exception = null;
                try
                {

                    await foreach (var item in queryResultsMaxPerPage)
                    {
                        talkdataitems.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    _exception = ex;
                }
                // A paging error is held and rethrown afterward, so it reaches the outer catch.
                if (_exception is not null)
                    throw _exception;

                return talkdataitems;
            }
            catch (Exception ex)
            {
                // Errors from building the query and from paging both end here.
                Trace.WriteLine( string.Format("Error in GetTalkGroupDataItemEnityList = {0}", ex.Message));
            };
            return null;
        }

    }
}
