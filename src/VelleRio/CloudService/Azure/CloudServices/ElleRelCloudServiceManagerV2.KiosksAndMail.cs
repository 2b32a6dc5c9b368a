/*
 * Reads, upserts and deletes rows in three Azure Table Storage tables: a kiosk collection, a
 * search history list and a mail store, each named by a field of the partial class and reached
 * through the shared tableServiceClient. Every getter builds a TableClient, runs a filtered
 * QueryAsync, drains all pages into a list and returns the list or its first element. If anything
 * in the query throws, the getter writes the message to Trace and returns null, so callers must
 * tell null (failure) apart from an empty list or a missing row. Saves create the table if needed
 * and then merge-upsert; deletes remove by PartitionKey and RowKey. Saves and deletes report
 * failure as false and never rethrow.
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
        #region "SMARTKioskCollectionList"

        /// <summary>
        /// Finds the kiosk row for one platform and device UID pair. Neither property is a key, so
        /// the service scans the table. If several rows match, the one returned first wins; the
        /// service returns rows in PartitionKey then RowKey order. Returns null both when nothing
        /// matches and when the query fails.
        /// </summary>
        public async Task<SMARTKioskItemEntity> GetSMARTKioskItemEntityByDeviceUID(string platform, string duid)
        {
            // Building the client does not contact the service, which is why it can sit outside
            // the try. A missing table only surfaces during enumeration below, where the catch
            // turns it into null.
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _smartkioskcollectiontable
                );

            try
            {
                List<SMARTKioskItemEntity> items = new List<SMARTKioskItemEntity>();

                // The lambda is translated into an OData filter and run on the service, not in
                // memory. Results arrive in pages that the await foreach fetches one after
                // another, so the whole result set is loaded before the method returns.
                var queryResultsFilter = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.MachinePlatform == platform && e.DeviceUID == duid);
                await foreach (SMARTKioskItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                // FirstOrDefault gives null on zero matches. For example, two rows with
                // PartitionKey "a" and "b" would both be read, and the "a" row is returned.
                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // The exception is swallowed here and control falls through to return null.
                Trace.WriteLine(string.Format("Error in GetSMARTKioskItemEntity = {0}", ex.Message));
            }

            return null;
        }
                
        /// <summary>
        /// Returns every kiosk whose KioskAdminID equals ownerid. An owner with no kiosks gets an
        /// empty list; only a failed query gives null.
        /// </summary>
        public async Task<List<SMARTKioskItemEntity>> GetSMARTKioskItemEntityList(string ownerid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _smartkioskcollectiontable
                );

            try
            {
                List<SMARTKioskItemEntity> items = new List<SMARTKioskItemEntity>();

                // KioskAdminID is an ordinary property, so this filter scans every partition of
                // the table.
                var queryResultsFilter = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.KioskAdminID == ownerid);
                await foreach (SMARTKioskItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetSMARTKioskItemEntity = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Uses the same RowKey-only filter as GetSMARTKioskItemEntityByRowKey, so the two methods
        /// return the same row for the same string.
        /// </summary>
        public async Task<SMARTKioskItemEntity> GetSMARTKioskItemEntityByMachineID(string machineid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _smartkioskcollectiontable
                );

            try
            {
                List<SMARTKioskItemEntity> items = new List<SMARTKioskItemEntity>();

                // Without a PartitionKey the query covers all partitions. If the same RowKey
                // exists under two partitions, only the first in PartitionKey order is returned.
                var queryResultsFilter = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.RowKey == machineid);
                await foreach (SMARTKioskItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetSMARTKioskItemEntity = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Looks a kiosk up by its UKey property. The lookup is a table scan, and the first match
        /// wins when the value is not unique.
        /// </summary>
        public async Task<SMARTKioskItemEntity> GetSMARTKioskItemEntityByUKey(string ukey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _smartkioskcollectiontable
                );

            try
            {
                List<SMARTKioskItemEntity> items = new List<SMARTKioskItemEntity>();

                var queryResultsFilter = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.UKey == ukey);
                await foreach (SMARTKioskItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetSMARTKioskItemEntity = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Filters on RowKey alone, with the same first-match and null-on-failure rules as the
        /// lookups above.
        /// </summary>
        public async Task<SMARTKioskItemEntity> GetSMARTKioskItemEntityByRowKey(string rowkey)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _smartkioskcollectiontable
                );

            try
            {
                List<SMARTKioskItemEntity> items = new List<SMARTKioskItemEntity>();

                var queryResultsFilter = tableClient.QueryAsync<SMARTKioskItemEntity>(e => e.RowKey == rowkey);
                await foreach (SMARTKioskItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }
                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in GetSMARTKioskItemEntityByRowKey = {0}", ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Inserts the kiosk row or merges it into an existing row with the same PartitionKey and
        /// RowKey. Returns true once the service accepts the write and false on any exception,
        /// including a null entity.
        /// </summary>
        public async Task<bool> SaveSMARTKioskItemEntity(SMARTKioskItemEntity entity)
        {
            try
            {
                // This synchronous call sends a request to the service on every save before the
                // upsert. Without it, the first save against a missing table would fail.
                tableServiceClient.CreateTableIfNotExists(
                    tableName: _smartkioskcollectiontable
                    );

                // Merge mode keeps stored properties that the entity does not carry. For example,
                // a stored row with A=1 and B=2, upserted with an entity holding only B=5, becomes
                // A=1 and B=5; with no stored row, a new row with B=5 is inserted.
                await tableServiceClient.GetTableClient(
                    tableName: _smartkioskcollectiontable
                    ).UpsertEntityAsync(
                        entity: entity,
                        mode: TableUpdateMode.Merge
                        );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveSMARTKioskItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes by the entity's two keys only; its other properties are ignored. The table is
        /// not created here, so a missing table throws and yields false.
        /// </summary>
        public async Task<bool> DeleteSMARTKioskItemEntity(SMARTKioskItemEntity entity)
        {
            try
            {
                // No ETag is passed, so the delete does not depend on the row being unchanged
                // since it was read.
                await tableServiceClient.GetTableClient(
                    tableName: _smartkioskcollectiontable
                    ).DeleteEntityAsync(
                       entity.PartitionKey, entity.RowKey
                       );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteSMARTKioskItemEntity = {0}", ex.Message));
            }

            return false;
        }

        #endregion

        #region "QNCodeSearchHistoryList"

        /// <summary>
        /// The user id is matched against PartitionKey, so this query stays within one partition
        /// and returns all of that user's history rows. An empty list means no history; null means
        /// the query threw.
        /// </summary>
        public async Task<List<QNCodeSearchHistoryItemEntity>> GetQNCodeSearchHistoryItemEntityByUserID(string userid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _microqncodeseachhistorytable
                );

            try
            {
                List<QNCodeSearchHistoryItemEntity> items = new List<QNCodeSearchHistoryItemEntity>();

                var queryResultsFilter = tableClient.QueryAsync<QNCodeSearchHistoryItemEntity>(e => e.PartitionKey == userid);
                await foreach (QNCodeSearchHistoryItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetQNCodeSearchHistoryItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same create-then-merge-upsert flow as SaveSMARTKioskItemEntity, aimed at the search
        /// history table.
        /// </summary>
        public async Task<bool> SaveQNCodeSearchHistoryItemEntity(QNCodeSearchHistoryItemEntity entity)
        {
            try
            {
                // Needed so that a user's first history entry can be written when the table does
                // not exist yet.
                tableServiceClient.CreateTableIfNotExists(
                    tableName: _microqncodeseachhistorytable
                    );

                await tableServiceClient.GetTableClient(
                    tableName: _microqncodeseachhistorytable
                    ).UpsertEntityAsync(
                        entity: entity,
                        mode: TableUpdateMode.Merge
                        );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveQNCodeSearchHistoryItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Removes one history row by PartitionKey (the user id used by the getter above) and
        /// RowKey. Returns false if the call throws.
        /// </summary>
        public async Task<bool> DeleteQNCodeSearchHistoryItemEntity(QNCodeSearchHistoryItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(
                    tableName: _microqncodeseachhistorytable
                    ).DeleteEntityAsync(
                       entity.PartitionKey, entity.RowKey
                       );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteQNCodeSearchHistoryItemEntity = {0}", ex.Message));
            }

            return false;
        }

        #endregion

        #region "Micro Mail"

        /// <summary>
        /// Returns all mail addressed to one receiver across all partitions. ReceiverUserGuid is
        /// not a key, so the service scans the table.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityByReceiverUserGuid(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                // Every matching row is buffered, so the result grows with the receiver's whole
                // mailbox.
                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.ReceiverUserGuid == userguid);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Narrows the receiver's mail to rows whose Result equals the given string. The comparison
        /// is exact string equality done by the service.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityByReceiverUserGuidAndResult(string userguid, string result)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                // Both conditions must hold; the service applies them together as one scan.
                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.ReceiverUserGuid == userguid && e.Result == result);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same as the Result variant, but matches on the Status property instead.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityByReceiverUserGuidAndStatus(string userguid, string status)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.ReceiverUserGuid == userguid && e.Status == status);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// This overload adds mailgroupid as the PartitionKey, so the query reads a single
        /// partition instead of the whole table.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityByReceiverUserGuid(string userguid, string mailgroupid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                // A mismatched group id gives an empty list, not null.
                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.ReceiverUserGuid == userguid && e.PartitionKey == mailgroupid);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Mirrors the receiver lookup but matches on SenderUserGuid, returning every message the
        /// user sent across all groups.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityBySenderUserGuid(string userguid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.SenderUserGuid == userguid);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sender lookup restricted to one mail group partition.
        /// </summary>
        public async Task<List<MicroMailDataItemEntity>> GetMicroMailDataItemEntityBySenderUserGuid(string userguid, string mailgroupid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(
                tableName: _micromailtable
                );

            try
            {
                List<MicroMailDataItemEntity> items = new List<MicroMailDataItemEntity>();

                // PartitionKey equality lets the service read a single partition instead of
                // scanning the table.
                var queryResultsFilter = tableClient.QueryAsync<MicroMailDataItemEntity>(e => e.SenderUserGuid == userguid && e.PartitionKey == mailgroupid);
                await foreach (MicroMailDataItemEntity item in queryResultsFilter)
                {
                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetMicroMailDataItemEntityByUserID = {0}" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Writes a mail row with the same create-table, merge-upsert and true/false contract as
        /// the other saves. Re-saving a message with its existing keys updates it in place rather
        /// than duplicating it.
        /// </summary>
        public async Task<bool> SaveMicroMailDataItemEntity(MicroMailDataItemEntity entity)
        {
            try
            {
                // Ensures the mail table exists before the first message is written.
                tableServiceClient.CreateTableIfNotExists(
                    tableName: _micromailtable
                    );

                // Rows are identified by the entity's PartitionKey (the mail group id, going by
                // the getters) and RowKey, so both must be set before the call.
                await tableServiceClient.GetTableClient(
                    tableName: _micromailtable
                    ).UpsertEntityAsync(
                        entity: entity,
                        mode: TableUpdateMode.Merge
                        );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in SaveMicroMailDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Deletes a single mail row by its keys. Returns false if the service call or the key
        /// access throws.
        /// </summary>
        public async Task<bool> DeleteMicroMailDataItemEntity(MicroMailDataItemEntity entity)
        {
            try
            {
                await tableServiceClient.GetTableClient(
                    tableName: _micromailtable
                    ).DeleteEntityAsync(
                       entity.PartitionKey, entity.RowKey
                       );

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in DeleteMicroMailDataItemEntity = {0}", ex.Message));
            }

            return false;
        }

        #endregion

    }

}
