/*
 * Gives the shared manager typed access to five Azure Table Storage tables: payment items,
 * societies, society members, markets and market goods. Each table is reached through
 * tableServiceClient and a table-name field of the class. Every read builds a LINQ filter, streams
 * all pages of the query into a list with await foreach, and returns either that list or its first
 * element. Every save upserts after making sure the table exists, and every delete removes a row
 * by the entity's PartitionKey and RowKey. No method lets an exception escape: failures are traced
 * and become null for reads and false for saves and deletes, so callers must check for those
 * values.
 */
using Azure.Data.Tables;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;


namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Builds the one shared instance when Value is first read. The Lazy constructor that takes
        /// only a factory uses ExecutionAndPublication mode, so concurrent first reads run the
        /// factory once and all get the same object.
        /// </summary>
        private static readonly Lazy<ElleRelCloudServiceManagerV2> instanceHolder = new Lazy<ElleRelCloudServiceManagerV2>(() => { return new ElleRelCloudServiceManagerV2(); });

        #region Payment Data Item

        /// <summary>
        /// Returns every payment item stored under the given PartitionKey. A partition-key filter
        /// lets the service read one partition instead of the whole table. The result is an empty
        /// list when nothing matches and null only when the query threw, so callers can tell the
        /// two cases apart.
        /// </summary>
        public async Task<List<MicroADSPaymentItemEntity>> GetMicroADSPaymentItemEntityByPostingGuid(string postingguid)
        {
            // Getting a TableClient makes no request, so it sits outside the try; the network
            // calls happen while the query is enumerated below.
            TableClient tableClient = tableServiceClient.GetTableClient(_micropaymenttable);

            try
            {
                List<MicroADSPaymentItemEntity> results = new List<MicroADSPaymentItemEntity>();
                // The lambda is translated into an OData filter string sent to the service, so
                // only rows in that partition come back.
                var queryResultsFilter = tableClient.QueryAsync<MicroADSPaymentItemEntity>(e => e.PartitionKey == postingguid);

                // await foreach walks every page of the AsyncPageable and follows continuation
                // tokens, so all matches end up in the list however many pages the service splits
                // them into. An error on any page jumps to the catch, and rows already read are
                // discarded.
                await foreach (MicroADSPaymentItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            // Reached only after a caught exception, which is why null rather than an empty list
            // signals failure.
            return null;
        }

        /// <summary>
        /// Looks up payment items by RowKey alone. With no PartitionKey in the filter, the service
        /// has to scan across partitions. The list can hold more than one entity if the same RowKey
        /// appears in several partitions.
        /// </summary>
        public async Task<List<MicroADSPaymentItemEntity>> GetMicroADSPaymentItemEntity(string guid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_micropaymenttable);

            try
            {
                List<MicroADSPaymentItemEntity> results = new List<MicroADSPaymentItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroADSPaymentItemEntity>(e => e.RowKey == guid);

                await foreach (MicroADSPaymentItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Inserts the entity or, if one with the same PartitionKey and RowKey exists, merges into
        /// it, because UpsertEntityAsync defaults to TableUpdateMode.Merge. Properties absent from
        /// the passed entity keep their stored values. True means the service accepted the write;
        /// false means some step threw.
        /// </summary>
        public async Task<bool> SaveMicroADSPaymentItemEntity(MicroADSPaymentItemEntity entity)
        {
            try
            {
                // This synchronous existence check runs on every save, so the first save creates
                // the table; the get and delete methods never create it.
                tableServiceClient.CreateTableIfNotExists(_micropaymenttable);

                TableClient tableClient = tableServiceClient.GetTableClient(_micropaymenttable);
                // Upsert takes no ETag, so a concurrent writer's change to the same row is
                // overwritten rather than rejected.
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroADSPaymentItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Removes the row identified by the entity's two keys; the entity's other properties play
        /// no part. A null entity throws NullReferenceException on the key access, and the catch
        /// turns that into false.
        /// </summary>
        public async Task<bool> DeleteMicroADSPaymentItemEntity(MicroADSPaymentItemEntity entity)
        {
            try
            {
                // DeleteEntityAsync with no ifMatch argument deletes unconditionally, whatever
                // version of the row is stored.
                await tableServiceClient.GetTableClient(_micropaymenttable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroADSPaymentItemEntity = {0}", ex.Message));
            }

            return false;
        }
        #endregion

        #region Microsociety Item

        /// <summary>
        /// Returns the first society row in the partition for mhpguid, or null. The service returns
        /// rows ordered by PartitionKey and then RowKey, so if the partition holds several rows,
        /// the one with the lowest RowKey is returned. Null covers both no match and a failed
        /// query.
        /// </summary>
        public async Task<MicroSocietyDataItemEntity> GetMicroSocietyDataItemEntity(string mhpguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microsocietytable);

            try
            {
                List<MicroSocietyDataItemEntity> results = new List<MicroSocietyDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSocietyDataItemEntity>(e => e.PartitionKey == mhpguid);

                await foreach (MicroSocietyDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroSocietyDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Uses the same single-result pattern, keyed on RowKey and scanning across partitions. If
        /// several partitions hold that RowKey, the row with the lowest PartitionKey is returned.
        /// </summary>
        public async Task<MicroSocietyDataItemEntity> GetMicroSocietyDataItemEntityByMSGUid(string msguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microsocietytable);

            try
            {
                List<MicroSocietyDataItemEntity> results = new List<MicroSocietyDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSocietyDataItemEntity>(e => e.RowKey == msguid);

                await foreach (MicroSocietyDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroSocietyDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same merge-upsert as the payment save, against the society table, which it creates on
        /// first use.
        /// </summary>
        public async Task<bool> SaveMicroSocietyDataItemEntity(MicroSocietyDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microsocietytable);

                TableClient tableClient = tableServiceClient.GetTableClient(_microsocietytable);
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroMailDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes unconditionally by the entity's keys from the society table and returns false on
        /// any exception, including a null entity.
        /// </summary>
        public async Task<bool> DeleteMicroSocietyDataItemEntity(MicroSocietyDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_microsocietytable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroMailDataItemEntity = {0}", ex.Message));
            }

            return false;
        }
        #endregion

        #region MicroSocietyMemeber

        /// <summary>
        /// Lists every member row whose PartitionKey is msguid. The result is an empty list for
        /// none and null for a failed query.
        /// </summary>
        public async Task<List<MicroSocietyMemeberDataItemEntity>> GetMicroSocietyMemeberDataItemEntity(string msguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microsocietymembertable);

            try
            {
                List<MicroSocietyMemeberDataItemEntity> results = new List<MicroSocietyMemeberDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSocietyMemeberDataItemEntity>(e => e.PartitionKey == msguid);

                await foreach (MicroSocietyMemeberDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroSocietyMemeberDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Filters on the MicroHPGuid property, which is not a key, so the service checks every row
        /// in the member table. The cost grows with the size of the whole table, not with the
        /// number of matches.
        /// </summary>
        public async Task<List<MicroSocietyMemeberDataItemEntity>> GetMicroSocietyMemeberDataItemEntityByMicroHPGuid(string mhpguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microsocietymembertable);

            try
            {
                List<MicroSocietyMemeberDataItemEntity> results = new List<MicroSocietyMemeberDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroSocietyMemeberDataItemEntity>(e => e.MicroHPGuid == mhpguid);

                await foreach (MicroSocietyMemeberDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroSocietyMemeberDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Narrows the read to one partition first, then filters on MicroHPGuid inside it, and
        /// keeps only the first match in RowKey order. Any further rows for the same pair are
        /// ignored.
        /// </summary>
        public async Task<MicroSocietyMemeberDataItemEntity> GetMicroSocietyMemeberDataItemEntity(string msguid, string mhpguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_microsocietymembertable);

            try
            {
                List<MicroSocietyMemeberDataItemEntity> results = new List<MicroSocietyMemeberDataItemEntity>();
                // Both conditions go into one server-side filter, so only matching rows are sent
                // back.
                var queryResultsFilter = tableClient.QueryAsync<MicroSocietyMemeberDataItemEntity>(e => e.PartitionKey == msguid && e.MicroHPGuid == mhpguid);

                await foreach (MicroSocietyMemeberDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroSocietyMemeberDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Merge-upserts into the member table and creates the table on first use.
        /// </summary>
        public async Task<bool> SaveMicroSocietyMemeberDataItemEntity(MicroSocietyMemeberDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microsocietymembertable);

                TableClient tableClient = tableServiceClient.GetTableClient(_microsocietymembertable);
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroSocietyMemeberDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes a member row unconditionally by its two keys. The result is false on any
        /// exception.
        /// </summary>
        public async Task<bool> DeleteMicroSocietyMemeberDataItemEntity(MicroSocietyMemeberDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_microsocietymembertable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroSocietyMemeberDataItemEntity = {0}", ex.Message));
            }

            return false;
        }
        #endregion

        #region MicroMarket Item

        /// <summary>
        /// Reads the whole market table with no filter and pulls every page into memory before
        /// returning, so the list grows with the table.
        /// </summary>
        public async Task<List<MicroMarketDataItemEntity>> GetMicroMarketDataItemEntity()
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_micromarkettable);

            try
            {
                List<MicroMarketDataItemEntity> results = new List<MicroMarketDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroMarketDataItemEntity>();

                await foreach (MicroMarketDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMarketDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// This overload limits the read to the partition keyed by userguid. It returns an empty
        /// list when that partition has no rows.
        /// </summary>
        public async Task<List<MicroMarketDataItemEntity>> GetMicroMarketDataItemEntity(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_micromarkettable);

            try
            {
                List<MicroMarketDataItemEntity> results = new List<MicroMarketDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroMarketDataItemEntity>(e => e.PartitionKey == userguid);

                await foreach (MicroMarketDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMarketDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same merge-upsert pattern, against the market table.
        /// </summary>
        public async Task<bool> SaveMicroMarketDataItemEntity(MicroMarketDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_micromarkettable);

                TableClient tableClient = tableServiceClient.GetTableClient(_micromarkettable);
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroMarketDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        public async Task<bool> DeleteMicroMarketDataItemEntity(MicroMarketDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_micromarkettable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroMarketDataItemEntity = {0}", ex.Message));
            }

            return false;
        }
        #endregion

        #region MicroMarketAds Item
        /// <summary>
        /// Lists the goods stored in the partition for marketguid. The result is an empty list for
        /// none and null on failure.
        /// </summary>
        public async Task<List<MicroMarketGoodsDataItemEntity>> GetMicroMarketGoodsDataItemEntity(string marketguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_micromarketgoodsdatatable);

            try
            {
                List<MicroMarketGoodsDataItemEntity> results = new List<MicroMarketGoodsDataItemEntity>();
                var queryResultsFilter = tableClient.QueryAsync<MicroMarketGoodsDataItemEntity>(e => e.PartitionKey == marketguid);

                await foreach (MicroMarketGoodsDataItemEntity e in queryResultsFilter)
                {
                    results.Add(e);
                }

                return results;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMarketGoodsDataItemEntity = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Merge-upserts into the goods table and creates the table on first use.
        /// </summary>
        public async Task<bool> SaveMicroMarketGoodsDataItemEntity(MicroMarketGoodsDataItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_micromarketgoodsdatatable);

                TableClient tableClient = tableServiceClient.GetTableClient(_micromarketgoodsdatatable);
                await tableClient.UpsertEntityAsync(entity);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroMarketGoodsDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes a goods row unconditionally by its keys. The result is false on any exception.
        /// </summary>
        public async Task<bool> DeleteMicroMarketGoodsDataItemEntity(MicroMarketGoodsDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(_micromarketgoodsdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroMarketGoodsDataItemEntity = {0}", ex.Message));
            }

            return false;
        }
        #endregion
        /// <summary>
        /// Pairs a blob's name with its MD5 checksum text and a flag.
        /// </summary>
        public class BlobFileInfo
        {
            public string BlobName { get; set; }

            public string MD5Checksum { get; set; }

            /// <summary>
            /// Starts true on every new instance, so a caller must set it to false explicitly to
            /// record the other state.
            /// </summary>
            public bool IsNoMoreNeed { get; set; } = true;
        }

        /// <summary>
        /// Event data carrying two byte counts, both long so values above the int range fit. The
        /// only constructor takes no arguments, so the values are assigned through the property
        /// setters.
        /// </summary>
        public class ProgressEventArg : EventArgs
        {
            public long TotalByte { get; set; }

            public long TransferByte { get; set; }

            public ProgressEventArg() { }
        }
    }
}
