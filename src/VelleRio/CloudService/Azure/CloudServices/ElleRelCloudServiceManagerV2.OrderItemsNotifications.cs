/*
 * Reads, writes and deletes entities in four Azure Table Storage tables: marketplace order items,
 * notifications, book gift items and good luck goods reward records. Every getter gets a
 * TableClient from the shared tableServiceClient, runs a QueryAsync, reads all pages into a List
 * and returns it. If the query throws, the getter returns null, so null means failure and an empty
 * list means no match. Save methods create the table if needed and then upsert, and delete methods
 * remove an entity by PartitionKey and RowKey. Both report success as a bool rather than throwing,
 * and tableServiceClient must be assigned before any of these methods is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;
namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// 플랫폼 - KOM Cloud 서비스 관리자
    /// </summary>
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Every method here uses this client and asks it for a TableClient by table name on each
        /// call instead of keeping one client per table. The name constants below are therefore the
        /// only link between a method and its table.
        /// </summary>
        private TableServiceClient tableServiceClient;

        //마이크로스토어 주문 항목 데이터 테이블
        private const string _microstoreorderitemdatatable = "microstoreorderitemdatatable";

        //노티피케이션 데이터 테이블
        private const string _mpnotificationdatatable = "mpnotificationdatatable";

        //도서선물하기 물품 데이터 테이블
        private const string _sellingbookgiftitemdatatable = "sellingbookgiftitemdatatable";

        //GoodLuckGoods 보상레코드 데이터 테이블
        private const string _goodluckgoodsitemdatatable = "goodluckgoodsitemdatatable";

        /// <summary>
        /// 마이크로스토어 주문아이템 데이터 엔터티를 얻어낸다.
        /// GUID 로 얻어낸다.
        /// </summary>
        /// <param name="rowkey">GUID</param>
        /// <returns></returns>
        public async Task<MicroStoreOrderItemDataEntity?> GetMicroStoreOrderItemDataEntity(string rowkey)
        {
            // GetTableClient is outside the try, so an exception here, such as when
            // tableServiceClient is still null, reaches the caller instead of turning into the
            // null result below. Every getter in this part has the same layout.
            TableClient client = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
            try
            {
                List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();
                // QueryAsync is lazy: no request is sent until the await foreach enumerates it,
                // which is why the loop must stay inside the try for request errors to be caught.
                // A filter on RowKey alone cannot target a single partition, so the service scans
                // every partition.
                var filteredDataEntities = client.QueryAsync<MicroStoreOrderItemDataEntity>(e => e.RowKey == rowkey);
                // When the current page runs out, the next iteration fetches the next page.
                // Entities arrive ordered by PartitionKey, then RowKey.
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                // RowKey is unique only within a partition, so several entities can match. Only
                // the first one returned is kept, and FirstOrDefault gives null when none match,
                // which the caller cannot tell apart from a failed query.
                return list.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Any query error ends up here, including a table that does not exist yet because
                // nothing has been saved to it. Only the message is traced, and the exception is
                // swallowed.
                Trace.WriteLine("GetMicroStoreOrderItemDataEntityByOrderGuid = " + ex.Message);
            }
            // Reached only after an exception. A successful query with no match has already
            // returned at the FirstOrDefault line.
            return null;
        }

        /// <summary>
        /// 마이크로스토어 주문아이템 데이터 엔터티를 얻어낸다.
        /// Orderguid 로 얻어낸다.
        /// </summary>
        /// <param name="orderguid">오더 GUID</param>
        /// <returns></returns>
        public async Task<List<MicroStoreOrderItemDataEntity>?> GetMicroStoreOrderItemDataEntityByOrderGuid(string orderguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
            try
            {
                List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();
                // The filter is on PartitionKey, so the query reads one partition and returns
                // every item stored under this order GUID, in RowKey order.
                var filteredDataEntities = client.QueryAsync<MicroStoreOrderItemDataEntity>(e => e.PartitionKey == orderguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                // An order with no stored items gives an empty list, not null.
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetMicroStoreOrderItemDataEntityByOrderGuid = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        ///  주문아이템 데이터 엔터티를 얻어낸다.
        ///  상품등록판매한사용자 GUID 로 얻어낸다.
        /// </summary>
        /// <param name="userguid">사용자 GUID</param>
        /// <returns></returns>
        public async Task<List<MicroStoreOrderItemDataEntity>?> GetMicroStoreOrderItemDataEntityByMerchandiseItemSellerUserGuid(string userguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
            try
            {
                List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();
                // MerchandiseItemSellerUserGuid is an ordinary property, not a key, so the service
                // scans the whole table for it. Results come back page by page as the loop runs,
                // and the list holds every page in memory.
                var filteredDataEntities = client.QueryAsync<MicroStoreOrderItemDataEntity>(e => e.MerchandiseItemSellerUserGuid == userguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetMicroStoreOrderDataEntityByUserGuid = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 주문아이템 데이터 엔터티를 얻어낸다.
        /// 셀링 도서 아이템 GUID 로 얻어낸다.
        /// </summary>
        /// <param name="guid">셀링 도서 아이템 GUID</param>
        /// <returns></returns>
        public async Task<List<MicroStoreOrderItemDataEntity>?> GetMicroStoreOrderItemDataEntityBySellingBookGuid(string guid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
            try
            {
                List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();
                // This lookup scans every partition, like the seller lookup, but matches
                // SellingBookItemGuid. One book item can appear in many orders, so the list can
                // hold items from several order partitions.
                var filteredDataEntities = client.QueryAsync<MicroStoreOrderItemDataEntity>(e => e.SellingBookItemGuid == guid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetMicroStoreOrderDataEntityByUserGuid = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 주문아이템 데이터 엔터티를 얻어낸다.
        /// 구매자(소비자) GUID 로 얻어낸다.
        /// </summary>
        /// <param name="guid">사용자 GUID</param>
        /// <returns></returns>
        public async Task<List<MicroStoreOrderItemDataEntity>?> GetMicroStoreOrderItemDataEntityByBuyerGuid(string guid)
        {
            TableClient client = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
            try
            {
                List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();
                // The buyer lookup also scans every partition. The result mixes items from every
                // order whose items carry this BuyerGuid.
                var filteredDataEntities = client.QueryAsync<MicroStoreOrderItemDataEntity>(e => e.BuyerGuid == guid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetMicroStoreOrderDataEntityByUserGuid = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 주문아이템 데이터 엔터티를 저장한다.
        /// </summary>
        /// <param name="entity">주문아이템 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> SaveMicroStoreOrderItemDataEntity(MicroStoreOrderItemDataEntity entity)
        {

            try
            {
                // Called before every upsert, so the first save against a table that does not
                // exist yet creates it. This call is synchronous and blocks until the service
                // answers, and its response is not used.
                var tableCreated = tableServiceClient.CreateTableIfNotExists(_microstoreorderitemdatatable);

                // UpsertEntityAsync uses its default merge mode. A new PartitionKey/RowKey pair is
                // inserted. For an existing pair, the properties this entity sets are overwritten
                // and the stored properties it does not set are kept.
                await tableServiceClient.GetTableClient(_microstoreorderitemdatatable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveMicroStoreOrderItemDataEntity =" + ex.Message);
            }
            // False covers every failure, from table creation through the upsert, and the cause is
            // visible only in the trace output.
            return false;
        }

        /// <summary>
        /// 주문아이템 데이터 엔터티를 삭제한다.
        /// </summary>
        /// <param name="entity">주문아이템 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> DeleteMicroStoreOrderItemDataEntity(MicroStoreOrderItemDataEntity entity)
        {

            try
            {
                // Only the entity's PartitionKey and RowKey are used. The default ETag deletes
                // without an optimistic concurrency check, so a row changed since it was read is
                // still removed.
                await tableServiceClient.GetTableClient(_microstoreorderitemdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey, default);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeleteMicroStoreOrderItemDataEntity = " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 노티피케이션 데이터 엔터티 전체를 얻어낸다.
        /// </summary>
        /// <returns></returns>
        public async Task<List<NotificationDataItemEntity>?> GetNotificationDataItemEntity()
        {
            TableClient client = tableServiceClient.GetTableClient(_mpnotificationdatatable);
            try
            {
                List<NotificationDataItemEntity> list = new List<NotificationDataItemEntity>();
                // There is no filter, so every notification of every user is loaded into one list.
                var filteredDataEntities = client.QueryAsync<NotificationDataItemEntity>();
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetMicroStoreOrderItemDataEntityByOrderGuid = " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 노티피케이션 데이터 엔터티를 얻어낸다.
        /// 발신사용자 GUID 로 얻어낸다.
        /// </summary>
        /// <param name="fromuserguid">발신사용자 GUID</param>
        /// <returns></returns>
        public async Task<List<NotificationDataItemEntity>?> GetNotificationDataItemEntityByFrom(string fromuserguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_mpnotificationdatatable);
            try
            {
                List<NotificationDataItemEntity> list = new List<NotificationDataItemEntity>();
                // From is not a key, so finding the notifications a user sent needs a full table
                // scan. The overload below filters on PartitionKey instead and reads only that
                // partition.
                var filteredDataEntities = client.QueryAsync<NotificationDataItemEntity>(e => e.From == fromuserguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNotificationDataItemEntityByFrom = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 노티피케이션 데이터 엔터티를 얻어낸다.
        /// UserGuid 로 얻어낸다.
        /// </summary>
        /// <param name="userguid">Partition Key</param>
        /// <returns></returns>
        public async Task<List<NotificationDataItemEntity>?> GetNotificationDataItemEntity(string userguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_mpnotificationdatatable);
            try
            {
                List<NotificationDataItemEntity> list = new List<NotificationDataItemEntity>();
                // The filter is on PartitionKey, so this reads one partition. An unknown GUID
                // gives an empty list, and a missing table gives null through the catch.
                var filteredDataEntities = client.QueryAsync<NotificationDataItemEntity>(e => e.PartitionKey == userguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNotificationDataItemEntity = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 노티피케이션 데이터 엔터티를 저장한다.
        /// </summary>
        /// <param name="entity">노티피케이션 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> SaveNotificationDataItemEntity(NotificationDataItemEntity entity)
        {

            try
            {
                // Same create-then-upsert sequence as the order item save, here against the
                // notification table.
                var tableCreated = tableServiceClient.CreateTableIfNotExists(_mpnotificationdatatable);

                // Merge upsert keyed by the notification's PartitionKey and RowKey. Saving the
                // same keys twice updates one row and does not add a second.
                await tableServiceClient.GetTableClient(_mpnotificationdatatable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveMicroStoreOrderItemDataEntity =" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 노티피케이션 데이터 엔터티를 삭제한다.
        /// </summary>
        /// <param name="entity">노티피케이션 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> DeleteNotificationDataItemEntity(NotificationDataItemEntity entity)
        {

            try
            {
                // Same unconditional, key-only delete as for order items.
                await tableServiceClient.GetTableClient(_mpnotificationdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey, default);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeleteNotificationDataItemEntity = " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 도서선물하기 물품 데이터 엔터티를 얻어낸다.
        /// </summary>
        /// <returns></returns>
        public async Task<List<SellingBookGiftItemDataEntity>?> GetSellingBookGiftItemDataEntity()
        {
            TableClient client = tableServiceClient.GetTableClient(_sellingbookgiftitemdatatable);
            try
            {
                List<SellingBookGiftItemDataEntity> list = new List<SellingBookGiftItemDataEntity>();
                // There is no filter, so the query returns every gift item row in the table.
                var filteredDataEntities = client.QueryAsync<SellingBookGiftItemDataEntity>();
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetSellingBookGiftItemDataEntity = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 도서선물하기 물품 데이터 엔터티를 얻어낸다.
        /// UserGuid 로 얻어낸다.
        /// </summary>
        /// <param name="userguid">Partition Key</param>
        /// <returns></returns>
        public async Task<List<SellingBookGiftItemDataEntity>?> GetSellingBookGiftItemDataEntity(string userguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_sellingbookgiftitemdatatable);
            try
            {
                List<SellingBookGiftItemDataEntity> list = new List<SellingBookGiftItemDataEntity>();
                // The filter is on PartitionKey, so only the rows under this userguid come back.
                var filteredDataEntities = client.QueryAsync<SellingBookGiftItemDataEntity>(e => e.PartitionKey == userguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetSellingBookGiftItemDataEntity = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 도서선물하기 물품 데이터 엔터티를 저장한다.
        /// </summary>
        /// <param name="entity">도서선물하기 물품 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> SaveSellingBookGiftItemDataEntity(SellingBookGiftItemDataEntity entity)
        {

            try
            {
                // Creates the gift item table if needed, then merges the entity in, the same
                // sequence as the other saves.
                var tableCreated = tableServiceClient.CreateTableIfNotExists(_sellingbookgiftitemdatatable);

                await tableServiceClient.GetTableClient(_sellingbookgiftitemdatatable).UpsertEntityAsync(entity);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SaveSellingBookGiftItemDataEntity =" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 도서선물하기 물품 데이터 엔터티를 삭제한다.
        /// </summary>
        /// <param name="entity">도서선물하기 물품 데이터 엔터티</param>
        /// <returns>true or false</returns>
        public async Task<bool> DeleteSellingBookGiftItemDataEntity(SellingBookGiftItemDataEntity entity)
        {

            try
            {
                // Only the keys of the passed entity are used; its other properties play no part
                // in the delete.
                await tableServiceClient.GetTableClient(_sellingbookgiftitemdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey, default);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeleteSellingBookGiftItemDataEntity = " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Good Luck Goods Table 전체 얻기
        /// </summary>
        /// <returns></returns>
        public async Task<List<GoodLuckGoodsRecordItemEntity>?> GetGoodLuckGoodsRecordItemEntity()
        {
            TableClient client = tableServiceClient.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                List<GoodLuckGoodsRecordItemEntity> list = new List<GoodLuckGoodsRecordItemEntity>();
                // There is no filter, so every reward record of every user is read into memory.
                var filteredDataEntities = client.QueryAsync<GoodLuckGoodsRecordItemEntity>();
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetSellingBookGiftItemDataEntity = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 사용자 GUID 한개를 이용한 최근(최근날짜포함해서) 보상레코드 얻기
        /// </summary>
        /// <param name="userguid">사용자 GUID</param>
        /// <param name="lastrecord">마지막 보상확률 기록 날짜</param>
        ///<returns>해당 날짜 이후(포함)의 보상레코드 리스트</returns>
        public async Task<List<GoodLuckGoodsRecordItemEntity>?> GetGoodLuckGoodsRecordItemEntity(string userguid, DateTime lastrecord)
        {
            TableClient client = tableServiceClient.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                List<GoodLuckGoodsRecordItemEntity> list = new List<GoodLuckGoodsRecordItemEntity>();
                // Both conditions go to the service as one filter: the user's partition and
                // AccquireDate on or after lastrecord. The date test is inclusive. For records at
                // t1 < t2 = lastrecord < t3, the records at t2 and t3 are returned and the record
                // at t1 is not.
                var filteredDataEntities = client.QueryAsync<GoodLuckGoodsRecordItemEntity>(e => e.PartitionKey == userguid && e.AccquireDate >= lastrecord);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetGoodLuckGoodsRecordItemEntity = " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 사용자 GUID 한개, Spot GUID 한개를 이용해 기록 날짜 이전(포함)의 보상레코드 얻기
        /// </summary>
        /// <param name="userguid">사용자 GUID</param>
        /// <param name="lastrecord">마지막 보상확률 기록 날짜</param>
        /// <param name="spotguid">보상판정이 완료된 영역을 가지고 있는 SpotGuid</param>
        ///<returns></returns>
        public async Task<List<GoodLuckGoodsRecordItemEntity>?> GetGoodLuckGoodsRecordItemEntity(string userguid, DateTime lastrecord, string spotguid)
        {
            TableClient client = tableServiceClient.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                List<GoodLuckGoodsRecordItemEntity> list = new List<GoodLuckGoodsRecordItemEntity>();
                // The mirror of the previous overload: AccquireDate must be on or before
                // lastrecord, inclusive, and SpotGuid must match as well. A record at exactly
                // lastrecord but for a different spot is left out, because every condition has to
                // hold.
                var filteredDataEntities = client.QueryAsync<GoodLuckGoodsRecordItemEntity>(e => e.PartitionKey == userguid && e.AccquireDate <= lastrecord && e.SpotGuid == spotguid);
                await foreach (var dataEntity in filteredDataEntities)
                {
                    list.Add(dataEntity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetGoodLuckGoodsRecordItemEntity = " + ex.Message);
            }
            // As in the other getters, null here means the query failed, not that no records
            // matched.
            return null;
        }

    }
}
