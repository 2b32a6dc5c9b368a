/*
 * Reads and writes Azure Table Storage entities for log items, authorization items, license keys
 * and payment items, all through the shared tableServiceClient and the table-name fields of this
 * partial class. Every query method gets a TableClient by name, runs a server-side filter built
 * from a lambda, copies all matching rows into a List, and then returns either the list or one
 * element of it. Every method catches any exception, writes only its message to Trace, and returns
 * null or false, so callers cannot tell a failure from a missing result. Most save methods create
 * their table first and then upsert, and deletes address an entity by its PartitionKey and RowKey
 * alone.
 */
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Linq;
using System.Threading.Tasks;

namespace VelleRio.CloudService.Azure.CloudServices;

public partial class ElleRelCloudServiceManagerV2
{
    /// <summary>
    /// Runs a query with no filter over the log table, so every row is loaded into memory before
    /// one is picked.
    /// </summary>
    public async Task<LogItemEntity> GetLogItemEntity()
    {
        try
        {
            var mdxlist = new List<LogItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_microplatformlogdatatable);
            // The await foreach walks every continuation page of the AsyncPageable, so the list
            // holds the whole result set and not just the first page.
            await foreach (var item in tableClient.QueryAsync<LogItemEntity>())
            {
                mdxlist.Add(item);
            }

            // Table Storage returns rows sorted by PartitionKey and then RowKey, so this is the
            // row with the lowest keys; on an empty table First throws, the catch below handles
            // it, and the caller gets null.
            return mdxlist.First();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLogItemEntity = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// CreateTableIfNotExistsAsync runs before the upsert so that the first write to a fresh
    /// account still succeeds; UpsertEntityAsync inserts a new row or, in its default Merge mode,
    /// merges properties into an existing row with the same keys.
    /// </summary>
    public async Task<bool> SaveLogItemEntity(LogItemEntity entity)
    {
        try
        {
            await tableServiceClient.CreateTableIfNotExistsAsync(_microplatformlogdatatable);
            var table = tableServiceClient.GetTableClient(_microplatformlogdatatable);
            await table.UpsertEntityAsync(entity);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveLogItemEntity =" + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Matches rows in the mdxguid partition whose AllowedUserGuid equals userguid; no match gives
    /// an empty list, while an exception gives null, so callers must check for both.
    /// </summary>
    public async Task<List<LanvoFenAuthorizationItemDataEntity>> GetLanvoFenAuthorizationItemDataEntityByAllowedUser(string mdxguid, string userguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenAuthorizationItemDataEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenauthdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenAuthorizationItemDataEntity>(e => e.PartitionKey == mdxguid && e.AllowedUserGuid == userguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenAuthorizationItemDataEntityByAllowedUser = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Same as the method above except that it filters on AllowUserGuid instead of AllowedUserGuid;
    /// the two property names differ by only two letters.
    /// </summary>
    public async Task<List<LanvoFenAuthorizationItemDataEntity>> GetLanvoFenAuthorizationItemDataEntityByAllowUser(string mdxguid, string userguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenAuthorizationItemDataEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenauthdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenAuthorizationItemDataEntity>(e => e.PartitionKey == mdxguid && e.AllowUserGuid == userguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenAuthorizationItemDataEntityByAllowUser = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Parameter order is allow then allowed: ("A", "U1", "U2") matches only rows with PartitionKey
    /// "A", AllowUserGuid "U1" and AllowedUserGuid "U2".
    /// </summary>
    public async Task<List<LanvoFenAuthorizationItemDataEntity>> GetLanvoFenAuthorizationItemDataEntity(string mdxguid, string allowuserguid, string alloweduserguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenAuthorizationItemDataEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenauthdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenAuthorizationItemDataEntity>(e => e.PartitionKey == mdxguid &&
                                                                                                                           e.AllowedUserGuid == alloweduserguid &&
                                                                                                                           e.AllowUserGuid == allowuserguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroSocialMediaItemDataEntityByUserGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Creates the authorization table if needed and then upserts, so saving an entity with
    /// existing keys updates that row instead of failing.
    /// </summary>
    public async Task<bool> SaveLanvoFenAuthorizationItemDataEntity(LanvoFenAuthorizationItemDataEntity entity)
    {
        try
        {
            await tableServiceClient.CreateTableIfNotExistsAsync(_lanvofenauthdatatable);
            var table = tableServiceClient.GetTableClient(_lanvofenauthdatatable);
            await table.UpsertEntityAsync(entity);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveLanvoFenAuthorizationItemDataEntity =" + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Deletion uses only the entity's two keys, so no other property has to match; a null entity
    /// throws inside the try and the method returns false.
    /// </summary>
    public async Task<bool> DeleteLanvoFenAuthorizationItemDataEntity(LanvoFenAuthorizationItemDataEntity entity)
    {
        try
        {
            var tableClient = tableServiceClient.GetTableClient(_lanvofenauthdatatable);
            await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteLanvoFenAuthorizationItemDataEntity = " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// The license key is matched as the PartitionKey, so when several rows share it, First returns
    /// the one with the lowest RowKey; no match ends in the catch and returns null.
    /// </summary>
    public async Task<MicroPlatformLicenseKeyDataEntity> GetMicroPlatformLicenseKeyDataEntity(string lickey)
    {
        try
        {
            var mdxlist = new List<MicroPlatformLicenseKeyDataEntity>();

            var tableClient = tableServiceClient.GetTableClient(_microplatformlicensekeytable);
            await foreach (var item in tableClient.QueryAsync<MicroPlatformLicenseKeyDataEntity>(e => e.PartitionKey == lickey))
            {
                mdxlist.Add(item);
            }

            return mdxlist.First();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetMicroPlatformLicenseKeyDataEntity = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Upserts into the license key table without creating it first, so the table must already
    /// exist or the call fails and the method returns false.
    /// </summary>
    public async Task<bool> SaveMicroPlatformLicenseKeyDataEntity(MicroPlatformLicenseKeyDataEntity entity)
    {
        try
        {
            var table = tableServiceClient.GetTableClient(_microplatformlicensekeytable);
            await table.UpsertEntityAsync(entity);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveMicroPlatformLicenseKeyDataEntity =" + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Filters only on ToUserGuid with no PartitionKey, so the service evaluates the filter over
    /// every partition of the payment table.
    /// </summary>
    public async Task<List<LanvoFenPaymentItemEntity>> GetLanvoFenPaymentItemEntityByToUserGuid(string userguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.ToUserGuid == userguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByToUserGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// This overload adds the PartitionKey condition, which limits the ToUserGuid match to the
    /// single mdxguid partition.
    /// </summary>
    public async Task<List<LanvoFenPaymentItemEntity>> GetLanvoFenPaymentItemEntityByToUserGuid(string userguid, string mdxguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.ToUserGuid == userguid && e.PartitionKey == mdxguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByToUserGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Like the ToUserGuid query, this filters on FromUserGuid alone and therefore spans all
    /// partitions.
    /// </summary>
    public async Task<List<LanvoFenPaymentItemEntity>> GetLanvoFenPaymentItemEntityByFromUserGuid(string userguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.FromUserGuid == userguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByFromUserGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Returns every payment row in the mdxguid partition, whatever its sender or recipient.
    /// </summary>
    public async Task<List<LanvoFenPaymentItemEntity>> GetLanvoFenPaymentItemEntityByMDXGuid(string mdxguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.PartitionKey == mdxguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByMDXGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// FirstOrDefault gives null when nothing matches, without going through the catch, so null
    /// here means either no match or a storage error.
    /// </summary>
    public async Task<LanvoFenPaymentItemEntity> GetLanvoFenPaymentItemEntityByMDXGuid(string mdxguid, string mdxitemguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.PartitionKey == mdxguid && e.MDXItemGuid == mdxitemguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByMDXGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// The user guid comes first and the partition guid second, the reverse of the two-argument
    /// GetLanvoFenPaymentItemEntityByMDXGuid overload; the result is the lowest-RowKey row sent by
    /// that user in that partition.
    /// </summary>
    public async Task<LanvoFenPaymentItemEntity> GetLanvoFenPaymentItemEntityByMDXGuidAndFromUser(string userguid, string mdxguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.FromUserGuid == userguid && e.PartitionKey == mdxguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByMDXGuid = " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// All three conditions must hold (sender, partition and MDXItemGuid); the first matching row
    /// or null is returned.
    /// </summary>
    public async Task<LanvoFenPaymentItemEntity> GetLanvoFenPaymentItemEntityByMDXItemGuid(string userguid, string mdxguid, string mdxitemguid)
    {
        try
        {
            var mdxlist = new List<LanvoFenPaymentItemEntity>();

            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await foreach (var item in tableClient.QueryAsync<LanvoFenPaymentItemEntity>(e => e.FromUserGuid == userguid && e.PartitionKey == mdxguid && e.MDXItemGuid == mdxitemguid))
            {
                mdxlist.Add(item);
            }

            return mdxlist.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("GetLanvoFenPaymentItemEntityByMDXGuid = " + ex.Message);
        }

        return null;
    }



    /// <summary>
    /// Same create-then-upsert order as the other save methods, applied to the payment table.
    /// </summary>
    public async Task<bool> SaveLanvoFenPaymentItemEntity(LanvoFenPaymentItemEntity entity)
    {
        try
        {
            await tableServiceClient.CreateTableIfNotExistsAsync(_lanvofenpaymentdatatable);
            var table = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await table.UpsertEntityAsync(entity);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("SaveLanvoFenPaymentItemEntity =" + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Removes the payment row identified by the entity's PartitionKey and RowKey and returns true
    /// when DeleteEntityAsync completes without throwing.
    /// </summary>
    public async Task<bool> DeleteLanvoFenPaymentItemEntity(LanvoFenPaymentItemEntity entity)
    {
        try
        {
            var tableClient = tableServiceClient.GetTableClient(_lanvofenpaymentdatatable);
            await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("DeleteLanvoFenPaymentItemEntity = " + ex.Message);
        }

        return false;
    }


}
