/*
 * Reads, writes and deletes rows in several Azure Table Storage tables (user sign-in records, IM
 * message records, reserved codes, region-code maps, credit-exchange records and a stock data
 * library) through the shared tableServiceClient field, with each table named by a field of this
 * class. Every method works the same way: get a TableClient for its table, run one filter, collect
 * every page of the AsyncPageable into a List, then return the whole list or a single row. Errors
 * are written to Trace and turned into null or false, so callers see failure only as those values.
 * The save methods that call CreateTableIfNotExistsAsync can run against an account where the
 * table does not exist yet.
 */
using Azure.Data.Tables;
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
        #region {ssuserdatatable 簡明用戶資料表}

        /// <summary>
        /// Looks up one sign-in row by the field that kind selects. UserID filters on the UserID
        /// property and MobilePhoneNo on UserPhoneNumberID. CertificationID and any other kind run
        /// no query, so records stays empty and FirstOrDefault gives null, the same result as no
        /// match or an exception.
        /// </summary>
        public async Task<SSSimpleUserSignInItemEntity> GetSSSimpleUserSignInItemEntity(UserDataQueryKind kind, string querystring)
        {
            // GetTableClient sits outside the try, so anything it throws reaches the caller
            // instead of becoming null.
            var tableClient = tableServiceClient.GetTableClient(tableName: _ssuserdatatable);
            try
            {

                var records = new List<SSSimpleUserSignInItemEntity>();

                global::Azure.AsyncPageable<SSSimpleUserSignInItemEntity> queryResult = null;

                switch (kind)
                {
                    case UserDataQueryKind.UserID:
                        queryResult = tableClient.QueryAsync<SSSimpleUserSignInItemEntity>(x => x.UserID == querystring);


                        // Neither filter uses PartitionKey or RowKey, so the service may have to
                        // scan the table. Every page is read before the first row is picked.
                        await foreach (var row in queryResult)
                        {

                            records.Add(row);
                        }
                        break;
                    case UserDataQueryKind.MobilePhoneNo:

                        queryResult = tableClient.QueryAsync<SSSimpleUserSignInItemEntity>(x => x.UserPhoneNumberID == querystring);


                        await foreach (var row in queryResult)
                        {

                            records.Add(row);

                        }
                        break;
                    case UserDataQueryKind.CertificationID:
                        break;
                    default:
                        break;
                }

                // If several rows share the value, the first one in the service's return order
                // wins.
                return records.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message ?? "");
            }
            return null;
        }

        #endregion

        #region 微平台IM 訊息
        /// <summary>
        /// 微平台IM 儲存消息訊息
        /// </summary>
        public async Task<bool> SaveMicroContentsIMRecordDataItemEntity(MicroContentsIMRecordDataItemEntity entity)
        {
            // UpsertEntityAsync inserts the row or, in its default Merge mode, merges it into an
            // existing row with the same PartitionKey and RowKey. This save does not create the
            // table first, unlike the region-map, credit and stock saves.
            try
            {
                await tableServiceClient.GetTableClient(tableName: _microplatformimrecordtable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveMicroContentsIMRecordDataItemEntity =" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// 微平台IM 靠用戶 ID 
        /// </summary>
        public async Task<List<MicroContentsIMRecordDataItemEntity>> GetMicroContentsIMRecordDataItemEntity(string userid, string kind)
        {
            // Returns every row whose OwnerUserID and Kind both match. No match gives an empty
            // list and an exception gives null, so callers can tell the two apart.
            try
            {
                var tableClient = tableServiceClient.GetTableClient(tableName: _microplatformimrecordtable);
                var records = new List<MicroContentsIMRecordDataItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroContentsIMRecordDataItemEntity>(x => x.OwnerUserID == userid && x.Kind == kind);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records;
            }
            catch (Exception ex)
            {

                Trace.WriteLine("GetMicroContentsIMRecordDataItemEntity = " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Filters on PartitionKey, so this overload assumes the user id is stored as the partition
        /// key and reads only that partition. An empty list means no rows, and null means the query
        /// failed.
        /// </summary>
        public async Task<List<MicroContentsIMRecordDataItemEntity>> GetMicroContentsIMRecordDataItemEntity(string userid)
        {
            try
            {
                var tableClient = tableServiceClient.GetTableClient(tableName: _microplatformimrecordtable);
                var records = new List<MicroContentsIMRecordDataItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroContentsIMRecordDataItemEntity>(x => x.PartitionKey == userid);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records;
            }
            catch (Exception ex)
            {

                Trace.WriteLine("GetMicroContentsIMRecordDataItemEntity = " + ex.Message);
                return null;
            }

        }
        #endregion

        #region 保留微密碼區間

        public async Task<ReservedMicroCodeItemEntity> GetReservedMicroCodeItemEntity(string code)
        {
            // The TableClient is created before the try, so failures there are not caught.
            var tableClient = tableServiceClient.GetTableClient(tableName: _reservedmicrocodetable);
            try
            {
                var records = new List<ReservedMicroCodeItemEntity>();
                var queryResult = tableClient.QueryAsync<ReservedMicroCodeItemEntity>(x => x.PartitionKey == code);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                // First throws InvalidOperationException on an empty list. The catch below turns
                // that into null, so a missing code and a failed query look the same to the
                // caller.
                return records.First();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCodeRegionMapItemEntityByRegionA = " + exA.Message);

            }
            return null;
        }
        #endregion


        #region 微密碼區間

        /// <summary>
        /// Finds the map row whose Region property equals region. This is not a key filter, so when
        /// several rows match, the first one returned is used. No match and errors both give null
        /// through the catch.
        /// </summary>
        public async Task<MicroCodeRegionMapItemEntity> GetMicroCodeRegionMapItemEntityByRegion(string region)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _microcoderegionmaptable);
            try
            {
                var records = new List<MicroCodeRegionMapItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroCodeRegionMapItemEntity>(x => x.Region == region);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records.First();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCodeRegionMapItemEntityByRegionA = " + exA.Message);

            }
            return null;

        }

        /// <summary>
        /// Same as the region lookup but filters on City. With two rows for one city, only the
        /// first one returned comes back.
        /// </summary>
        public async Task<MicroCodeRegionMapItemEntity> GetMicroCodeRegionMapItemEntityByCity(string city)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _microcoderegionmaptable);
            try
            {
                var records = new List<MicroCodeRegionMapItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroCodeRegionMapItemEntity>(x => x.City == city);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records.First();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCodeRegionMapItemEntityByRegionA = " + exA.Message);

            }
            return null;

        }



        public async Task<bool> SaveMicroCodeRegionMapItemEntity(MicroCodeRegionMapItemEntity entity)
        {
            try
            {

                // Creating the table first lets the first save succeed on a fresh account, at the
                // cost of one more service call on every save.
                await tableServiceClient.CreateTableIfNotExistsAsync(tableName: _microcoderegionmaptable);
                await tableServiceClient.GetTableClient(tableName: _microcoderegionmaptable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveMicroCodeRegionMapItemEntity =" + ex.Message);
            }
            return false;
        }

        #endregion


        #region 微服務點數

        /// <summary>
        /// Runs with no filter, so the whole table is read into memory only to return its first
        /// row. That row comes first in PartitionKey-then-RowKey order, not by date or any other
        /// field. An empty table gives null, because First throws and the exception is caught.
        /// </summary>
        public async Task<MicroCreditExchangeItemEntity> GetMicroCreditExchangeItemEntity()
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _microcreditexchangetable);
            try
            {
                var records = new List<MicroCreditExchangeItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroCreditExchangeItemEntity>();
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records.First();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCreditExchangeItemEntityByUserGuid = " + exA.Message);

            }
            return null;

        }

        /// <summary>
        /// Reads one partition, the one whose PartitionKey equals guid. It returns all of its rows,
        /// an empty list if there are none, or null on error.
        /// </summary>
        public async Task<List<MicroCreditExchangeItemEntity>> GetMicroCreditExchangeItemEntityByUserGuid(string guid)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _microcreditexchangetable);
            try
            {
                var records = new List<MicroCreditExchangeItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroCreditExchangeItemEntity>(x => x.PartitionKey == guid);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records;
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCreditExchangeItemEntityByUserGuid = " + exA.Message);

            }
            return null;

        }


        /// <summary>
        /// Keeps rows with RegisterDate on or after date and returns the first one in the service's
        /// key order. That is not necessarily the one with the earliest RegisterDate. For example,
        /// rows dated the 5th (RowKey "b") and the 3rd (RowKey "c") with date set to the 1st return
        /// the 5th.
        /// </summary>
        public async Task<MicroCreditExchangeItemEntity> GetMicroCreditExchangeItemEntity(DateTime date)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _microcreditexchangetable);
            try
            {
                var records = new List<MicroCreditExchangeItemEntity>();
                var queryResult = tableClient.QueryAsync<MicroCreditExchangeItemEntity>(x => x.RegisterDate >= date);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }

                return records.First();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetMicroCreditExchangeItemEntityByUserGuid = " + exA.Message);

            }
            return null;

        }


        /// <summary>
        /// Creates the table if needed, then upserts (merge by default) on the entity's
        /// PartitionKey and RowKey, so saving twice with the same keys updates one row instead of
        /// adding a second.
        /// </summary>
        public async Task<bool> SaveMicroCreditExchangeItemEntity(MicroCreditExchangeItemEntity entity)
        {
            try
            {
                await tableServiceClient.CreateTableIfNotExistsAsync(tableName: _microcreditexchangetable);
                await tableServiceClient.GetTableClient(tableName: _microcreditexchangetable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveMicroCreditExchangeItemEntity =" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Deletes from the credit-exchange table using only the entity's PartitionKey and RowKey,
        /// with no ETag passed, so the delete does not depend on the entity's other property
        /// values. An exception gives false.
        /// </summary>
        public async Task<bool> DeleteLanvoFenAuthorizationItemDataEntity(MicroCreditExchangeItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(tableName: _microcreditexchangetable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeleteLanvoFenAuthorizationItemDataEntity = " + ex.Message);
            }
            return false;
        }
        #endregion

        #region 國際貨幣數據庫

        /// <summary>
        /// Returns every row in the stock table with no filter, reading all pages into one list.
        /// This can be large. It gives null on error.
        /// </summary>
        public async Task<List<StockDataLibraryItemEntity>> GetStockDataLibraryItemEntity()
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _stockdatalibrarytable);
            try
            {
                var records = new List<StockDataLibraryItemEntity>();
                var queryResult = tableClient.QueryAsync<StockDataLibraryItemEntity>();
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }
                return records;
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetStockDataLibraryItemEntity = " + exA.Message);

            }
            return null;

        }
        /// <summary>
        /// Returns the rows in the partition whose key equals userguid, or an empty list if there
        /// are none.
        /// </summary>
        public async Task<List<StockDataLibraryItemEntity>> GetStockDataLibraryItemEntityByUserGuid(string userguid)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _stockdatalibrarytable);
            try
            {
                var records = new List<StockDataLibraryItemEntity>();
                var queryResult = tableClient.QueryAsync<StockDataLibraryItemEntity>(x => x.PartitionKey == userguid);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }
                return records;
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetStockDataLibraryItemEntityByUserGuid = " + exA.Message);

            }
            return null;

        }

        /// <summary>
        /// Filters on RowKey alone, so the query crosses all partitions. FirstOrDefault means no
        /// match gives null without an exception. If the same RowKey appears in two partitions, the
        /// first one returned wins.
        /// </summary>
        public async Task<StockDataLibraryItemEntity> GetStockDataLibraryItemEntityByRowkey(string rowkey)
        {
            var tableClient = tableServiceClient.GetTableClient(tableName: _stockdatalibrarytable);
            try
            {
                var records = new List<StockDataLibraryItemEntity>();
                var queryResult = tableClient.QueryAsync<StockDataLibraryItemEntity>(e => e.RowKey == rowkey);
                await foreach (var row in queryResult)
                {
                    records.Add(row);
                }
                return records.FirstOrDefault();
            }
            catch (Exception exA)
            {

                Trace.WriteLine("GetStockDataLibraryItemEntityByUserGuid = " + exA.Message);

            }
            return null;

        }

        /// <summary>
        /// Creates the table if needed, then upserts the entity under its PartitionKey and RowKey,
        /// merging into an existing row with those keys.
        /// </summary>
        public async Task<bool> SaveStockDataLibraryItemEntity(StockDataLibraryItemEntity entity)
        {
            try
            {
                await tableServiceClient.CreateTableIfNotExistsAsync(tableName: _stockdatalibrarytable);
                await tableServiceClient.GetTableClient(tableName: _stockdatalibrarytable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveStockDataLibraryItemEntity =" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Removes the row identified by the entity's PartitionKey and RowKey. It returns true when
        /// the call completes and false after logging any exception.
        /// </summary>
        public async Task<bool> DeleteStockDataLibraryItemEntity(StockDataLibraryItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(tableName: _stockdatalibrarytable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeleteStockDataLibraryItemEntity = " + ex.Message);
            }
            return false;
        }
        #endregion





    }
}
