/*
 * Reads, upserts and deletes rows in three Azure Table Storage tables (micro home page
 * collections, talk data items and talk group data items) through the shared tableServiceClient
 * and the class's table-name fields. Every method wraps its SDK call in a try block, writes the
 * exception message to Trace and returns false or null instead of throwing, so callers must check
 * the result. Saves create the table if missing and then upsert. Deletes address one row by
 * PartitionKey and RowKey. Queries drain every result page into a list. Most operations come as an
 * awaited version and a blocking NoAsync version that do the same work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelleRio.CloudService.Azure.TableDataEntity;
using Azure;
using Azure.Data.Tables;
using System.Diagnostics;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Returns true once the upsert succeeds and false on any failure, including a null entity
        /// or a rejected key.
        /// </summary>
        public async Task<bool> SaveMicroHomePageCollectionDataEntity(MicroHomePageCollectionDataEntity entity)
        {
            try
            {
                // This is a blocking call even inside the async method, and it runs on every save.
                // It lets the first save into a new storage account create the table instead of
                // failing.
                tableServiceClient.CreateTableIfNotExists(_microhomepagecollectiontable);
                // With no update mode given, the SDK upserts in Merge mode: a new row is inserted,
                // and an existing row with the same keys keeps any properties this entity does not
                // carry.
                await tableServiceClient.GetTableClient(_microhomepagecollectiontable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroHomePageCollectionDataEntity = {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Delete does not create the table, so any service error, including a missing table, is
        /// reported only as false.
        /// </summary>
        public async Task<bool> DeleteMicroHomePageCollectionDataEntity(MicroHomePageCollectionDataEntity entity)
        {
            try
            {
                // No ETag is passed, so the delete is not conditional on the row being unchanged
                // since it was read. A null entity throws here and is turned into false.
                await tableServiceClient.GetTableClient(_microhomepagecollectiontable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in MicroHomePageCollectionDataEntity = {0}", e.Message));
            }
            return false;
        }

        //TalkDataItemEntity
        public async Task<List<TalkDataItemEntity>> GetTalkDataItemEnityList(string ownerid)
        {
            // Getting the client only builds a local object with no service call, so it can sit
            // outside the try block.
            TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
            try
            {
                // Returns an empty list when the partition has no rows and null when the query
                // fails, so callers must treat these two cases differently.
                List<TalkDataItemEntity> items = new List<TalkDataItemEntity>();

                // The filter compares only PartitionKey, so the service reads a single partition
                // and returns every talk item stored under this owner id.
                var queryResultsLINQ = tableClient.QueryAsync<TalkDataItemEntity>(e => e.PartitionKey == ownerid);
                // The service splits large results into pages, and each page is awaited in turn.
                // Stopping after the first page would silently drop rows.
                await foreach (Page<TalkDataItemEntity> page in queryResultsLINQ.AsPages())
                {
                    foreach (var item in page.Values)
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityList = {0}", e.Message));
            }
            return null;
        }

        public List<TalkDataItemEntity> GetTalkDataItemEnityListNoAsync(string talkgroupid)
        {
            // Same query as the async owner lookup above, but it blocks the calling thread for
            // each page request.
            TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
            try
            {
                List<TalkDataItemEntity> items = new List<TalkDataItemEntity>();

                Pageable<TalkDataItemEntity> queryResultsLINQ = tableClient.Query<TalkDataItemEntity>(e => e.PartitionKey == talkgroupid);
                // Enumerating the Pageable fetches the following pages transparently, so the list
                // ends up with every match.
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public List<TalkDataItemEntity> GetTalkDataItemEnityListNoAsync(string talkgroupid, string from)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
            try
            {
                List<TalkDataItemEntity> items = new List<TalkDataItemEntity>();

                // TalkFrom is an ordinary property rather than a key. The service narrows to the
                // partition first and then filters the rows inside it by sender, matching exact
                // values only.
                Pageable<TalkDataItemEntity> queryResultsLINQ = tableClient.Query<TalkDataItemEntity>(e => e.PartitionKey == talkgroupid && e.TalkFrom == from);
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public async Task<bool> SaveTalkDataItemEntity(TalkDataItemEntity entity)
        {
            try
            {
                // As in the other saves, the table is created before the upsert so the first save
                // to a new table does not fail.
                tableServiceClient.CreateTableIfNotExists(_talkdataitemstable);
                await tableServiceClient.GetTableClient(_talkdataitemstable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveTalkDataItemEntity = {0}", e.Message));
            }
            return false;
        }

        public bool SaveTalkDataItemEntityNoAsync(TalkDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_talkdataitemstable);
                // This is the blocking counterpart of SaveTalkDataItemEntity, with the same
                // Merge-mode upsert.
                tableServiceClient.GetTableClient(_talkdataitemstable).UpsertEntity(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveTalkDataItemEntityNoAsync = {0}", e.Message));
            }
            return false;
        }

        public async Task<bool> DeleteTalkDataItemEntity(TalkDataItemEntity entity)
        {
            try
            {
                // A single delete keyed by the entity's own PartitionKey and RowKey. Only those
                // two values are used, so a stale copy of the entity still removes the current
                // row.
                await tableServiceClient.GetTableClient(_talkdataitemstable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkDataItemEntity = {0}", e.Message));
            }
            return false;
        }

        public bool DeleteTalkDataItemEntityNoAsync(TalkDataItemEntity entity)
        {
            try
            {
                // This is the blocking counterpart of the single-row delete above.
                tableServiceClient.GetTableClient(_talkdataitemstable).DeleteEntity(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkDataItemEntityNoAsync = {0}", e.Message));
            }
            return false;
        }

        public async Task<bool> DeleteTalkDataItemEntity(List<TalkDataItemEntity> entitylist)
        {
            try
            {
                // An empty list returns true without touching the service. A null list skips this
                // guard, and the foreach below then throws and returns false.
                if (entitylist != null && entitylist.Count == 0)
                {
                    return true;
                }
                TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
                // Rows are deleted one request at a time with no batch or rollback. For example,
                // with three rows where the second delete fails, the first stays deleted, the
                // third is never attempted, and the method returns false.
                foreach (TalkDataItemEntity entity in entitylist)
                {
                    await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkDataItemEntity = {0}", e.Message));
            }
            return false;
        }

        public bool DeleteTalkDataItemEntityNoAsync(List<TalkDataItemEntity> entitylist)
        {
            try
            {
                // The guard behaves the same as in the async list delete: empty means true, and
                // null falls through to an exception and false.
                if (entitylist != null && entitylist.Count == 0)
                {
                    return true;
                }
                TableClient tableClient = tableServiceClient.GetTableClient(_talkdataitemstable);
                foreach (TalkDataItemEntity entity in entitylist)
                {
                    // The sequential blocking deletes have the same partial-failure behaviour as
                    // the async version, and each row costs one round trip.
                    tableClient.DeleteEntity(entity.PartitionKey, entity.RowKey);
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkDataItemEntityNoAsync = {0}", e.Message));
            }
            return false;
        }


        /*
        ******** TalkGroupDataItemEntity ********
        */
        public async Task<TalkGroupDataItemEntity> GetTalkGroupPeersOwnerDataItemEnityList(string rowkey)
        {
            // Despite the List in its name, this method returns a single entity or null.
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // Filtering on RowKey alone has no partition restriction, so the service scans
                // every partition of the talk group table.
                var queryResultsLINQ = tableClient.QueryAsync<TalkGroupDataItemEntity>(e => e.RowKey == rowkey);
                await foreach (Page<TalkGroupDataItemEntity> page in queryResultsLINQ.AsPages())
                {
                    foreach (var item in page.Values)
                    {
                        items.Add(item);
                    }
                }

                // Table results come back ordered by PartitionKey and then RowKey. If the same
                // RowKey exists under several partitions, the row from the lowest PartitionKey
                // wins. Null means either no match or a failed query.
                return items.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityList = {0}", e.Message));
            }
            return null;
        }

        public TalkGroupDataItemEntity GetTalkGroupPeersOwnerDataItemEnityNoAsync(string rowkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // This is the blocking version of the RowKey-only lookup. It also collects every
                // page before keeping just the first row.
                Pageable<TalkGroupDataItemEntity> queryResultsLINQ = tableClient.Query<TalkGroupDataItemEntity>(e => e.RowKey == rowkey);
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }

                return items.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public TalkGroupDataItemEntity GetTalkGroupPeersOwnerDataItemEnityNoAsync(string userid, string talkgroupid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // The filter pins the partition to the user id and then matches the peer id
                // property, returning that user's first row for the given talk group or null.
                Pageable<TalkGroupDataItemEntity> queryResultsLINQ = tableClient.Query<TalkGroupDataItemEntity>(e => e.PartitionKey == userid && e.TalkGroupPeerID == talkgroupid);
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }

                return items.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public async Task<TalkGroupDataItemEntity> GetTalkGroupPeersDataItemEnityByRowKeyAndTalkGroupID(string userid, string talkgroupid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // Uses the same filter as the blocking userid and talkgroupid lookup, with pages
                // awaited instead of blocked on.
                var queryResultsLINQ = tableClient.QueryAsync<TalkGroupDataItemEntity>(e => e.PartitionKey == userid && e.TalkGroupPeerID == talkgroupid);
                await foreach (Page<TalkGroupDataItemEntity> page in queryResultsLINQ.AsPages())
                {
                    foreach (var item in page.Values)
                    {
                        items.Add(item);
                    }
                }

                return items.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public async Task<List<TalkGroupDataItemEntity>> GetTalkGroupPeersDataItemEnityList(string grouppeerkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // TalkGroupPeerID is not a key, so this query runs across all partitions. It
                // returns one row per user partition that holds this peer id, which is every
                // member row of the group.
                var queryResultsLINQ = tableClient.QueryAsync<TalkGroupDataItemEntity>(e => e.TalkGroupPeerID == grouppeerkey);
                await foreach (Page<TalkGroupDataItemEntity> page in queryResultsLINQ.AsPages())
                {
                    foreach (var item in page.Values)
                    {
                        items.Add(item);
                    }
                }

                // An empty list means no rows carry this peer id, while null means the query
                // threw.
                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityList = {0}", e.Message));
            }
            return null;
        }

        public List<TalkGroupDataItemEntity> GetTalkGroupPeersDataItemEntityListNoAsync(string grouppeerkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // The blocking cross-partition query has the same cost and result rules as
                // GetTalkGroupPeersDataItemEnityList.
                Pageable<TalkGroupDataItemEntity> queryResultsLINQ = tableClient.Query<TalkGroupDataItemEntity>(e => e.TalkGroupPeerID == grouppeerkey);
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }


        public async Task<List<TalkGroupDataItemEntity>> GetTalkGroupDataItemEnityList(string ownerid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // The filter compares only PartitionKey, so this returns every talk group row
                // stored under this owner id, across all peer ids.
                var queryResultsLINQ = tableClient.QueryAsync<TalkGroupDataItemEntity>(e => e.PartitionKey == ownerid);
                await foreach (Page<TalkGroupDataItemEntity> page in queryResultsLINQ.AsPages())
                {
                    foreach (var item in page.Values)
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityList = {0}", e.Message));
            }
            return null;
        }

        public List<TalkGroupDataItemEntity> GetTalkGroupDataItemEnityListNoAsync(string ownerid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_talkgroupdataitemstable);
            try
            {
                List<TalkGroupDataItemEntity> items = new List<TalkGroupDataItemEntity>();

                // This is the blocking variant of the owner partition query. It returns an empty
                // list for an owner with no rows and null on failure.
                Pageable<TalkGroupDataItemEntity> queryResultsLINQ = tableClient.Query<TalkGroupDataItemEntity>(e => e.PartitionKey == ownerid);
                foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetTalkGroupDataItemEnityListNoAsync = {0}", e.Message));
            }
            return null;
        }

        public async Task<bool> SaveTalkGroupDataItemEntity(TalkGroupDataItemEntity entity)
        {
            try
            {
                // Group rows are created on demand in the same way as talk items, by ensuring the
                // table exists and then upserting.
                tableServiceClient.CreateTableIfNotExists(_talkgroupdataitemstable);
                await tableServiceClient.GetTableClient(_talkgroupdataitemstable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveTalkGroupDataItemEntity = {0}", e.Message));
            }
            return false;
        }

        public bool SaveTalkGroupDataItemEntityNoAsync(TalkGroupDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_talkgroupdataitemstable);
                // This blocking upsert also merges into an existing row that has the same
                // PartitionKey and RowKey.
                tableServiceClient.GetTableClient(_talkgroupdataitemstable).UpsertEntity(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveTalkGroupDataItemEntityNoAsync = {0}", e.Message));
            }
            return false;
        }

        public async Task<bool> DeleteTalkGroupDataItemEntity(TalkGroupDataItemEntity entity)
        {
            try
            {
                // Removes one membership row by its keys. Rows in other partitions with the same
                // TalkGroupPeerID are left untouched.
                await tableServiceClient.GetTableClient(_talkgroupdataitemstable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkGroupDataItemEntity = {0}", e.Message));
            }
            return false;
        }

        public bool DeleteTalkGroupDataItemEntityNoAsync(TalkGroupDataItemEntity entity)
        {
            try
            {
                // This is the blocking single-row delete for the group table. A null entity or a
                // service error yields false.
                tableServiceClient.GetTableClient(_talkgroupdataitemstable).DeleteEntity(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteTalkGroupDataItemEntityNoAsync = {0}", e.Message));
            }
            return false;
        }
    }
}
