/*
 * Reads, upserts and deletes micro document records in three Azure Table Storage tables:
 * collaborators, collections and contents. Each operation comes as a blocking method and an
 * awaitable method, and all of them use the shared tableServiceClient. Reads send a LINQ filter
 * that the TableClient turns into a server-side query, copy every returned page into a list, and
 * return either the list or its first entry. Saves create the table if it is absent and then
 * upsert; deletes address one row by the entity's PartitionKey and RowKey. Every failure inside a
 * try block is written to Trace and returned as null or false, so callers must check the result.
 */
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Diagnostics;
using Azure;
using static System.Net.WebRequestMethods;


namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {

        #region MicroDocumentCollaboration

        /// <summary>
        /// Returns the collaborator row stored under the owner's partition whose
        /// CollaboratorUserGuid equals collabuserguid, or null when none matches. A query that
        /// fails is also reported as null, so callers cannot tell "not found" from "error".
        /// </summary>
        public MicroDocXCollabotatorDataItemEntity GetMicroDocumentCollaboratorUserDataEntityNoAsync(string ownerguid, string collabuserguid)
        {
            // The client is fetched before the try, so an exception thrown here reaches the caller
            // instead of being traced.
            TableClient client = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
            try
            {
                List<MicroDocXCollabotatorDataItemEntity> entities = new List<MicroDocXCollabotatorDataItemEntity>();

                // Both conditions go to the service as one filter. The PartitionKey term keeps the
                // search inside a single partition instead of scanning the table.
                var queryResultsLINQ = client.Query<MicroDocXCollabotatorDataItemEntity>(e => e.PartitionKey == ownerguid && e.CollaboratorUserGuid == collabuserguid);

                foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                // Within one partition the service returns rows in RowKey order. If several rows
                // share the collaborator guid, the one with the lowest RowKey wins; with no match
                // FirstOrDefault gives null.
                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Blocking upsert of a collaborator row. Returns true once the service accepts the write
        /// and false after tracing any exception, such as a null entity or a rejected request.
        /// </summary>
        public bool SaveMicroDocumentCollaboratorDataItemEntityNoAsync(MicroDocXCollabotatorDataItemEntity entity)
        {
            // Table creation runs on every save, so the first save against a fresh storage account
            // succeeds without any separate setup step.
            try
            {
                // This will create the table if it does not exist
                tableServiceClient.CreateTableIfNotExists(_microdocumentcollaborationtable);

                // Reference to created Table
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);

                // Insert an Entity
                // Adds entry if it does not exist or merges if it does exist
                tableClient.UpsertEntity(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in SaveMicroDocumenCurationtItemDataEntityNoAsync = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Awaitable version of the collaborator save. The table-existence check inside it is still
        /// a blocking call; only the upsert itself is awaited.
        /// </summary>
        public async Task<bool> SaveMicroDocumentCollaboratorDataItemEntity(MicroDocXCollabotatorDataItemEntity entity)
        {
            try
            {
                // This will create the table if it does not exist
                tableServiceClient.CreateTableIfNotExists(_microdocumentcollaborationtable);

                // Reference to created Table
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);

                // Insert an Entity
                // Adds entry if it does not exist or merges if it does exist
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in SaveMicroDocumenCurationtItemDataEntityNoAsync = {0}", ex.Message));
            }
            return false;
        }


        /// <summary>
        /// Removes the collaborator row addressed by the entity's keys and returns false instead of
        /// throwing on failure. A null entity fails on the key access and is reported as false as
        /// well.
        /// </summary>
        public async Task<bool> DeleteMicroDocumentCollaboratorDataItemDataEntity(MicroDocXCollabotatorDataItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollaborationtable);
                // Only the two keys are sent, with no ETag. The delete is therefore unconditional
                // and ignores any change made to the row since it was read.
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in DeleteMicroDocumentCurationItemDataEntity = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Blocking counterpart of the collaborator delete, with the same key addressing and the
        /// same false-on-exception result.
        /// </summary>
        public bool DeleteMicroDocumentCollaboratorDataItemEntityNoAsync(MicroDocXCollabotatorDataItemEntity entity)
        {
            try
            {
                // Unlike the save methods, no table is created here, so a missing table ends in
                // the catch block and a false result.
                tableServiceClient.GetTableClient(_microdocumentcollaborationtable).
                    DeleteEntity(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in DeleteMicroDocumentCurationItemDataEntity = {0}", ex.Message));
            }
            return false;
        }

        #endregion


        #region MicroDocument

        /// <summary>
        /// Returns every collection row in the user's partition. An empty list means the partition
        /// holds nothing; null means the query threw.
        /// </summary>
        public async Task<List<MicroDocXCollectionDataItemEntity>> GetMicroDocumentCollectionDataEntityList(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);
            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                // The pageable makes a request per page as the loop advances. Errors raised during
                // enumeration are therefore thrown inside the loop and still caught below.
                AsyncPageable<MicroDocXCollectionDataItemEntity> queryResultsLINQ = tableClient.QueryAsync<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == userguid);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                // The list holds all pages, so its size grows with the partition. For a partition
                // of 2,500 rows, every row is kept in memory before returning.
                return entities;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            // Null is returned only after an exception, which lets callers tell a failed read
            // apart from an empty partition.
            return null;
        }

        /// <summary>
        /// Blocking counterpart of the collection list read, with the same empty-versus-null
        /// results.
        /// </summary>
        public List<MicroDocXCollectionDataItemEntity> GetMicroDocumentCollectionDataEntityListNoAsync(string userguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microdocumentcollectiontable);
            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                var queryResultsLINQ = client.Query<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == userguid);

                foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Blocking lookup of one collection row in the owner's partition by its MDXContentGuid
        /// property. Returns null both when nothing matches and after an error.
        /// </summary>
        public MicroDocXCollectionDataItemEntity GetMicroDocumentCollectionDataEntityNoAsync(string ownerguid, string mdxguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microdocumentcollectiontable);
            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                // MDXContentGuid is an ordinary property, not a key, so the service compares it
                // row by row within the owner's partition.
                var queryResultsLINQ = client.Query<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == ownerguid && e.MDXContentGuid == mdxguid);

                foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                // When several rows carry the same content guid, only the first in RowKey order is
                // returned and the rest are dropped.
                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Awaitable version of the content-guid lookup above: same filter, same first-match and
        /// null rules.
        /// </summary>
        public async Task<MicroDocXCollectionDataItemEntity> GetMicroDocumentCollectionDataEntity(string ownerguid, string mdxguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);

            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                AsyncPageable<MicroDocXCollectionDataItemEntity> queryResultsLINQ = tableClient.QueryAsync<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == ownerguid && e.MDXContentGuid == mdxguid);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Finds one collection row in the owner's partition by its CollectionGuid property.
        /// Returns the first match in RowKey order, or null when none matches or the query fails.
        /// </summary>
        public async Task<MicroDocXCollectionDataItemEntity> GetMicroDocumentCollectionDataEntityByCollectionGuid(string ownerguid, string collectionguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);

            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                // CollectionGuid is filtered like any other property, so the service checks every
                // row of the owner's partition.
                AsyncPageable<MicroDocXCollectionDataItemEntity> queryResultsLINQ = tableClient.QueryAsync<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == ownerguid && e.CollectionGuid == collectionguid);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }


        /// <summary>
        /// Unlike the single-row lookups, this returns all of the owner's rows whose CollectionKind
        /// matches. With no matches the list is empty, not null.
        /// </summary>
        public async Task<List<MicroDocXCollectionDataItemEntity>> GetMicroDocumentCollectionDataEntityByCollectionKind(string ownerguid, string collectionkind)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);

            try
            {
                List<MicroDocXCollectionDataItemEntity> entities = new List<MicroDocXCollectionDataItemEntity>();

                // The kind is compared as an exact string, so "Draft" and "draft" select different
                // rows.
                AsyncPageable<MicroDocXCollectionDataItemEntity> queryResultsLINQ = tableClient.QueryAsync<MicroDocXCollectionDataItemEntity>(e => e.PartitionKey == ownerguid && e.CollectionKind == collectionkind);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentCurationItemDataEntityList = {0}", ex.Message));
            }

            return null;
        }



        /// <summary>
        /// Blocking upsert of a collection row. It follows the collaborator save: create the table
        /// if missing, upsert, and return true, or false after tracing an exception.
        /// </summary>
        public bool SaveMicroDocumentCollectionDataItemEntityNoAsync(MicroDocXCollectionDataItemEntity entity)
        {
            try
            {
                // This will create the table if it does not exist
                tableServiceClient.CreateTableIfNotExists(_microdocumentcollectiontable);

                // Reference to created Table
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);

                // Insert an Entity
                // Adds entry if it does not exist or merges if it does exist
                tableClient.UpsertEntity(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in SaveMicroDocumentCollectionDataItemEntityNoAsync = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Awaitable collection upsert. The table check is blocking; the upsert is awaited, and an
        /// exception from either is caught and returned as false.
        /// </summary>
        public async Task<bool> SaveMicroDocumentCollectionDataItemEntity(MicroDocXCollectionDataItemEntity entity)
        {
            try
            {
                // This will create the table if it does not exist
                tableServiceClient.CreateTableIfNotExists(_microdocumentcollectiontable);

                // Reference to created Table
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);

                // Insert an Entity
                // Adds entry if it does not exist or merges if it does exist
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in SaveMicroDocumentCollectionDataItemEntityNoAsync = {0}", ex.Message));
            }
            return false;
        }


        /// <summary>
        /// Unconditional delete of the collection row named by the entity's PartitionKey and
        /// RowKey. Returns false after tracing any exception.
        /// </summary>
        public async Task<bool> DeleteMicroDocumentCollectionDataItemDataEntity(MicroDocXCollectionDataItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcollectiontable);
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in DeleteMicroDocumentCollectionDataItemDataEntity = {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Blocking collection delete. It does not create the table first, so a missing table ends
        /// in a false result.
        /// </summary>
        public bool DeleteMicroDocumentCollectionDataItemEntityNoAsync(MicroDocXCollectionDataItemEntity entity)
        {
            try
            {
                tableServiceClient.GetTableClient(_microdocumentcollectiontable).
                    DeleteEntity(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in DeleteMicroDocumentCollectionDataItemDataEntityNpAsync = {0}", ex.Message));
            }
            return false;
        }


        #endregion


        #region MicroDocumentContents
        /// <summary>
        /// Looks up a content row by its MicroDocumentGuid property alone, with no partition given.
        /// Returns the first match or null.
        /// </summary>
        public async Task<MicroDocumentItemDataEntity> GetMicroDocumentItemDataEntityByMicroDocumentGuid(string guid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> entities = new List<MicroDocumentItemDataEntity>();

                // Without a PartitionKey term, the service has to scan every partition of the
                // contents table to evaluate this filter.
                AsyncPageable<MicroDocumentItemDataEntity> queryResultsLINQ =
                    tableClient.QueryAsync<MicroDocumentItemDataEntity>(e => e.MicroDocumentGuid == guid);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities.FirstOrDefault();
            }
            catch (Exception ex)
            {

                Trace.WriteLine(String.Format("Error in GetMicroDocumentItemDataEntityByRowkey = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Blocking counterpart of the cross-partition MicroDocumentGuid lookup, with the same null
        /// results for no match and for an error.
        /// </summary>
        public MicroDocumentItemDataEntity GetMicroDocumentItemDataEntityByMicroDocumentGuidNoAsync(string guid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microdocumentcontentstable);

            try
            {
                List<MicroDocumentItemDataEntity> entities = new List<MicroDocumentItemDataEntity>();

                var queryResultsLINQ =
                    client.Query<MicroDocumentItemDataEntity>(e => e.MicroDocumentGuid == guid);

                foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {

                Trace.WriteLine(String.Format("Error in GetMicroDocumentItemDataEntityByRowkeyNoAsync = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Finds a content row by RowKey alone. The result is unique only if no two partitions
        /// reuse the same RowKey.
        /// </summary>
        public async Task<MicroDocumentItemDataEntity> GetMicroDocumentItemDataEntityByRowkey(string rowkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> entities = new List<MicroDocumentItemDataEntity>();

                // RowKey values are unique only within a partition, so this filter can match one
                // row in each of several partitions.
                AsyncPageable<MicroDocumentItemDataEntity> queryResultsLINQ =
                    tableClient.QueryAsync<MicroDocumentItemDataEntity>(e => e.RowKey == rowkey);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                // Across partitions, results arrive in PartitionKey then RowKey order. When one
                // RowKey exists under two users, the row in the lower-sorting partition is
                // returned.
                return entities.FirstOrDefault();
            }
            catch (Exception ex)
            {

                Trace.WriteLine(String.Format("Error in GetMicroDocumentItemDataEntityByRowkey = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Blocking version of the RowKey-only lookup, with the same cross-partition scan and
        /// first-match rule.
        /// </summary>
        public MicroDocumentItemDataEntity GetMicroDocumentItemDataEntityByRowkeyNoAsync(string rowkey)
        {
            TableClient client = tableServiceClient.GetTableClient(_microdocumentcontentstable);

            try
            {
                List<MicroDocumentItemDataEntity> entities = new List<MicroDocumentItemDataEntity>();

                var queryResultsLINQ =
                    client.Query<MicroDocumentItemDataEntity>(e => e.RowKey == rowkey);

                foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities.FirstOrDefault();

            }
            catch (Exception ex)
            {

                Trace.WriteLine(String.Format("Error in GetMicroDocumentItemDataEntityByRowkeyNoAsync = {0}", ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Returns every content row whose PartitionKey equals userid, an empty list when there are
        /// none, or null if the query throws.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityList(string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> entities = new List<MicroDocumentItemDataEntity>();

                // The userid value is used directly as the partition key for this read.
                AsyncPageable<MicroDocumentItemDataEntity> queryResultsLINQ = tableClient.QueryAsync<MicroDocumentItemDataEntity>(e => e.PartitionKey == userid);

                await foreach (var item in queryResultsLINQ)
                {
                    entities.Add(item);
                }

                return entities;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in GetMicroDocumentItemDataEntityList = {0}", ex.Message));
            }

            // Reached only through the catch block, so a null here always means a traced failure.
            return null;
        }


        #endregion
    }
}
