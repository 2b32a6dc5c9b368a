/*
 * Reads, writes and deletes three kinds of entity kept in Azure Table Storage: micro home page
 * data items, allowed-member records and per-participant collection records, each in its own table
 * named by a field of the shared partial class. Every method gets a table client from the shared
 * tableServiceClient, runs a LINQ filter that the SDK turns into a server-side table query, and
 * drains the paged results into a list or a counter. Only the save methods create their table
 * first, so reads and deletes depend on a save having created it. Failures go to the trace and
 * come back as null, false or a partial count, not as an exception.
 */
using Newtonsoft.Json;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Azure;
using static System.Net.Mime.MediaTypeNames;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        #region MicroHomePageDataItemEntity
       

        /// <summary>
        /// Looks up an item by RowKey alone, without a PartitionKey, so the service has to scan
        /// every partition. If the same RowKey exists under several partitions, all matches are
        /// buffered and the one the service returns first, in PartitionKey then RowKey order, is
        /// kept.
        /// </summary>
        public async Task<MicroHomePageDataItemEntity> GetMicroHomePageDataItemEntityByRowKey(string rowkey)
        {
            // The client is fetched before the try, so only failures of the query itself are
            // caught, including those raised while later pages are fetched during enumeration.
            var client = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                List<MicroHomePageDataItemEntity> list = new();
                var query = client.QueryAsync<MicroHomePageDataItemEntity>(e => e.RowKey == rowkey);
                await foreach (MicroHomePageDataItemEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                // An empty result gives null here, the same value the catch path returns, so
                // callers cannot tell a missing item from a failed query.
                return list.FirstOrDefault();

            }
            catch (Exception ex)
            {
                // Only the exception message reaches the trace; the caller gets null from the line
                // below and sees no exception.
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageDataItemEntitByRowKey = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Synchronous twin of GetMicroHomePageDataItemEntityyBymKey with the same MicroCode
        /// filter, but Query returns a pageable that fetches each page on the calling thread and
        /// blocks it for every round trip to the table service.
        /// </summary>
        public MicroHomePageDataItemEntity GetMicroHomePageDataItemEntityBymKeyNoAsync(string mkey)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                List<MicroHomePageDataItemEntity> list = new();
                // MicroCode is an ordinary property, not a key, so this filter reads across the
                // whole table before the first match is taken.
                var query = client.Query<MicroHomePageDataItemEntity>(e => e.MicroCode == mkey);
                foreach (MicroHomePageDataItemEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list.FirstOrDefault();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageDataItemEntityyBymKey = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Asynchronous MicroCode lookup that returns the first matching item, or null when nothing
        /// matches or the query fails.
        /// </summary>
        public async Task<MicroHomePageDataItemEntity> GetMicroHomePageDataItemEntityyBymKey(string mkey)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagetable);

            try
            {
                List<MicroHomePageDataItemEntity> list = new();
                var query = client.QueryAsync<MicroHomePageDataItemEntity>(e => e.MicroCode == mkey);
                await foreach (MicroHomePageDataItemEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list.FirstOrDefault();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageDataItemEntityyBymKey = {0}", ex.Message));
            }
            return null;
        }


        public async Task<bool> SaveMicroHomePageDataItemEntity(MicroHomePageDataItemEntity entity)
        {
            try
            {
                // Creating the table here lets the first save into an empty account succeed. The
                // read methods do not do this. The call is synchronous and adds a round trip on
                // every save.
                tableServiceClient.CreateTableIfNotExists(_microhomepagetable);
                var client = tableServiceClient.GetTableClient(_microhomepagetable);

                {
                    // UpsertEntityAsync defaults to merge mode: a new entity is inserted, and for
                    // an existing PartitionKey and RowKey the supplied properties overwrite the
                    // stored ones while any stored property the entity lacks is kept. No ETag is
                    // checked, so a concurrent write made in between is overwritten rather than
                    // rejected.
                    await client.UpsertEntityAsync(entity);
                }


                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in SaveMicroHomePageDataItemEntity = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Deletes by the entity's PartitionKey and RowKey only; the other property values on the
        /// passed object play no part. A null entity throws on the property access inside the try
        /// and so comes back as false.
        /// </summary>
        public async Task<bool> DeleteMicroHomePageDataItemEntity(MicroHomePageDataItemEntity entity)
        {
            try
            {
                var client = tableServiceClient.GetTableClient(_microhomepagetable);

                // No ETag is given, so the delete is unconditional, even if the stored entity has
                // changed since it was read.
                await client.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in MicroHomePageDataItemEntity = {0}", ex.Message));
            }
            return false;
        }
        #endregion

        
        #region MHPAllowedMemberEntity

        /// <summary>
        /// Returns every allowed-member record for one owner, data and data item. The PartitionKey
        /// term confines the query to the owner's partition, and the other two properties are
        /// filtered within it. An empty list means there are no members; null means the query
        /// failed.
        /// </summary>
        public async Task<List<MHPAllowedMemberEntity>> GetMHPAllowedMemberEntity(string ownerguid, string dataguid, string dataitemguid)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagemhpallowedtable);
            try
            {
                List<MHPAllowedMemberEntity> list = new();
                var query = client.QueryAsync<MHPAllowedMemberEntity>(e => e.PartitionKey == ownerguid && e.DataGuid == dataguid && e.DataItemGuid == dataitemguid );
                await foreach (MHPAllowedMemberEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageDataItemEntityByMicroMicroHPCollectionCode = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Uses the same filter as the three-argument overload plus UserGuid, narrowing the result
        /// to one user's record. The first match is returned, or null when the user has none or the
        /// query fails.
        /// </summary>
        public async Task<MHPAllowedMemberEntity> GetMHPAllowedMemberEntity(string ownerguid, string dataguid, string dataitemguid, string userguid)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagemhpallowedtable);
            try
            {
                List<MHPAllowedMemberEntity> list = new();
                var query = client.QueryAsync<MHPAllowedMemberEntity>(e => e.PartitionKey == ownerguid && e.DataGuid == dataguid && e.DataItemGuid == dataitemguid && e.UserGuid == userguid);
                await foreach (MHPAllowedMemberEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list.FirstOrDefault();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMHPAllowedMemberEntity = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Mirrors SaveMicroHomePageDataItemEntity for the allowed-member table: it creates the
        /// table if needed, then merge-upserts by PartitionKey and RowKey.
        /// </summary>
        public async Task<bool> SaveMHPAllowedMemberEntity(MHPAllowedMemberEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microhomepagemhpallowedtable);
                var client = tableServiceClient.GetTableClient(_microhomepagemhpallowedtable);

                {
                    await client.UpsertEntityAsync(entity);
                }


                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in SaveMicroHomePageDataItemEntity = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Removes one allowed-member record by its keys, with the same unconditional delete and
        /// false-on-failure handling as the item delete above.
        /// </summary>
        public async Task<bool> DeleteMHPAllowedMemberEntity(MHPAllowedMemberEntity entity)
        {
            try
            {
                var client = tableServiceClient.GetTableClient(_microhomepagemhpallowedtable);
                await client.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in MicroHomePageDataItemEntity = {0}", ex.Message));
            }
            return false;
        }
        #endregion


        //00 MicroHomePage Collection

        #region MicroHomePageCollectionDataEntity

        public async Task<MicroHomePageCollectionDataEntity> GetMicroHomePageCollectionDataEntity(string microhpguid, string userid)
        {
            // Finds one participant's record in a collection. PartitionKey holds the collection
            // guid, and ParticipantUserID picks the participant within that partition.
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                {
                    List<MicroHomePageCollectionDataEntity> list = new();
                    var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == microhpguid && e.ParticipantUserID == userid);
                    await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                    {
                        list.Add(qEntity);
                    }
                    return list.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByMicroHPGuid = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Adds a UserActionStatus match to the two-argument lookup, so a participant whose record
        /// has a different status yields null, as does a failed query.
        /// </summary>
        public async Task<MicroHomePageCollectionDataEntity> GetMicroHomePageCollectionDataEntity(string microhpguid, string userid, string actionstatus)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                List<MicroHomePageCollectionDataEntity> list = new();
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == microhpguid && e.ParticipantUserID == userid && e.UserActionStatus == actionstatus);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list.FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByMicroHPGuid = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Searches the same partition as the lookups above, but matches the participant on
        /// ParticipantUserGuid rather than ParticipantUserID.
        /// </summary>
        public async Task<MicroHomePageCollectionDataEntity> GetMicroHomePageCollectionDataEntityByUserGuid(string microhpguid, string userguid)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                List<MicroHomePageCollectionDataEntity> list = new();
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == microhpguid && e.ParticipantUserGuid == userguid);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list.FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByMicroHPGuid = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Loads every record in one collection's partition, whatever its status. Every page is
        /// buffered, so the list grows with the size of the collection.
        /// </summary>
        public async Task<List<MicroHomePageCollectionDataEntity>> GetMicroHomePageCollectionDataEntityByMicroHPGuid(string guid)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                List<MicroHomePageCollectionDataEntity> list = new();
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == guid);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByMicroHPGuid = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Narrows the partition to records with one UserActionStatus. An empty list means no
        /// record has that status; null means the query failed.
        /// </summary>
        public async Task<List<MicroHomePageCollectionDataEntity>> GetMicroHomePageCollectionDataEntityByMicroHPGuid(string guid, string useractionstatus)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                {
                    List<MicroHomePageCollectionDataEntity> list = new();
                    var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == guid && e.UserActionStatus == useractionstatus);
                    await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                    {
                        list.Add(qEntity);
                    }
                    return list;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByMicroHPGuid = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Counts the records that the status-filtered list overload would return, without keeping
        /// them. Each entity is still downloaded and deserialized, because the table service is
        /// asked for the rows, not for a count.
        /// </summary>
        public async Task<int> GetMicroHomePageCollectionDataEntityCountByMicroHPGuid(string guid, string useractionstatus)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            // Declared outside the try so the catch path can return it. If a page fetch fails
            // after, for example, three rows have been counted, the method returns 3, and the
            // trace is the only sign of the failure.
            int count = 0;
            try
            {
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.PartitionKey == guid && e.UserActionStatus == useractionstatus);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    count++;
                }
                return count;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityCountByMicroHPGuid = {0}", ex.Message));
            }
            return count;
        }

        /// <summary>
        /// Filters on ParticipantUserID with no PartitionKey, so the query spans every collection
        /// partition and returns the user's records from all collections.
        /// </summary>
        public async Task<List<MicroHomePageCollectionDataEntity>> GetMicroHomePageCollectionDataEntityByParticipantUserID(string userid)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                List<MicroHomePageCollectionDataEntity> list = new();
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.ParticipantUserID == userid);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByParticipantUserID = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Cross-partition like the previous method, but matches on ParticipantUserGuid and one
        /// UserActionStatus. It returns an empty list when nothing matches and null on failure.
        /// </summary>
        public async Task<List<MicroHomePageCollectionDataEntity>> GetMicroHomePageCollectionDataEntityByParticipantUserGuid(string userguid, string useractionstatus)
        {
            var client = tableServiceClient.GetTableClient(_microhomepagecollectiontable);
            try
            {
                List<MicroHomePageCollectionDataEntity> list = new();
                var query = client.QueryAsync<MicroHomePageCollectionDataEntity>(e => e.UserActionStatus == useractionstatus && e.ParticipantUserGuid == userguid);
                await foreach (MicroHomePageCollectionDataEntity qEntity in query)
                {
                    list.Add(qEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in GetMicroHomePageCollectionDataEntityByParticipantUserID = {0}", ex.Message));
            }
            return null;
        }
        #endregion
    }
}
