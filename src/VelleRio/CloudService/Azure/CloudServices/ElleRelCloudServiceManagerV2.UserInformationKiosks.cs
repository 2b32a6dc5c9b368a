/*
 * Reads, writes and deletes rows in four Azure Table Storage tables: user information, kiosk
 * contents lists, kiosk collaborator users and kiosk items. Every read builds a TableClient from
 * the shared tableServiceClient, sends a filtered query, drains every page into a list, and
 * returns either the list or its first element. Any exception is written to Trace and turned into
 * null for reads or false for writes and deletes, so callers must check those values rather than
 * catch. Only the save methods create their table; reads and deletes assume it already exists.
 */
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Diagnostics;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        public async Task<List<UserInformationDataEntity>> GetUserInformationDataEntity(string userkey)
        {
            // This call sits outside the try, so anything it throws reaches the caller instead of
            // becoming null.
            TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);
            try
            {
                // The query is lazy: the lambda is translated into a service-side filter, and no
                // request is sent until the loop below enumerates it.
                global::Azure.AsyncPageable<UserInformationDataEntity> queryResultsLINQ = tableClient.QueryAsync<UserInformationDataEntity>(e => e.PartitionKey == userkey);
                List<UserInformationDataEntity> returnlist = new List<UserInformationDataEntity>();
                // Each page is fetched as the loop advances, so service errors surface here and
                // land in the catch. The whole result is held in memory.
                await foreach (UserInformationDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                // When no row has this PartitionKey, the result is an empty list rather than null.
                // Null is reserved for a failed query.
                return returnlist;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace and the key that was
                // queried are not.
                Trace.WriteLine("Error in GetSFInfoItemEntity = {0}" + e.Message);
            }

            // This is reached only through the catch, so null here always means the query failed.
            return null;
        }

        /// <summary>
        /// This is the blocking twin of GetUserInformationDataEntity(userkey), with the same
        /// filter, the same empty-versus-null rules and the same logging. It holds the calling
        /// thread while each page is fetched.
        /// </summary>
        public List<UserInformationDataEntity> GetUserInformationDataEntityNoAysnc(string userkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);
            try
            {
                global::Azure.Pageable<UserInformationDataEntity> queryResultsLINQ = tableClient.Query<UserInformationDataEntity>(e => e.PartitionKey == userkey);
                List<UserInformationDataEntity> returnlist = new List<UserInformationDataEntity>();
                foreach (UserInformationDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in GetSFInfoItemEntity = {0}" + e.Message);
            }

            return null;
        }
        public async Task<UserInformationDataEntity> GetUserInformationDataEntityByRowKey(string roweky)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);
            try
            {
                // This filter uses RowKey alone, so the service has to search every partition
                // instead of one.
                global::Azure.AsyncPageable<UserInformationDataEntity> queryResultsLINQ = tableClient.QueryAsync<UserInformationDataEntity>(e => e.RowKey == roweky);
                List<UserInformationDataEntity> returnlist = new List<UserInformationDataEntity>();
                await foreach (UserInformationDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                // If the same RowKey exists under several PartitionKeys, only the first row the
                // service returns is kept. Null therefore means either no match or a failed query,
                // and the caller cannot tell which.
                return returnlist.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in GetSFInfoItemEntity = {0}" + e.Message);
            }

            return null;
        }

        public async Task<List<UserInformationDataEntity>> GetUserInformationDataEntity(string userkey, string datakey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);
            try
            {
                // DataKey is an ordinary property, not a key. Rows are matched within the userkey
                // partition by comparing that property, and several rows may match.
                global::Azure.AsyncPageable<UserInformationDataEntity> queryResultsLINQ = tableClient.QueryAsync<UserInformationDataEntity>(e => e.PartitionKey == userkey && e.DataKey == datakey);
                List<UserInformationDataEntity> returnlist = new List<UserInformationDataEntity>();
                await foreach (UserInformationDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in GetSFInfoItemEntity = {0}" + e.Message);
            }

            return null;
        }

        public async Task<List<UserInformationDataEntity>> GetUserInformationDataEntity()
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);
            try
            {

                // With no filter, this reads every row of the table across all partitions into one
                // list. Its cost grows with the table size.
                global::Azure.AsyncPageable<UserInformationDataEntity> queryResultsLINQ = tableClient.QueryAsync<UserInformationDataEntity>();
                List<UserInformationDataEntity> returnlist = new List<UserInformationDataEntity>();
                await foreach (UserInformationDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in GetSFInfoItemEntity = {0}" + e.Message);
            }

            return null;
        }

        public async Task<bool> SaveUserInformationDataEntity(UserInformationDataEntity entity)
        {
            try
            {
                //create our table if it doesn't exist, will create a table even if not required
                tableServiceClient.CreateTableIfNotExists(_ssuserinformationtable);

                TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);

                // UpsertEntityAsync with no mode argument merges. A new key inserts the row, and
                // an existing row keeps any stored properties this entity does not set. No ETag
                // check is made, so concurrent writers overwrite each other.
                await tableClient.UpsertEntityAsync<UserInformationDataEntity>(entity);
                // True only means the service accepted the upsert. Any failure, including a null
                // entity, goes to the catch and returns false.
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in SaveSFInfoItemEntity = {0}" + e.Message);
            }

            return false;
        }

        public bool SaveUserInformationDataEntityNoAsync(UserInformationDataEntity entity)
        {
            try
            {
                //create our table if it doesn't exist, will create a table even if not required
                tableServiceClient.CreateTableIfNotExists(_ssuserinformationtable);

                TableClient tableClient = tableServiceClient.GetTableClient(_ssuserinformationtable);

                // This is the same create-then-merge-upsert sequence as
                // SaveUserInformationDataEntity, but it blocks the calling thread.
                tableClient.UpsertEntity<UserInformationDataEntity>(entity);

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in SaveUserInformationDataEntityNoAsync = {0}" + e.Message);
            }

            return false;
        }

        public async Task<bool> DeleteUserInformationDataEntity(UserInformationDataEntity entity)
        {
            try
            {
                // The row is addressed only by the entity's PartitionKey and RowKey; its other
                // properties are ignored. A null entity throws inside the try and yields false.
                await tableServiceClient.GetTableClient(_ssuserinformationtable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in DeleteSFInfoItemEntity = {0}" + e.Message);
            }

            return false;
        }

        /// <summary>
        /// SMARTKioskContentsListItemEntity methods
        /// </summary>

        public async Task<List<SMARTKioskContentsListItemEntity>> GetSMARTKioskContentsListItemEntityByMachineID(string machineid)
        {
            // Contents-list rows are partitioned by machine ID, so this query stays within one
            // partition and returns every row for that machine.
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcontentslisttable);
            try
            {
                global::Azure.AsyncPageable<SMARTKioskContentsListItemEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskContentsListItemEntity>(e => e.PartitionKey == machineid);
                List<SMARTKioskContentsListItemEntity> returnlist = new List<SMARTKioskContentsListItemEntity>();
                await foreach (SMARTKioskContentsListItemEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskContentsListItemEntity = {e.Message}");
            }

            return null;
        }

        public async Task<bool> SaveSMARTKioskContentsListItemEntity(SMARTKioskContentsListItemEntity entity)
        {
            try
            {
                //create our table if it doesn't exist, will create a table even if not required
                tableServiceClient.CreateTableIfNotExists(_smartkioskcontentslisttable);

                TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcontentslisttable);

                // Merge-upsert, as for user information: properties not set on the entity survive
                // on an existing row.
                await tableClient.UpsertEntityAsync<SMARTKioskContentsListItemEntity>(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in SaveSMARTKioskContentsListItemEntity = {e.Message}");
            }

            return false;
        }

        public async Task<bool> DeleteSMARTKioskContentsListItemEntity(SMARTKioskContentsListItemEntity entity)
        {
            try
            {
                // Deletes by key only, with no existence check beforehand.
                await tableServiceClient.GetTableClient(_smartkioskcontentslisttable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in DeleteSMARTKioskContentsListItemEntity = {e.Message}");
            }

            return false;
        }

        public async Task<SMARTKioskCollabUserDataEntity> GetSMARTKioskCollabUserDataEntityByMachineIDAndCollabUser(string machineid, string collabuserid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);
            try
            {
                // PartitionKey narrows the query to the machine, and CollabUserID is then compared
                // as an ordinary property. Only the first matching row is returned.
                global::Azure.AsyncPageable<SMARTKioskCollabUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskCollabUserDataEntity>(e => e.PartitionKey == machineid && e.CollabUserID == collabuserid);
                List<SMARTKioskCollabUserDataEntity> returnlist = new List<SMARTKioskCollabUserDataEntity>();
                await foreach (SMARTKioskCollabUserDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                // Null covers three cases: no match, a failed query, or a table that was never
                // created.
                return returnlist.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskItemEntity = {e.Message}");
            }

            return null;
        }

        public async Task<List<SMARTKioskCollabUserDataEntity>> GetSMARTKioskCollabUserDataEntityByMachineID(string machineid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);
            try
            {
                // This returns every collaborator row stored under the machine's partition, or an
                // empty list if there are none.
                global::Azure.AsyncPageable<SMARTKioskCollabUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskCollabUserDataEntity>(e => e.PartitionKey == machineid);
                List<SMARTKioskCollabUserDataEntity> returnlist = new List<SMARTKioskCollabUserDataEntity>();
                await foreach (SMARTKioskCollabUserDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskCollabUserDataEntityByMachineID = {e.Message}");
            }

            return null;
        }

        public async Task<List<SMARTKioskCollabUserDataEntity>> GetSMARTKioskCollabUserDataEntityByCollabUserID(string collabuserid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);
            try
            {
                // Without a PartitionKey condition, this compares CollabUserID in every partition.
                // One user attached to several machines yields one row per machine.
                global::Azure.AsyncPageable<SMARTKioskCollabUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskCollabUserDataEntity>(e => e.CollabUserID == collabuserid);
                List<SMARTKioskCollabUserDataEntity> returnlist = new List<SMARTKioskCollabUserDataEntity>();
                await foreach (SMARTKioskCollabUserDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist;
            }
            catch (Exception e)
            {
                // The trace text names the ByMachineID method even though the failure came from
                // this lookup by collaborator ID.
                Trace.WriteLine($"Error in GetSMARTKioskCollabUserDataEntityByMachineID = {e.Message}");
            }

            return null;
        }

        public async Task<SMARTKioskCollabUserDataEntity> GetSMARTKioskCollabUserDataEntityByCollabUserID(string machineid, string collabuserid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);
            try
            {
                // This filter is the same as in
                // GetSMARTKioskCollabUserDataEntityByMachineIDAndCollabUser, so the two methods
                // return the same row for the same arguments.
                global::Azure.AsyncPageable<SMARTKioskCollabUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskCollabUserDataEntity>(e => e.PartitionKey == machineid && e.CollabUserID == collabuserid);
                List<SMARTKioskCollabUserDataEntity> returnlist = new List<SMARTKioskCollabUserDataEntity>();
                await foreach (SMARTKioskCollabUserDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                return returnlist.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskCollabUserDataEntityByCollabUserID = {e.Message}");
            }

            return null;
        }


        public async Task<SMARTKioskCollabUserDataEntity> GetSMARTKioskCollabUserDataEntityByByMachineID(string machineid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);
           try
            {
                // This returns one arbitrary-looking but deterministic row: the first in the
                // machine's partition in the service's key order. It is not a specific
                // collaborator.
                global::Azure.AsyncPageable<SMARTKioskCollabUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskCollabUserDataEntity>(e => e.PartitionKey == machineid);
                List<SMARTKioskCollabUserDataEntity> returnlist = new List<SMARTKioskCollabUserDataEntity>();
                await foreach (SMARTKioskCollabUserDataEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                // A machine with several collaborators still yields only one here. Use
                // GetSMARTKioskCollabUserDataEntityByMachineID to get all of them.
                return returnlist.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskCollabUserDataEntityByUKey = {e.Message}");
            }

            return null;
        }

        public async Task<bool> SaveSMARTKioskCollabUserDataEntity(SMARTKioskCollabUserDataEntity entity)
        {
            try
            {
                // Unlike the other save methods, this call has no explanatory comment but does the
                // same thing: it creates the table if needed, then upserts.
                tableServiceClient.CreateTableIfNotExists(_smartkioskcollabusercollectiontable);

                TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable);

                // The entity type is inferred from the argument, and the default merge mode
                // applies.
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in SaveSMARTKioskCollabUserDataEntity = {e.Message}");
            }

            return false;
        }

        public async Task<bool> DeleteSMARTKioskCollabUserDataEntity(SMARTKioskCollabUserDataEntity entity)
        {
            try
            {
                // A deleted row is gone for every lookup above, including the by-collaborator scan
                // across partitions.
                await tableServiceClient.GetTableClient(_smartkioskcollabusercollectiontable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in DeleteSMARTKioskCollabUserDataEntity = {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// SMARTKioskItemEntity methods
        /// </summary>

        public async Task<List<SMARTKioskItemEntity>> GetSMARTKioskItemEntityByGeoCode(double latitudestart, double latitudeend, double longitudestart, double longitudeend)
        {
            // KioskILLat and KioskILLng are ordinary properties, so this box search scans the
            // whole kiosk table rather than using keys.
            TableClient tableClient = tableServiceClient.GetTableClient(_smartkioskcollectiontable);
            try
            {
                // All four bounds are inclusive. For latitude 10 to 20 and longitude 30 to 40, a
                // kiosk at (20, 30) matches and one at (20.5, 35) does not. If a start is greater
                // than its end, nothing can match and the result is an empty list. A box crossing
                // the 180th meridian, such as longitude 170 to -170, therefore returns nothing.
                global::Azure.AsyncPageable<SMARTKioskItemEntity> queryResultsLINQ = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.KioskILLat >= latitudestart && e.KioskILLat <= latitudeend && e.KioskILLng >= longitudestart && e.KioskILLng <= longitudeend);
                List<SMARTKioskItemEntity> returnlist = new List<SMARTKioskItemEntity>();
                await foreach (SMARTKioskItemEntity entity in queryResultsLINQ)
                {
                    returnlist.Add(entity);
                }
                // Rows come back in the service's key order, not sorted by distance or position.
                return returnlist;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in GetSMARTKioskItemEntityByGeoCode = {e.Message}");
            }

            // Null here means the query failed, as distinct from the empty list returned for a box
            // with no kiosks.
            return null;
        }
    }
}
