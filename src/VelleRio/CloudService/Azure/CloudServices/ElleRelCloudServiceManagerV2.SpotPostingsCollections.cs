/*
 * Gives query, upsert and delete access to three Azure Table Storage tables reached through the
 * shared tableServiceClient: spot postings, spot collections and document comments. Each read
 * resolves a TableClient by table name and builds a LINQ filter that the SDK sends as a
 * server-side query. It then drains the paged async results into a list. Exceptions are caught and
 * written to Trace, then turned into null for reads or false for writes, so callers must check for
 * null before using a returned list. Only the two save methods call CreateTableIfNotExists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Filters only on MachineID, which is not a key, so the table service scans every
        /// partition. An empty list means no row matched, while null means the query failed.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntityByMachineID(string machineid)
        {
            // GetTableClient only builds a client object and makes no network call. Service errors
            // surface while the results are enumerated inside the try below.
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.MachineID == machineid);
                // Each await may fetch another page of results from the service. The loop ends
                // only after the last page, so the whole match set is held in memory before
                // returning.
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// Both conditions must hold: with guid "g1" and spotkind "A", rows for "g1" with any other
        /// SpotKind are skipped. Neither field is a key, so this is also a full table scan.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntityByMHPGuid(string guid, string spotkind)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.MHPGuid == guid && e.SpotKind == spotkind);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntityByMicroCode(string microcode)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.MicroCode == microcode);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroSpotPostingItemEntityByMicroCode = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// PartitionKey holds the user id in this table, so the query stays within one partition,
        /// and MachineID narrows it further inside that partition.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntityByMachineIDAndUserID(string machineid, string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.PartitionKey == userid && e.MachineID == machineid);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// Uses the same partition-by-user lookup, narrowed by MicroDocumentGuid. The
        /// single-argument overload below returns one entity instead of a list.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntity(string mdxgiud, string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.PartitionKey == userid && e.MicroDocumentGuid == mdxgiud);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// Matches RowKey alone across all partitions. The table service returns rows ordered by
        /// PartitionKey then RowKey, so if two partitions share a row key, the one with the lower
        /// PartitionKey is returned. Null is returned both when nothing matches and when the query
        /// fails, and the caller cannot tell the two apart.
        /// </summary>
        public async Task<MicroSpotPostingItemEntity> GetMicroSpotPostingItemEntity(string rowkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.RowKey == rowkey);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// The posting guid comes first and the user guid second; they are matched against
        /// SpotPostingGuid and AssignedUserGuid. Only the first match is returned even when several
        /// rows qualify.
        /// </summary>
        public async Task<MicroSpotPostingItemEntity> GetMicroSpotPostingItemEntityByAssignedUserIDAndSpotPostingGuid(string postingguid, string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.AssignedUserGuid == userguid && e.SpotPostingGuid == postingguid);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// The kind argument is compared with PostingAuthorization, not SpotKind. It therefore
        /// selects, under one posting guid, the rows carrying that authorization value.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>> GetMicroSpotPostingItemEntityByLinkedSpotPostingGuid(string postingguid, string kind)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotpostingtable);
            try
            {
                var allEntities = new List<MicroSpotPostingItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotPostingItemEntity>(e => e.PostingAuthorization == kind && e.SpotPostingGuid == postingguid);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}", e.Message));
            }

            return null;
        }


        /// <summary>
        /// The upsert is keyed by the entity's PartitionKey and RowKey. It inserts a new row or, in
        /// the SDK's default merge mode, updates only the properties present on the entity and
        /// keeps the rest of the stored row.
        /// </summary>
        public async Task<bool> SaveMicroSpotPostingItemEntity(MicroSpotPostingItemEntity entity)
        {
            try
            {
                // Runs synchronously on every save so that the first write into a table that does
                // not yet exist succeeds. It must come before the upsert.
                tableServiceClient.CreateTableIfNotExists(_microspotpostingtable);
                await tableServiceClient.GetTableClient(_microspotpostingtable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveQNCodeSearchHistoryItemEntity = {0}", e.Message));
            }

            return false;
        }

        /// <summary>
        /// Only the PartitionKey and RowKey of the passed entity are used. Its other properties and
        /// ETag are ignored, so the delete does not depend on the stored row being unchanged.
        /// </summary>
        public async Task<bool> DeleteMicroSpotPostingItemEntity(MicroSpotPostingItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_microspotpostingtable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteQNCodeSearchHistoryItemEntity = {0}", e.Message));
            }

            return false;
        }

        /// <summary>
        /// Every bound is inclusive: with latitude 47.0 to 48.0 and longitude 8.0 to 9.0, rows at
        /// (47.5, 8.5) and at exactly (48.0, 9.0) are both returned. If a start value is greater
        /// than its end value, no row can meet both bounds and the list is empty. Latitude and
        /// Longitude are not keys, so every partition is scanned.
        /// </summary>
        public async Task<List<MicroSpotCollectionDataEntity>> GetMicroSpotCollectionDataEntityByGeoCode(double latitudestart,double latitudeend, double longitudestart,double longitudeend)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotcollectiontable);
            try
            {
                var allEntities = new List<MicroSpotCollectionDataEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotCollectionDataEntity>(e => e.Latitude >= latitudestart && 
                e.Latitude <= latitudeend && e.Longitude >= longitudestart && e.Longitude <= longitudeend);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroSpotCollectionDataEntityByGeoCode = {0}", e.Message));
            }

            return null;
        }


        /// <summary>
        /// Returns the first row with this MicroCode. Null comes back both when no row matches and
        /// when the query fails.
        /// </summary>
        public async Task<MicroSpotCollectionDataEntity> GetMicroSpotCollectionDataEntityByMicroCode(string microcode)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotcollectiontable);
            try
            {
                var allEntities = new List<MicroSpotCollectionDataEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotCollectionDataEntity>(e => e.MicroCode == microcode);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroSpotCollectionDataEntityByMicroCode = {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// Looks up the row key across all partitions. If several partitions hold the same row key,
        /// the one with the lowest PartitionKey comes first and is returned.
        /// </summary>
        public async Task<MicroSpotCollectionDataEntity> GetMicroSpotCollectionDataEntityByRowKey(string rowkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotcollectiontable);
            try
            {
                var allEntities = new List<MicroSpotCollectionDataEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotCollectionDataEntity>(e => e.RowKey == rowkey);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroSpotCollectionDataEntityByMicroCode = {0}", e.Message));
            }

            return null;
        }


        /// <summary>
        /// PartitionKey is the user id in the collection table as well, so this reads one whole
        /// partition.
        /// </summary>
        public async Task<List<MicroSpotCollectionDataEntity>> GetMicroSpotCollectionDataEntityByUserID(string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microspotcollectiontable);
            try
            {
                var allEntities = new List<MicroSpotCollectionDataEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSpotCollectionDataEntity>(e => e.PartitionKey == userid);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroSpotCollectionDataEntityByUserID = {0}", e.Message));
            }

            return null;
        }



        /// <summary>
        /// Uses the same create-then-upsert sequence as the posting save, but against the
        /// collection table.
        /// </summary>
        public async Task<bool> SaveMicroSpotCollectionDataEntity(MicroSpotCollectionDataEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microspotcollectiontable);
                await tableServiceClient.GetTableClient(_microspotcollectiontable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveQNCodeSearchHistoryItemEntity = {0}", e.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes by key only. Any failure is logged and reported as false rather than rethrown.
        /// </summary>
        public async Task<bool> DeleteMicroSpotCollectionDataEntity(MicroSpotCollectionDataEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_microspotcollectiontable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteQNCodeSearchHistoryItemEntity = {0}", e.Message));
            }

            return false;
        }


        /// <summary>
        /// Comments are partitioned by the document guid, so this returns every comment for that
        /// document in RowKey order. The list is empty if there are none, and null is returned if
        /// the query fails.
        /// </summary>
        public async Task<List<MicroDocXCommentItemEntity>> GetMicroDocumentCommentItemDataEntityList(string mdxguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
            try
            {
                var allEntities = new List<MicroDocXCommentItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCommentItemEntity>(e => e.PartitionKey == mdxguid);
                await foreach (var e in queryResultsFilter)
                {
                    allEntities.Add(e);
                }

                return allEntities;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }

            return null;
        }


    }
}
