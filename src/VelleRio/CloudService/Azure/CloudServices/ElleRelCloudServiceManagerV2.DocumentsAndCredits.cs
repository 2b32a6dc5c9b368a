/*
 * Reads and writes three tables, named by the class's table-name fields, through the shared
 * tableServiceClient: document items, credit records keyed by user, and credit payment rows. Each
 * read gets a TableClient, runs a LINQ filter that the Azure.Data.Tables library turns into a
 * server-side query, and drains every result page into a list. Each write or delete wraps a single
 * upsert or delete call. Failures inside the try blocks are written to Trace. Reads then return
 * null and writes return false, so callers must tell null (failure) apart from an empty list (no
 * match). Blocking NoAsync twins repeat several async methods with the same filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;



namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Returns the user's document items whose MDXKind equals bookkind. The PartitionKey test
        /// keeps the query inside one partition, so userid must be the value that was stored as
        /// PartitionKey when the items were saved.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityListByBookKind(string userid,string bookkind)
        {
            // GetTableClient sits outside the try, so anything it throws is not caught here. No
            // request is sent yet, because the query only runs when the await foreach pulls its
            // first page.
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                // await foreach keeps fetching pages with continuation tokens until the results
                // run out, so the whole match set is held in memory before the method returns.
                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e=>e.MDXKind==bookkind && e.PartitionKey==userid))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityList = {ex.Message}");
            }

            // Reached only after an exception, so null signals failure, while an empty list means
            // the query ran and matched nothing.
            return null;
        }

        /// <summary>
        /// Works like the book-kind lookup but tests AccessLevel instead of MDXKind within the
        /// user's partition.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityList(string userid,string accesslevel)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e => e.AccessLevel == accesslevel && e.PartitionKey == userid))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityList = {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Has no PartitionKey condition, so the service scans every partition of the table. Its
        /// filter is the same as in GetMicroDocumentItemDataEntityListByAccessStaus.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityListByAccessLevel(string accesslevel)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e => e.AccessLevel == accesslevel))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityList = {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Ukey is not part of the table key, so the lookup runs across all partitions. It returns
        /// a list because more than one row may carry the same Ukey.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityByUKey(string ukey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e => e.Ukey == ukey))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityByUKey = {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Blocking twin of GetMicroDocumentItemDataEntityByUKey, with the same filter and the same
        /// null-on-error result.
        /// </summary>
        public List<MicroDocumentItemDataEntity> GetMicroDocumentItemDataEntityByUKeyNoAsync(string ukey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();
                // Query returns a lazy Pageable, and requests go out while the foreach below
                // enumerates it. That is why the enumeration, and not just this call, must stay
                // inside the try for network errors to be caught.
                Pageable<MicroDocumentItemDataEntity> entities = tableClient.Query<MicroDocumentItemDataEntity>(filter: e => e.Ukey == ukey);

                foreach (MicroDocumentItemDataEntity entity in entities)
                {
                    result.Add(entity);
                }


                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityByUKeyNoAsync = {ex.Message}");
            }

            return null;
        }


        /// <summary>
        /// Returns every document item stored under the userid partition, with no further filter,
        /// and blocks the calling thread while pages load.
        /// </summary>
        public List<MicroDocumentItemDataEntity> GetMicroDocumentItemDataEntityListNoAsync(string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();
                Pageable<MicroDocumentItemDataEntity> entities = tableClient.Query<MicroDocumentItemDataEntity>(filter: e => e.PartitionKey == userid);

                foreach (MicroDocumentItemDataEntity entity in entities)
                {
                    result.Add(entity);
                }


                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityList = {ex.Message}");
            }

            return null;
        }


        /// <summary>
        /// Finds items with the given AccessLevel whose coordinates fall inside a
        /// latitude/longitude rectangle. The match runs as one cross-partition query on the server.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityByGeoCode(string accessstaus,double latitudestart,double latitudeend,double longitudestart,double longitudeend)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                // Bounds are inclusive and each start must not exceed its end. With latitude 10 to
                // 20 and longitude 30 to 40, an item at (20, 35) matches but one at (20.1, 35)
                // does not. A range given as 40 to 30 matches nothing, so a box that spans the
                // ±180 longitude line cannot be queried in one call. HasLocationInfo must also be
                // true, which keeps out items whose stored coordinates lie in the box but are not
                // flagged as having a location.
                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e => e.AccessLevel == accessstaus && 
                        e.HasLocationInfo==true && (e.Latitude >= latitudestart && e.Latitude <= latitudeend && e.Longitude >= longitudestart && e.Longitude <= longitudeend)))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityByGeoCode = {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Cross-partition read of every item whose AccessLevel equals accessstaus.
        /// </summary>
        public async Task<List<MicroDocumentItemDataEntity>> GetMicroDocumentItemDataEntityListByAccessStaus(string accessstaus)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();

                await foreach (MicroDocumentItemDataEntity entity in tableClient.QueryAsync<MicroDocumentItemDataEntity>(filter: e => e.AccessLevel == accessstaus))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityListByAccessStaus = {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Blocking twin of GetMicroDocumentItemDataEntityListByAccessStaus that enumerates a lazy
        /// Pageable inside the try.
        /// </summary>
        public List<MicroDocumentItemDataEntity> GetMicroDocumentItemDataEntityListByAccessStausNoAsync(string accessstaus)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microdocumentcontentstable);
            try
            {
                List<MicroDocumentItemDataEntity> result = new List<MicroDocumentItemDataEntity>();
                Pageable<MicroDocumentItemDataEntity> entities = tableClient.Query<MicroDocumentItemDataEntity>(filter: e => e.AccessLevel == accessstaus);

                foreach (MicroDocumentItemDataEntity entity in entities)
                {
                    result.Add(entity);
                }


                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetMicroDocumentItemDataEntityListByAccessStausNoAsync = {ex.Message}");
            }

            return null;
        }



        /// <summary>
        /// Inserts the entity, or updates the row with the same PartitionKey and RowKey. Returns
        /// true on success and false after any exception, including one thrown for a null entity.
        /// </summary>
        public async Task<bool> SaveMicroDocumentItemDataEntity(MicroDocumentItemDataEntity entity)
        {
            try
            {
                // This synchronous call runs on every save, even inside this async method, so the
                // first save into an empty account creates the table. The read methods do not do
                // this.
                tableServiceClient.CreateTableIfNotExists(_microdocumentcontentstable);
                // Called without a mode, UpsertEntityAsync merges. Properties already stored on
                // the row but absent from entity are kept rather than removed.
                await tableServiceClient.GetTableClient(_microdocumentcontentstable)
                    .UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in SaveMicroDocumentItemDataEntity = {ex.Message}");
            }

            return false;
        }


        /// <summary>
        /// Blocking twin of SaveMicroDocumentItemDataEntity with the same create-then-merge-upsert
        /// steps and the same true/false result.
        /// </summary>
        public bool SaveMicroDocumentItemDataEntityNoAsync(MicroDocumentItemDataEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microdocumentcontentstable);
                tableServiceClient.GetTableClient(_microdocumentcontentstable)
                    .UpsertEntity(entity);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in SaveMicroDocumentItemDataEntity = {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Only the PartitionKey and RowKey of the argument are used. A null entity throws inside
        /// the try and yields false.
        /// </summary>
        public async Task<bool> DeleteMicroDocumentItemDataEntity(MicroDocumentItemDataEntity entity)
        {
            try
            {
                // No ETag is passed, so the delete does not depend on the row's current version
                // and can remove a row that was changed after it was read.
                await tableServiceClient.GetTableClient(_microdocumentcontentstable)
                    .DeleteEntityAsync(partitionKey: entity.PartitionKey, rowKey: entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in DeleteMicroDocumentItemDataEntity = {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Blocking twin of DeleteMicroDocumentItemDataEntity that deletes by the same two keys.
        /// </summary>
        public bool DeleteMicroDocumentItemDataEntityNoAsync(MicroDocumentItemDataEntity entity)
        {
            try
            {
                tableServiceClient.GetTableClient(_microdocumentcontentstable)
                    .DeleteEntity(partitionKey: entity.PartitionKey, rowKey: entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in DeleteMicroDocumentItemDataEntity = {ex.Message}");
            }

            return false;
        }

        //MicroCreditDataItemEntity
        public async Task<MicroCreditDataItemEntity> GetMicroCreditDataItemEntity(string userguid)
        {
            // Loads every row in the userguid partition but hands back just one of them, so any
            // further rows in that partition are never seen by the caller.
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microcreditdatatable);
            try
            {

                List<MicroCreditDataItemEntity> result = new List<MicroCreditDataItemEntity>();

                await foreach (MicroCreditDataItemEntity entity in tableClient.QueryAsync<MicroCreditDataItemEntity>(filter: e => e.PartitionKey == userguid))
                {
                    result.Add(entity);
                }
                // The table service returns rows in RowKey order within a partition, so this is
                // the row with the lowest RowKey. It is null for an empty partition, which is the
                // same value returned after an exception.
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetMicroStoreMerchandiseDataEntityByUserGuid = {ex.Message}");
            }

            return null;
        }


        /// <summary>
        /// Creates the credit table if needed, then merge-upserts by PartitionKey and RowKey,
        /// mirroring the document save.
        /// </summary>
        public async Task<bool> SaveMicroCreditDataItemEntity(MicroCreditDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microcreditdatatable);
                await tableServiceClient.GetTableClient(_microcreditdatatable)
                    .UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"SaveMicroCreditDataItemEntity ={ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Deletes a credit row by its keys with no ETag condition. Returns false after any
        /// exception, including one from a null entity.
        /// </summary>
        public async Task<bool> DeleteMicroCreditDataItemEntity(MicroCreditDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_microcreditdatatable)
                    .DeleteEntityAsync(partitionKey: entity.PartitionKey, rowKey: entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"DeleteMicroCreditDataItemEntity = {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Returns every payment row stored under the mcdguid partition.
        /// </summary>
        public async Task<List<MicroCreditPaymentDataItemEntity>> GetMicroCreditPaymentDataItemEntity(string mcdguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microcreditpaymentdatatable);
            try
            {

                List<MicroCreditPaymentDataItemEntity> result = new List<MicroCreditPaymentDataItemEntity>();

                await foreach (MicroCreditPaymentDataItemEntity entity in tableClient.QueryAsync<MicroCreditPaymentDataItemEntity>(filter: e => e.PartitionKey == mcdguid))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetMicroCreditPaymentDataItemEntity = {ex.Message}");
            }

            return null;
        }
        /// <summary>
        /// Selects payments in the mcdguid partition whose PurchaseID equals guid and whose
        /// PaymentStatus equals status. All three conditions must hold, and the partition test
        /// keeps the query to one partition.
        /// </summary>
        public async Task<List<MicroCreditPaymentDataItemEntity>> GetMicroCreditPaymentDataItemEntityByPurchaseID(string mcdguid,string guid, string status)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microcreditpaymentdatatable);
            try
            {

                List<MicroCreditPaymentDataItemEntity> result = new List<MicroCreditPaymentDataItemEntity>();

                await foreach (MicroCreditPaymentDataItemEntity entity in tableClient.QueryAsync<MicroCreditPaymentDataItemEntity>(filter: e => e.PartitionKey==mcdguid && e.PurchaseID == guid && e.PaymentStatus==status))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetMicroCreditPaymentDataItemEntity = {ex.Message}");
            }

            return null;
        }
        /// <summary>
        /// This overload has no partition key. It applies the same PurchaseID and PaymentStatus
        /// test across every partition of the payment table, so it can return rows that belong to
        /// different mcdguid values.
        /// </summary>
        public async Task<List<MicroCreditPaymentDataItemEntity>> GetMicroCreditPaymentDataItemEntityByPurchaseID(string guid, string status)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(tableName: _microcreditpaymentdatatable);
            try
            {

                List<MicroCreditPaymentDataItemEntity> result = new List<MicroCreditPaymentDataItemEntity>();

                await foreach (MicroCreditPaymentDataItemEntity entity in tableClient.QueryAsync<MicroCreditPaymentDataItemEntity>(filter: e => e.PurchaseID == guid && e.PaymentStatus == status))
                {
                    result.Add(entity);
                }
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetMicroCreditPaymentDataItemEntity = {ex.Message}");
            }

            return null;
        }
    }
}
