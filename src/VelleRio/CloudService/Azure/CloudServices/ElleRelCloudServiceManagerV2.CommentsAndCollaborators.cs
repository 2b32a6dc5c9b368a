/*
 * Reads, writes and deletes three kinds of Azure Table Storage rows: comments and interest marks,
 * which are keyed by a partition guid and filtered by content item guid, and collaborator links.
 * All of them go through the partial class's shared tableServiceClient and its table-name fields.
 * Each method gets a TableClient for its table and then either runs a filtered query and drains
 * the pages into a list, or makes a single upsert or delete call. Exceptions are caught, written
 * to Trace and turned into null for reads or false for writes, so callers must check those values
 * rather than catch. Only the save methods create the table if it is missing. The NoAsync methods
 * do the same work with blocking calls.
 */
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        #region MicroDocYCommentItem
        /// <summary>
        /// Returns every comment in partition mdxguid whose DMXContentItemGuid matches, including
        /// comments attached to any sub-item of that content item.
        /// GetMicroDocumentCommentItemDataEntityListByMDXKey drops those sub-item comments when it
        /// is given no sub-item guid. The LINQ predicate is translated into a service-side filter,
        /// so only matching rows are downloaded.
        /// </summary>
        public async Task<List<MicroDocXCommentItemEntity>> GetMicroDocumentCommentItemDataEntityList(string mdxguid, string contentitemguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
            try
            {
                List<MicroDocXCommentItemEntity> listmicrodocumentcommentitem = new List<MicroDocXCommentItemEntity>();
                // QueryAsync is lazy: nothing is requested until the await foreach pages through
                // the results. A service failure therefore surfaces inside the loop and is handled
                // by the catch below.
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCommentItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid);
                await foreach (MicroDocXCommentItemEntity commentitem in queryResultsFilter)
                {
                    listmicrodocumentcommentitem.Add(commentitem);
                }

                // No matches gives an empty list. Null is returned only when an exception was
                // caught.
                return listmicrodocumentcommentitem;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Returns every comment in the partition regardless of content item, and blocks the
        /// calling thread while each page is fetched.
        /// </summary>
        public List<MicroDocXCommentItemEntity> GetMicroDocumentCommentItemDataEntityListByMDXKeyNoAsync(string mdxguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
            try
            {
                List<MicroDocXCommentItemEntity> listmicrodocumentcommentitem = new List<MicroDocXCommentItemEntity>();
                var queryResultsFilter = tableClient.Query<MicroDocXCommentItemEntity>(n => n.PartitionKey == mdxguid);
                foreach (MicroDocXCommentItemEntity commentitem in queryResultsFilter)
                {
                    listmicrodocumentcommentitem.Add(commentitem);
                }

                return listmicrodocumentcommentitem;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityListByRowKeyNoAsync = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Same filter as the async GetMicroDocumentCommentItemDataEntityList, but run with
        /// blocking Query. It differs from the one-argument overload only in the extra
        /// DMXContentItemGuid condition.
        /// </summary>
        public List<MicroDocXCommentItemEntity> GetMicroDocumentCommentItemDataEntityListByMDXKeyNoAsync(string mdxguid, string contentitemguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
            try
            {
                List<MicroDocXCommentItemEntity> listmicrodocumentcommentitem = new List<MicroDocXCommentItemEntity>();
                var queryResultsFilter = tableClient.Query<MicroDocXCommentItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid);
                foreach (MicroDocXCommentItemEntity commentitem in queryResultsFilter)
                {
                    listmicrodocumentcommentitem.Add(commentitem);
                }

                return listmicrodocumentcommentitem;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityListByRowKeyNoAsync = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Picks one of two server-side filters depending on whether a sub-item guid was given,
        /// then trims the result in memory. Example for content item c1 holding row A with no
        /// sub-item and row B with sub-item s1: a null or empty contentsubitemguid yields [A], and
        /// "s1" yields [B].
        /// </summary>
        public async Task<List<MicroDocXCommentItemEntity>> GetMicroDocumentCommentItemDataEntityListByMDXKey(string mdxguid, string contentitemguid, string contentsubitemguid = null)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
            try
            {
                List<MicroDocXCommentItemEntity> listmicrodocumentcommentitem = new List<MicroDocXCommentItemEntity>();
                // Null and empty are treated the same, so passing "" behaves exactly like omitting
                // the argument.
                if (string.IsNullOrEmpty(contentsubitemguid))
                {
                    var queryResultsFilter = tableClient.QueryAsync<MicroDocXCommentItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid);
                    await foreach (MicroDocXCommentItemEntity commentitem in queryResultsFilter)
                    {
                        listmicrodocumentcommentitem.Add(commentitem);
                    }
                }
                else
                {
                    // Adds the DMXContentSubItemGuid condition, so only comments on that one
                    // sub-item come back.
                    var queryResultsFilter = tableClient.QueryAsync<MicroDocXCommentItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid && n.DMXContentSubItemGuid == contentsubitemguid);
                    await foreach (MicroDocXCommentItemEntity commentitem in queryResultsFilter)
                    {
                        listmicrodocumentcommentitem.Add(commentitem);
                    }
                }
                // The item-only case is narrowed after download. Every row of the content item,
                // sub-item comments included, is still fetched from the service before being
                // discarded here.
                if (string.IsNullOrEmpty(contentsubitemguid))
                {
                    // Keeps only rows whose sub-item guid is null or empty, leaving item-level
                    // comments. Without this step, comments on every sub-item would be mixed into
                    // the item's own list.
                    listmicrodocumentcommentitem.RemoveAll(s => !string.IsNullOrEmpty(s.DMXContentSubItemGuid));
                }
                return listmicrodocumentcommentitem;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCommentItemDataEntityListByMDXKey = {0}", e.Message));
            }
            return null;
        }

        /// <summary>
        /// Blocking save that reports success as true. UpsertEntity defaults to merge mode: a new
        /// PartitionKey/RowKey pair is inserted, and an existing row gets this entity's properties
        /// merged in, while properties not set here keep their stored values.
        /// </summary>
        public bool SaveMicroDocumentCommentItemDataEntityNoAsync(MicroDocXCommentItemEntity entity)
        {
            try
            {
                // Makes a service call on every save so that the first write to a new account or
                // table name succeeds. Reads and deletes do not do this.
                tableServiceClient.CreateTableIfNotExists(_microdocumentcommentsdatatable);
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
                tableClient.UpsertEntity(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroDocumenCurationtItemDataEntityNoAsync = {0}", e.Message));
            }
            return false;
        }
        /// <summary>
        /// Async twin of SaveMicroDocumentCommentItemDataEntityNoAsync. Note that
        /// CreateTableIfNotExists is the synchronous call, so the thread blocks on it before the
        /// upsert is awaited.
        /// </summary>
        public async Task<bool> SaveMicroDocumentCommentItemDataEntity(MicroDocXCommentItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microdocumentcommentsdatatable);
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
                // Upserts in merge mode, as in the NoAsync save. The same RowKey in the same
                // partition updates the existing comment instead of adding a second one.
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroDocumenCurationtItemDataEntityNoAsync = {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Only PartitionKey and RowKey of the passed entity are used, so any object carrying the
        /// right keys deletes the stored row. The other properties do not need to match. No ETag is
        /// passed, so the delete is unconditional and does not detect concurrent edits. A null
        /// entity throws inside the try and is reported as false.
        /// </summary>
        public async Task<bool> DeleteMicroDocumentCommentItemDataEntity(MicroDocXCommentItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroDocumentCurationItemDataEntity = {0}", e.Message));
            }
            return false;
        }
        /// <summary>
        /// Blocking twin of DeleteMicroDocumentCommentItemDataEntity, with the same key-only,
        /// unconditional delete.
        /// </summary>
        public bool DeleteMicroDocumentCommentItemDataEntityNoAsync(MicroDocXCommentItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcommentsdatatable);
                tableClient.DeleteEntity(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroDocumentCurationItemDataEntity = {0}", e.Message));
            }
            return false;
        }
        #endregion

        #region MicroDocYInterestItem
        /// <summary>
        /// Lists all interest rows for one content item within partition mdxguid, one per stored
        /// row. Unlike the comment lookup, there is no sub-item handling.
        /// </summary>
        public async Task<List<MicroDocXInterestDataItemEntity>> GetMicroDocXInterestDataItemEntityList(string mdxguid, string contentitemguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentinterestdatatable);
            try
            {
                List<MicroDocXInterestDataItemEntity> listmicrodocxinterestitem = new List<MicroDocXInterestDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXInterestDataItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid);
                await foreach (MicroDocXInterestDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxinterestitem.Add(interestitem);
                }

                return listmicrodocxinterestitem;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocXInterestDataItemEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Fetches every row matching partition, content item and user, then returns the first one.
        /// If duplicates exist, the rest are ignored, and the first is whichever the service
        /// returned first. Null means either no row or a caught error, and the caller cannot tell
        /// which.
        /// </summary>
        public async Task<MicroDocXInterestDataItemEntity> GetMicroDocXInterestDataItemEntity(string mdxguid, string contentitemguid, string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentinterestdatatable);
            try
            {
                List<MicroDocXInterestDataItemEntity> listmicrodocxinterestitem = new List<MicroDocXInterestDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXInterestDataItemEntity>(n => n.PartitionKey == mdxguid && n.DMXContentItemGuid == contentitemguid && n.UserGuid == userguid);
                await foreach (MicroDocXInterestDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxinterestitem.Add(interestitem);
                }

                // FirstOrDefault turns an empty result into null rather than throwing.
                return listmicrodocxinterestitem.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocXInterestDataItemEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Creates the interest table if needed, then upserts in merge mode. Saving again with the
        /// same keys updates the existing interest row instead of duplicating it.
        /// </summary>
        public async Task<bool> SaveMicroDocXInterestDataItemEntity(MicroDocXInterestDataItemEntity entity)
        {
            try
            {
                // Synchronous table-creation call made before the awaited upsert, as in the
                // comment save.
                tableServiceClient.CreateTableIfNotExists(_microdocumentinterestdatatable);
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentinterestdatatable);
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroDocumenCurationtItemDataEntityNoAsync = {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Deletes by PartitionKey and RowKey only, unconditionally, and returns false on any
        /// caught exception.
        /// </summary>
        public async Task<bool> DeleteMicroDocXInterestDataItemEntity(MicroDocXInterestDataItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentinterestdatatable);
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroDocumentCurationItemDataEntity = {0}", e.Message));
            }
            return false;
        }
        #endregion

        #region MicroDocYCollaboratorWithMe
        /// <summary>
        /// Filters on the collaborator guid across all owners' partitions. Only rows where the
        /// collaborator field holds the user guid are returned.
        /// </summary>
        public async Task<List<MicroDocXCollabotatorDataItemEntity>> GetMicroDocumentCollaboratorWithMeDataEntityList(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                // The filter has no PartitionKey condition, so the service has to scan the whole
                // collaboration table. The cost grows with the total number of rows, not with the
                // user's own links.
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCollabotatorDataItemEntity>(n => n.CollaboratorUserGuid == userguid);
                await foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }

                // Empty list when the user collaborates on nothing; null only after a caught
                // exception.
                return listmicrodocxcollaborator;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Returns the rows stored under partition userguid, i.e. the links kept in that user's own
        /// partition, as opposed to rows naming the user as collaborator. This is a
        /// single-partition query.
        /// </summary>
        public async Task<List<MicroDocXCollabotatorDataItemEntity>> GetMicroDocumentCollaboratorDataEntityList(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCollabotatorDataItemEntity>(n => n.PartitionKey == userguid);
                await foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }

                return listmicrodocxcollaborator;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Looks up one link inside partition ownerguid whose CollaboratorUserGuid matches. All
        /// matches are downloaded and the first is returned.
        /// </summary>
        public async Task<MicroDocXCollabotatorDataItemEntity> GetMicroDocumentCollaboratorUserDataEntity(string ownerguid, string collabuserguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                // The partition condition limits the search to one partition, and the collaborator
                // condition is a property filter within it.
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCollabotatorDataItemEntity>(n => n.PartitionKey == ownerguid && n.CollaboratorUserGuid == collabuserguid);
                await foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }
                // Null covers both "no such link" and a caught error, so callers cannot tell a
                // missing collaborator from a failed request.
                return listmicrodocxcollaborator.FirstOrDefault();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCollaboratorUserDataEntity = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Blocking twin of GetMicroDocumentCollaboratorDataEntityList, with the same
        /// single-partition filter on userguid.
        /// </summary>
        public List<MicroDocXCollabotatorDataItemEntity> GetMicroDocumentCollaboratorDataEntityListNoAsync(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                var queryResultsFilter = tableClient.Query<MicroDocXCollabotatorDataItemEntity>(n => n.PartitionKey == userguid);
                foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }

                return listmicrodocxcollaborator;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }

        /// <summary>
        /// Same filter as GetMicroDocumentCollaboratorWithMeDataEntityList, and therefore the same
        /// full-table scan on CollaboratorUserGuid with the same results.
        /// </summary>
        public async Task<List<MicroDocXCollabotatorDataItemEntity>> GetMicroDocumentCollaboratorDataEntityListByCollaboratorUserGuid(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                // Matches on the collaborator field in every partition, so links from all owners
                // that name this user are returned together.
                var queryResultsFilter = tableClient.QueryAsync<MicroDocXCollabotatorDataItemEntity>(n => n.CollaboratorUserGuid == userguid);
                await foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }

                return listmicrodocxcollaborator;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }
        /// <summary>
        /// Blocking version of the collaborator-field scan. It holds the calling thread until every
        /// page of the whole table has been examined by the service.
        /// </summary>
        public List<MicroDocXCollabotatorDataItemEntity> GetMicroDocumentCollaboratorDataEntityListByCollaboratorUserGuidNoAsync(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> listmicrodocxcollaborator = new List<MicroDocXCollabotatorDataItemEntity>();
                // Query without Async returns a pageable sequence that fetches further pages as
                // the foreach advances, so errors can occur mid-loop and are caught below.
                var queryResultsFilter = tableClient.Query<MicroDocXCollabotatorDataItemEntity>(n => n.CollaboratorUserGuid == userguid);
                foreach (MicroDocXCollabotatorDataItemEntity interestitem in queryResultsFilter)
                {
                    listmicrodocxcollaborator.Add(interestitem);
                }

                return listmicrodocxcollaborator;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", e.Message));
            }
            return null;
        }
        #endregion

    }
}
