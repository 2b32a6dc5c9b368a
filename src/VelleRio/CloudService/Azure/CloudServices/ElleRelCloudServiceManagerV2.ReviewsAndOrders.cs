/*
 * Reads, writes and deletes Azure Table Storage entities for micro social media items, reviews,
 * shopping baskets, orders and order items, using the tableServiceClient that this partial class
 * shares and one table-name field per entity kind. Reads pass a lambda filter to QueryAsync,
 * stream every result page with await foreach and gather the entities into a List. Writes first
 * make sure the table exists, then merge-upsert. Deletes address a single entity by its
 * PartitionKey and RowKey. Failures are written to Trace and turned into null, false or a partial
 * count instead of being thrown, so callers must check the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace VelleRio.CloudService.Azure.CloudServices;

public partial class ElleRelCloudServiceManagerV2
{
#region MicroSocialMediaItemDataEntity
    /// <summary>
    /// Returns every item stored in one user's partition. An empty list means the query succeeded
    /// but found nothing. Null means the query threw, for example because the table has not been
    /// created yet.
    /// </summary>
    public async Task<List<MicroSocialMediaItemDataEntity>>
    GetMicroSocialMediaItemDataEntityByUserGuid(string userguid)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microsocialmediadatatable);
        try
        {
            List<MicroSocialMediaItemDataEntity> list = new List<MicroSocialMediaItemDataEntity>();

            // Each iteration may trigger a further service request for the next page, so a failure
            // can occur partway through the loop; the catch then discards whatever was already
            // collected.
            await foreach (var msme in
            tableClient.QueryAsync<MicroSocialMediaItemDataEntity>
            (e => e.PartitionKey == userguid))
            {
                list.Add(msme);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Returns true only if the upsert call completed without throwing.
    /// </summary>
    public async Task<bool> SaveMicroSocialMediaItemDataEntity(MicroSocialMediaItemDataEntity entity)
    {
        try
        {
            // This synchronous call runs before every save, so a save works even when nothing has
            // created the table yet. It blocks the calling thread for one round trip.
            tableServiceClient.CreateTableIfNotExists(_microsocialmediadatatable);
            // Merge mode inserts the entity if its PartitionKey and RowKey are new. Otherwise it
            // overwrites only the properties this entity carries and keeps any other stored
            // properties.
            await tableServiceClient.GetTableClient(_microsocialmediadatatable).UpsertEntityAsync(entity, TableUpdateMode.Merge);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveMicroSocialMediaItemDataEntity =" + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Only PartitionKey and RowKey of the given entity are used; its other properties play no part
    /// in the delete.
    /// </summary>
    public async Task<bool> DeleteMicroSocialMediaItemDataEntity(MicroSocialMediaItemDataEntity entity)
    {
        try
        {
            await tableServiceClient.GetTableClient(_microsocialmediadatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteMicroSocialMediaItemDataEntity = " + ex.Message);
        }
        return false;
    }
#endregion MicroSocialMediaItemDataEntity

#region LanvoFenReviewItemDataEntity
    /// <summary>
    /// Same pattern as the social media lookup: entities whose PartitionKey equals the user guid,
    /// an empty list when none match, and null on failure.
    /// </summary>
    public async Task<List<LanvoFenReviewItemDataEntity>>
    GetLanvoFenReviewItemDataEntityByUserGuid(string userguid)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_lanvofenreviewdatatable);
        try
        {
            List<LanvoFenReviewItemDataEntity> list = new List<LanvoFenReviewItemDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<LanvoFenReviewItemDataEntity>
            (e => e.PartitionKey == userguid))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Finds reviews by MicroDocumentGuid, which is a plain property rather than a key, so the
    /// filter is applied across all partitions and not confined to one.
    /// </summary>
    public async Task<List<LanvoFenReviewItemDataEntity>>
    GetLanvoFenReviewItemDataEntity(string mdxguid)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_lanvofenreviewdatatable);
        try
        {
            List<LanvoFenReviewItemDataEntity> list = new List<LanvoFenReviewItemDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<LanvoFenReviewItemDataEntity>
            (e => e.MicroDocumentGuid == mdxguid))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Counts the matching reviews by enumerating each entity of the query, so the cost grows with
    /// the number of matches.
    /// </summary>
    public async Task<int> GetLanvoFenReviewItemDataEntityCount(string mdxguid)
    {
	    TableClient tableClient = tableServiceClient.GetTableClient(_lanvofenreviewdatatable);
	    // Declared outside the try so the catch path can still return it. If the query fails after
	    // three entities have been read, the method returns 3, which callers cannot tell apart
	    // from a true total of 3.
	    int count = 0;
	    try
        {
            await foreach (var p in
            tableClient.QueryAsync<LanvoFenReviewItemDataEntity>
            (e => e.MicroDocumentGuid == mdxguid))
            {
                count++;
            }

            return count;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenReviewItemDataEntityCount = " + ex.Message);
        }
        return count;
    }

    /// <summary>
    /// This overload narrows the user's partition to reviews of one document. It is overloaded by
    /// arity with the single-argument version above.
    /// </summary>
    public async Task<List<LanvoFenReviewItemDataEntity>>
    GetLanvoFenReviewItemDataEntityByUserGuid(string userguid, string mdxguid)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_lanvofenreviewdatatable);
        try
        {
            List<LanvoFenReviewItemDataEntity> list = new List<LanvoFenReviewItemDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<LanvoFenReviewItemDataEntity>
            (e => e.PartitionKey == userguid && e.MicroDocumentGuid == mdxguid))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Combines the partition filter with the document filter. As with the other count, a failure
    /// returns the number of entities counted so far, which is 0 if the first page fails.
    /// </summary>
    public async Task<int> GetLanvoFenReviewItemDataEntityCountByUserGuid(string userguid, string mdxguid)
    {
	    TableClient tableClient = tableServiceClient.GetTableClient(_lanvofenreviewdatatable);
	    int count = 0;
	    try
        {
            await foreach (var mbr in
            tableClient.QueryAsync<LanvoFenReviewItemDataEntity>
            (e => e.PartitionKey == userguid && e.MicroDocumentGuid == mdxguid))
            {
                count++;
            }

            return count;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }
        return count;
    }

    /// <summary>
    /// Creates the review table if needed, then merge-upserts. Returns false if either step throws.
    /// </summary>
    public async Task<bool> SaveLanvoFenReviewItemDataEntity(LanvoFenReviewItemDataEntity entity)
    {
        try
        {
            tableServiceClient.CreateTableIfNotExists(_lanvofenreviewdatatable);
            await tableServiceClient.GetTableClient(_lanvofenreviewdatatable).UpsertEntityAsync(entity, TableUpdateMode.Merge);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveMicroSocialMediaItemDataEntity =" + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Deletes one review by its keys and reports success as true. Any exception is logged and
    /// yields false.
    /// </summary>
    public async Task<bool> DeleteLanvoFenReviewItemDataEntity(LanvoFenReviewItemDataEntity entity)
    {
        try
        {
            await tableServiceClient.GetTableClient(_lanvofenreviewdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteMicroSocialMediaItemDataEntity = " + ex.Message);
        }
        return false;
    }
#endregion LanvoFenReviewItemDataEntity

#region MicroStoreShoppingBasketDataEntity
    /// <summary>
    /// Returns one user's basket entries whose ShoppingBasketKind equals kind exactly. Entries of
    /// other kinds in the same partition are skipped by the service filter.
    /// </summary>
    public async Task<List<MicroStoreShoppingBasketDataEntity>>
    GetMicroStoreShoppingBasketDataEntity(string userguid, string kind)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreshoppingbasketdatatable);
        try
        {
            List<MicroStoreShoppingBasketDataEntity> list = new List<MicroStoreShoppingBasketDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreShoppingBasketDataEntity>
            (e => e.PartitionKey == userguid && e.ShoppingBasketKind == kind))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreMerchandiseDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }


    /// <summary>
    /// Basket writes follow the same ensure-table, then merge-upsert sequence as the other entity
    /// kinds.
    /// </summary>
    public async Task<bool> SaveMicroStoreShoppingBasketDataEntity(MicroStoreShoppingBasketDataEntity entity)
    {
        try
        {
            tableServiceClient.CreateTableIfNotExists(_microstoreshoppingbasketdatatable);
            await tableServiceClient.GetTableClient(_microstoreshoppingbasketdatatable).UpsertEntityAsync(entity, TableUpdateMode.Merge);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveMicroStoreShoppingBasketDataEntity =" + ex.Message);
        }
        return false;
    }

    public async Task<bool> DeleteMicroStoreShoppingBasketDataEntity(MicroStoreShoppingBasketDataEntity entity)
    {
        try
        {
            var result = await tableServiceClient.GetTableClient(_microstoreshoppingbasketdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
            // Logs the HTTP status of the delete response before reporting success. The method
            // returns true whatever status is logged, as long as no exception was thrown.
            System.Diagnostics.Trace.WriteLine($"DeleteMicroStoreShoppingBasketDataEntity = {result.Status}");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteMicroStoreShoppingBasketDataEntity = " + ex.Message);
        }
        return false;
    }
#endregion MicroStoreShoppingBasketDataEntity

#region MicroStoreOrderDataEntity
    /// <summary>
    /// With no filter, this reads every order in every partition into memory, one page at a time,
    /// before returning.
    /// </summary>
    public async Task<List<MicroStoreOrderDataEntity>>
    GetMicroStoreOrderDataEntity()
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreorderdatatable);
        try
        {
            List<MicroStoreOrderDataEntity> list = new List<MicroStoreOrderDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreOrderDataEntity>())
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreOrderDataEntityByRowKey = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Filters on RowKey alone, so matches are searched across all partitions. All matches are
    /// collected first and the first in query order is returned.
    /// </summary>
    public async Task<MicroStoreOrderDataEntity>
    GetMicroStoreOrderDataEntityByRowKey(string rowkey)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreorderdatatable);
        try
        {
            List<MicroStoreOrderDataEntity> list = new List<MicroStoreOrderDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreOrderDataEntity>(e => e.RowKey == rowkey))
            {
                list.Add(mbr);
            }

            // FirstOrDefault yields null when nothing matched, which is the same value returned on
            // failure, so callers cannot tell "not found" from "query failed".
            return list.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreOrderDataEntityByRowKey = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Returns all orders in the user's partition, an empty list if there are none, or null on
    /// failure.
    /// </summary>
    public async Task<List<MicroStoreOrderDataEntity>>
    GetMicroStoreOrderDataEntityByUserGuid(string userguid)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreorderdatatable);
        try
        {
            List<MicroStoreOrderDataEntity> list = new List<MicroStoreOrderDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreOrderDataEntity>
            (e => e.PartitionKey == userguid))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreOrderDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Adds an exact match on PaymentType to the partition filter. For example, with ptype set to a
    /// payment type that no order has, it returns an empty list rather than null.
    /// </summary>
    public async Task<List<MicroStoreOrderDataEntity>>
    GetMicroStoreOrderDataEntityByUserGuid(string userguid, string ptype)
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreorderdatatable);
        try
        {
            List<MicroStoreOrderDataEntity> list = new List<MicroStoreOrderDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreOrderDataEntity>
            (e => e.PartitionKey == userguid && e.PaymentType == ptype))
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreOrderDataEntityByUserGuid = " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Saves an order by merge-upsert. A re-save with fewer properties leaves the missing ones
    /// unchanged in the table.
    /// </summary>
    public async Task<bool> SaveMicroStoreOrderDataEntity(MicroStoreOrderDataEntity entity)
    {
        try
        {
            tableServiceClient.CreateTableIfNotExists(_microstoreorderdatatable);
            await tableServiceClient.GetTableClient(_microstoreorderdatatable).UpsertEntityAsync(entity, TableUpdateMode.Merge);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveMicroStoreOrderDataEntity =" + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Deletes one order by its keys. This call does not create the table, so against a missing
    /// table it takes the failure path and returns false.
    /// </summary>
    public async Task<bool> DeleteMicroStoreOrderDataEntity(MicroStoreOrderDataEntity entity)
    {
        try
        {
            await tableServiceClient.GetTableClient(_microstoreorderdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteMicroStoreOrderDataEntity = " + ex.Message);
        }
        return false;
    }
#endregion MicroStoreOrderDataEntity

#region MicroStoreOrderItemDataEntity
    /// <summary>
    /// Loads every order item from all partitions with no filter. The result is empty if the table
    /// has no rows and null if the query throws.
    /// </summary>
    public async Task<List<MicroStoreOrderItemDataEntity>>
    GetMicroStoreOrderItemDataEntity()
    {
        TableClient tableClient = tableServiceClient.GetTableClient(_microstoreorderitemdatatable);
        try
        {
            List<MicroStoreOrderItemDataEntity> list = new List<MicroStoreOrderItemDataEntity>();

            await foreach (var mbr in
            tableClient.QueryAsync<MicroStoreOrderItemDataEntity>())
            {
                list.Add(mbr);
            }

            return list;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroStoreOrderItemDataEntityByOrderGuid = " + ex.Message);
        }
        return null;
    }
#endregion MicroStoreOrderItemDataEntity
}
