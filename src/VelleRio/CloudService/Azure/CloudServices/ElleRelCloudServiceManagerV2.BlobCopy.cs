using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Diagnostics;
using Newtonsoft.Json;

using System.Xml.Serialization;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Leases the first blob in the container, copies it to a new blob whose name is a GUID, a
        /// dash and the source name, then breaks the lease if it is still held. Any exception is
        /// written to the console and rethrown.
        /// </summary>
        public async Task CopyBlobToBlobWithLeaseBreak(BlobContainerClient container)
        {
            try
            {
                // In an empty container FirstOrDefault returns null, so reading Name throws before
                // any lease is taken.
                var blob = container.GetBlobs().FirstOrDefault().Name;


                var sourceBlob = container.GetBlobClient(blob);
                if (await sourceBlob.ExistsAsync()) // Source to copy.                   
                {
                    // Lease the source blob for the copy operation 
                    // to prevent another client from modifying it.
                    var lease = sourceBlob.GetBlobLeaseClient();

                    // Specifying -1 for the lease interval creates an infinite lease.
                    await lease.AcquireAsync(TimeSpan.FromSeconds(-1));

                    try
                    {
                        // Get the source blob's properties and display the lease state.
                        var sourceProperties = await sourceBlob.GetPropertiesAsync();
                        Console.WriteLine($"Lease state: {sourceProperties.Value.LeaseState}");

                        // Get a BlobClient representing the destination blob with a unique name.
                        var destBlob = container.GetBlobClient(Guid.NewGuid() + "-" + sourceBlob.Name);

                        // Start the copy operation.
                        await destBlob.StartCopyFromUriAsync(sourceBlob.Uri);

                        // Get the destination blob's properties.
                        var destProperties = await destBlob.GetPropertiesAsync();

                        // The lease state is read again so the break is attempted only while the blob
                        // is still leased.
                        sourceProperties = await sourceBlob.GetPropertiesAsync();
                        if (sourceProperties.Value.LeaseState == LeaseState.Leased)
                        {
                            // Break the lease on the source blob.
                            await lease.BreakAsync();

                            // Update the source blob's properties.
                            sourceProperties = await sourceBlob.GetPropertiesAsync();
                        }
                    }
                    catch
                    {
                        await lease.BreakAsync();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        //copy file single from blob to blob
        public async Task<bool> copyBlobToBlob(string blobcontainer,string srcblob,string desblob)
        {
            bool flag = false;
            try
            {
                
                BlobContainerClient container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                var sourceBlob = container.GetBlobClient(srcblob);
                if (await sourceBlob.ExistsAsync())//source to copy                                     
                {
                    // Get a BlobClient representing the destination blob.
                    var destBlob = container.GetBlobClient(desblob);

                    // Start the copy operation.
                    var copyOperation = await destBlob.StartCopyFromUriAsync(sourceBlob.Uri);

                    // Wait for the copy, then get the destination blob's properties and display the copy status.
                    var operation = await copyOperation.WaitForCompletionAsync();
                    // The properties are read after the wait so the copy status and completion
                    // time show the finished copy, not the pending one.
                    var properties = await destBlob.GetPropertiesAsync();

                    Console.WriteLine($"Copy status: {properties.Value.CopyStatus}");
                    Console.WriteLine($"Copy progress: {properties.Value.CopyProgress}");
                    Console.WriteLine($"Completion time: {properties.Value.CopyCompletedOn}");
                    Console.WriteLine($"Total bytes: {properties.Value.ContentLength}");
                    flag = true;
                }
                else
                { 
                    Trace.WriteLine("Not found  = " + srcblob);               
                }
            }
            catch (RequestFailedException ex)
            {
                // Only storage request failures are caught here, and they leave the flag false.
                Console.WriteLine(ex.Message);
            }
            return flag;
        }
    }
}
