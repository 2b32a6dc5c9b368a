/*
 * Reads, writes and deletes micro-credit, home-page subscription and home-page records in Azure
 * Table Storage, each group in its own table that this partial class names through a field. Every
 * method takes a table client from the shared tableServiceClient for its table. Readers page
 * through all query results into a list. Savers create the table if needed and then upsert.
 * Deleters remove a row by its keys. Each method reports failure by logging to Trace and returning
 * null or false instead of throwing, so callers must check the return value.
 */
using System;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Linq;
using VelleRio.CloudService.Azure.TableDataEntity;
using Azure.Messaging.WebPubSub.Clients;
using Azure.Core;
using System.Diagnostics;


namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {

        #region MicroCreidit Payment
        /// <summary>
        /// Collects every payment row whose PaymentObjectGuid equals guid, across all pages of the
        /// async query. The filter is on an ordinary property, not a key, so the service checks
        /// rows across the whole table. An empty list means no match, while null means the query
        /// failed.
        /// </summary>
        public async Task<List<MicroCreditPaymentDataItemEntity>> GetMicroCreditPaymentDataItemEntityByPaymentObjectGuid(string guid)
        {
            // This call sits outside the try, so an exception from it reaches the caller instead
            // of being logged. The table is not created here, so reading before any save has
            // created it goes to the catch and returns null.
            var tableclient = tableServiceClient.GetTableClient(_microcreditpaymentdatatable);
            try
            {
                var items = new List<MicroCreditPaymentDataItemEntity>();
                var queryResultsFilter = tableclient.QueryAsync<MicroCreditPaymentDataItemEntity>(filter: e => e.PaymentObjectGuid == guid);
                // The query is lazy, so paging and service errors only surface during this loop,
                // where the catch below handles them.
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("GetMicroCreditPaymentDataItemEntity = " + crydbcategoryhierachycontent.Message);
                return null;
            }
        }

        /// <summary>
        /// Upserting merges into any existing row with the same PartitionKey and RowKey, or inserts
        /// a new one, so saving twice with the same keys updates rather than duplicates. Returns
        /// false on any exception.
        /// </summary>
        public async Task<bool> SaveMicroCreditPaymentDataItemEntity(MicroCreditPaymentDataItemEntity entity)
        {
            try
            {
                // This runs synchronously on every save so the first write to a fresh account has
                // a table to go to, and it does nothing if the table already exists.
                tableServiceClient.CreateTableIfNotExists(_microcreditpaymentdatatable);
                var tableclient = tableServiceClient.GetTableClient(_microcreditpaymentdatatable);
                await tableclient.UpsertEntityAsync(entity);
                return true;

            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("SaveMicroCreditPaymentDataItemEntity =" + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        /// <summary>
        /// Only PartitionKey and RowKey of the passed entity are used, so a bare entity carrying
        /// just those two keys is enough to delete the row. Returns false if the call throws.
        /// </summary>
        public async Task<bool> DeleteMicroCreditPaymentDataItemEntity(MicroCreditPaymentDataItemEntity entity)
        {
            try
            {
                var tableclient = tableServiceClient.GetTableClient(_microcreditpaymentdatatable);
                await tableclient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception crydbcategoryhierachycontent)
            {
                System.Diagnostics.Trace.WriteLine("DeleteMicroCreditPaymentDataItemEntity = " + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        #endregion;

        #region MicroCreditPurchaseItemEntity
        /// <summary>
        /// Returns every purchase row in the partition named by mcdguid. Because the filter is on
        /// PartitionKey, the query stays within one partition. Null signals a failure and an empty
        /// list signals an empty partition.
        /// </summary>
        public async Task<List<MicroCreditPurchaseItemEntity>> GetMicroCreditPurchaseItemEntity(string mcdguid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microcreditpurchasedatatable);
            try
            {
                var items = new List<MicroCreditPurchaseItemEntity>();
                var queryResultsFilter = tableclient.QueryAsync<MicroCreditPurchaseItemEntity>(filter: e => e.PartitionKey == mcdguid);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("GetMicroCreditPaymentDataItemEntity = " + crydbcategoryhierachycontent.Message);
                return null;
            }
        }

        /// <summary>
        /// Same create-then-upsert flow as the payment saver, against the purchase table. Writing
        /// an entity whose keys already exist merges its properties into the stored row.
        /// </summary>
        public async Task<bool> SaveMicroCreditPurchaseItemEntity(MicroCreditPurchaseItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microcreditpurchasedatatable);
                var tableclient = tableServiceClient.GetTableClient(_microcreditpurchasedatatable);
                await tableclient.UpsertEntityAsync(entity);
                return true;

            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("SaveMicroCreditPurchaseItemEntity =" + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the purchase row named by the entity's two keys. Any thrown error becomes a
        /// false return.
        /// </summary>
        public async Task<bool> DeleteMicroCreditPurchaseItemEntity(MicroCreditPurchaseItemEntity entity)
        {
            try
            {
                var tableclient = tableServiceClient.GetTableClient(_microcreditpurchasedatatable);
                await tableclient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception crydbcategoryhierachycontent)
            {
                System.Diagnostics.Trace.WriteLine("DeleteMicroCreditPurchaseItemEntity = " + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        #endregion



        #region Inventory Module based Datatable

        #region MHPUserSubscriptionItemEntity
        /// <summary>
        /// Treats the partition named by userguid as one user's subscription and returns the first
        /// row found. Table Storage returns rows in RowKey order within a partition, so if a
        /// partition holds several rows this returns the one with the lowest RowKey. Null covers
        /// both "none found" and "query failed".
        /// </summary>
        public async Task<MicroMHPSubscriptionItemEntity> GetMicroMHPSubscriptionItemEntity(string userguid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagesubscriptiondatatable);
            try
            {
                var items = new List<MicroMHPSubscriptionItemEntity>();
                // All matching rows are read into the list before FirstOrDefault runs, so every
                // page of the partition is fetched even though only one row is returned.
                var queryResultsFilter = tableclient.QueryAsync<MicroMHPSubscriptionItemEntity>(filter: e => e.PartitionKey == userguid);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items.FirstOrDefault();
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("GetMicroMHPSubscriptionItemEntity = " + crydbcategoryhierachycontent.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up a subscription by its MHPGuid property. The parameter named rowkey is compared
        /// with MHPGuid, not with the entity's RowKey, so the service searches the whole table. The
        /// first match in key order is returned, or null if nothing matches or the query fails.
        /// </summary>
        public async Task<MicroMHPSubscriptionItemEntity> GetMicroMHPSubscriptionItemEntityByMHPGuid(string rowkey)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagesubscriptiondatatable);
            try
            {
                var items = new List<MicroMHPSubscriptionItemEntity>();
                var queryResultsFilter = tableclient.QueryAsync<MicroMHPSubscriptionItemEntity>(filter: e => e.MHPGuid == rowkey);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items.FirstOrDefault();
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("GetMicroMHPSubscriptionItemEntity = " + crydbcategoryhierachycontent.Message);
                return null;
            }
        }


        /// <summary>
        /// Creates the subscription table on demand and upserts the entity. A row with existing
        /// keys has its properties merged. Returns true only when the upsert call completes without
        /// throwing.
        /// </summary>
        public async Task<bool> SaveMicroMHPSubscriptionItemEntity(MicroMHPSubscriptionItemEntity entity)
        {
            try
            {
                tableServiceClient.CreateTableIfNotExists(_microhomepagesubscriptiondatatable);
                var tableclient = tableServiceClient.GetTableClient(_microhomepagesubscriptiondatatable);
                await tableclient.UpsertEntityAsync(entity);
                return true;

            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("SaveMicroMHPSubscriptionItemEntity =" + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the subscription row by its PartitionKey and RowKey. A thrown exception is
        /// logged and turned into false.
        /// </summary>
        public async Task<bool> DeleteMicroMHPSubscriptionItemEntity(MicroMHPSubscriptionItemEntity entity)
        {
            try
            {
                var tableclient = tableServiceClient.GetTableClient(_microhomepagesubscriptiondatatable);
                await tableclient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception crydbcategoryhierachycontent)
            {
                System.Diagnostics.Trace.WriteLine("DeleteMicroMHPSubscriptionItemEntity = " + crydbcategoryhierachycontent.Message);
                return false;
            }
        }
        #endregion

        #region MHPUserSubscriptionPaymentDataItemEntity
        /// <summary>
        /// Returns all payment rows in the partition msdataguid, paging through the full result
        /// set. Callers get null on failure and an empty list when the partition has no rows.
        /// </summary>
        public async Task<List<MicroMHPSubscriptionPaymentDataItemEntity>> GetMicroMHPSubscriptionPaymentDataItemEntity(string msdataguid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagesubpaydatatable);
            try
            {
                var items = new List<MicroMHPSubscriptionPaymentDataItemEntity>();
                var queryResultsFilter = tableclient.QueryAsync<MicroMHPSubscriptionPaymentDataItemEntity>(filter: e => e.PartitionKey == msdataguid);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("GetMicroMHPSubscriptionPaymentDataItemEntity = " + crydbcategoryhierachycontent.Message);
                return null;
            }
        }


        /// <summary>
        /// Ensures the subscription-payment table exists, then upserts the entity, merging into any
        /// row with the same keys.
        /// </summary>
        public async Task<bool> SaveMicroMHPSubscriptionPaymentDataItemEntity(MicroMHPSubscriptionPaymentDataItemEntity entity)
        {
            try
            {

                tableServiceClient.CreateTableIfNotExists(_microhomepagesubpaydatatable);
                var tableclient = tableServiceClient.GetTableClient(_microhomepagesubpaydatatable);
                await tableclient.UpsertEntityAsync(entity);
                return true;

            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine("SaveMicroMHPSubscriptionItemEntity =" + crydbcategoryhierachycontent.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the payment row named by the entity's keys in the subscription-payment table,
        /// returning false if that throws.
        /// </summary>
        public async Task<bool> DeleteMicroMHPSubscriptionPaymentDataItemEntity(MicroMHPSubscriptionPaymentDataItemEntity entity)
        {
            try
            {
                var tableclient = tableServiceClient.GetTableClient(_microhomepagesubpaydatatable);
                await tableclient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception crydbcategoryhierachycontent)
            {
                System.Diagnostics.Trace.WriteLine("DeleteMicroMHPSubscriptionPaymentDataItemEntity = " + crydbcategoryhierachycontent.Message);
                return false;
            }
        }
        #endregion


        #region MicroHomePageDataItem

        /// <summary>
        /// Returns home-page rows whose MicroHomePageCreationTimeStamp is at or after recent. The
        /// bound is inclusive, so a row stamped exactly at recent is included. The filter is not on
        /// a key, so the whole table is scanned.
        /// </summary>
        public async Task<List<MicroHomePageDataItemEntity>> GetMicroHomePageDataItemEntityByReecent(DateTime recent)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                // The lambda is turned into a server-side OData filter, so only matching rows come
                // back over the wire.
                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>(filter: e => e.MicroHomePageCreationTimeStamp >= recent);

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in GetMicroHomePageDataItemEntityByMicroMicroHPCollectionCode = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads the entire home-page table with no filter, following every page into one list.
        /// Memory use and time grow with the table size, and a failure part-way discards the rows
        /// already read and returns null.
        /// </summary>
        public async Task<List<MicroHomePageDataItemEntity>> GetMicroHomePageDataItemEntityList()
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>();

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in GetMicroHomePageDataItemEntityByMicroMicroHPCollectionCode = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns home-page rows inside a latitude/longitude box, with all four bounds inclusive.
        /// For example, with latitude 10 to 20 and longitude 30 to 40, a row at (15, 35) or (20,
        /// 40) matches, but (15, 41) does not. If a start is greater than its end, no row can
        /// satisfy both comparisons and the list comes back empty, so a box crossing the ±180
        /// longitude line yields nothing.
        /// </summary>
        public async Task<List<MicroHomePageDataItemEntity>> GetMicroHomePageDataItemEntityByGeoCode(double latitudestart, double latitudeend, double longitudestart, double longitudeend)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                // All four comparisons are sent to the service as one filter on non-key
                // properties, so the service checks rows across the whole table for each call.
                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>(filter: e => e.Latitude >= latitudestart && e.Latitude <= latitudeend && e.Longitude >= longitudestart && e.Longitude <= longitudeend); ;

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in GetMicroHomePageDataItemEntityByGeoCode = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }
        /// <summary>
        /// Collects every home-page row whose MicroCollectionCode equals guid. The match is an
        /// exact string comparison done by the service on a non-key property.
        /// </summary>
        public async Task<List<MicroHomePageDataItemEntity>> GetMicroHomePageDataItemEntityByMicroMicroHPCollectionCode(string guid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>(filter: e => e.MicroCollectionCode == guid);

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items;
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in GetMicroHomePageDataItemEntityByMicroMicroHPCollectionCode = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns the first home-page row whose MicroDocumentGuid equals guid, in table key order.
        /// Null is returned when there is no match or when the query throws, and callers cannot
        /// tell these two cases apart.
        /// </summary>
        public async Task<MicroHomePageDataItemEntity> GetMicroHomePageDataItemEntityByMicroDocumentGuid(string guid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>(filter: e => e.MicroDocumentGuid == guid);

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items.FirstOrDefault();
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in MicroHomePageDataItemEntity = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads the partition named by userid and returns its first row by RowKey. Rows after the
        /// first are read but dropped, so a user with several home pages gets only the lowest-keyed
        /// one.
        /// </summary>
        public async Task<MicroHomePageDataItemEntity> GetMicroHomePageDataItemEntityByUserID(string userid)
        {
            var tableclient = tableServiceClient.GetTableClient(_microhomepagetable);
            try
            {
                var items = new List<MicroHomePageDataItemEntity>();

                var queryResultsFilter = tableclient.QueryAsync<MicroHomePageDataItemEntity>(filter: e => e.PartitionKey == userid);

                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items.FirstOrDefault();
            }
            catch (Exception crydbcategoryhierachycontent)
            {

                System.Diagnostics.Trace.WriteLine($"Error in MicroHomePageDataItemEntity = {crydbcategoryhierachycontent.Message}");
                return null;
            }
        }
        #endregion


        #endregion

    }
}
