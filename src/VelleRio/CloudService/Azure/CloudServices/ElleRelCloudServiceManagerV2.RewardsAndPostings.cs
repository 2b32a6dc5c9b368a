/*
 * Reads and writes three Azure Table Storage tables through the shared tableServiceClient: one
 * holding acquired goods records, one holding per-posting member entries, and one holding spot
 * postings. Each query method builds a LINQ filter and reads every page of results with await
 * foreach, then either collects the entities into a list or counts them. Exceptions thrown inside
 * the try are written to Trace and turned into a sentinel: null for lookups, -1 for counts, false
 * for saves and deletes. Only the save methods create their table. If a table does not exist yet,
 * reads and deletes against it fall into their sentinel until a save has created it.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using System;
using System.Collections.Generic;
using System.Linq;
using VelleRio.CloudService.Azure.TableDataEntity;
using SkiaSharp;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Azure.Search.Documents;
using Azure.Search.Documents.Models;
using System.Text.Json;
using Azure.Storage.Blobs.Models;
using Azure.Search.Documents.Indexes;
using VelleRio.CloudService.Azure.CloudServices;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class ElleRelCloudServiceManagerV2
    {
        /// <summary>
        /// Returns the goods records one user holds at one spot. The PartitionKey test keeps the
        /// query inside the user's partition, and SpotGuid is filtered within it. An empty list
        /// means no match and null means failure, so callers must tell the two apart.
        /// </summary>
        public async Task<List<GoodLuckGoodsRecordItemEntity>?> GetGoodLuckGoodsRecordItemEntity(string userguid,string spotguid)
        {
            // GetTableClient runs before the try, so an exception here, such as a
            // NullReferenceException when tableServiceClient is null, reaches the caller instead
            // of becoming null. Each getter below follows the same pattern.
            TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                List<GoodLuckGoodsRecordItemEntity> retList = new List<GoodLuckGoodsRecordItemEntity>();

                // The lambda is translated into a service-side filter, and nothing is fetched
                // until the loop below enumerates the pageable.
                AsyncPageable<GoodLuckGoodsRecordItemEntity> queryEntityResults = tableClient.QueryAsync<GoodLuckGoodsRecordItemEntity>(f => f.PartitionKey == userguid && f.SpotGuid == spotguid);


                // Enumeration requests each further page from the service as needed, so the whole
                // result set ends up in memory however large it is.
                await foreach (GoodLuckGoodsRecordItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetGoodLuckGoodsRecordItemEntity = {ex.Message}");
            }
            // Reached only after a caught exception, never for an empty result.
            return null;
        }

        /// <summary>
        /// Counts the goods records at one spot across all users. No PartitionKey is given, so the
        /// service scans every partition. For example, three users with two records each at the
        /// spot give 6. A result of 0 means none, and -1 means the query failed.
        /// </summary>
        public async Task<int> GetGoodLuckGoodsRecordItemEntityAtSpotCount(string spotguid)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                int count = 0;


                AsyncPageable<GoodLuckGoodsRecordItemEntity> queryEntityResults = tableClient.QueryAsync<GoodLuckGoodsRecordItemEntity>(f => f.SpotGuid == spotguid);


                // Every matching entity is downloaded only to be counted, so the cost grows with
                // the number of records and pages.
                await foreach (GoodLuckGoodsRecordItemEntity qEntity in queryEntityResults)
                {
                    count++;
                }

                return count;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetGoodLuckGoodsRecordItemEntity = {ex.Message}");
            }
            // Returning -1 separates a failure from a real count of zero, so callers that add or
            // compare counts must check for it first.
            return -1;
        }



        /// <summary>
        /// Counts records tied to one micro document across all partitions, using the same
        /// convention: 0 for none and -1 for failure.
        /// </summary>
        public async Task<int> GetGoodLuckGoodsRecordItemEntityCount(string mdxguid)
        {

            TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                int count = 0;

                AsyncPageable<GoodLuckGoodsRecordItemEntity> queryEntityResults = tableClient.QueryAsync<GoodLuckGoodsRecordItemEntity>(f => f.MicroDocumentGuid == mdxguid);


                await foreach (GoodLuckGoodsRecordItemEntity qEntity in queryEntityResults)
                {
                    count++;
                }

                return count;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetGoodLuckGoodsRecordItemEntity = {ex.Message}");
            }
            return -1;
        }


        /// <summary>
        /// Narrows the count to records whose AccquireDate lies in the window, inclusive at both
        /// ends. For example, with start at midnight of the 1st and end at midnight of the 31st, a
        /// record acquired at noon on the 31st is not counted. Pass the end of the last day to
        /// include it.
        /// </summary>
        public async Task<int> GetGoodLuckGoodsRecordItemEntityCount(string mdxguid,DateTime start,DateTime end)
        {

            TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);
            try
            {
                int count = 0;

                AsyncPageable<GoodLuckGoodsRecordItemEntity> queryEntityResults = tableClient.QueryAsync<GoodLuckGoodsRecordItemEntity>(f => f.MicroDocumentGuid == mdxguid && f.AccquireDate >= start && f.AccquireDate <= end);


                await foreach (GoodLuckGoodsRecordItemEntity qEntity in queryEntityResults)
                {
                    count++;
                }

                return count;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GetGoodLuckGoodsRecordItemEntity = {ex.Message}");
            }
            return -1;
        }




        /// <summary>
        /// Creates the table if it is missing, then upserts the entity. The upsert inserts a new
        /// row, or updates the existing row that has the same PartitionKey and RowKey using the
        /// SDK's default merge mode. Returns false only when an exception was caught.
        /// </summary>
        public async Task<bool> SaveGoodLuckGoodsRecordItemEntity(GoodLuckGoodsRecordItemEntity entity)
        {
            try
            {
                // This is the only call in this part that creates the goods table, and it costs a
                // service round trip on every save.
                await tableServiceClient!.CreateTableIfNotExistsAsync(_goodluckgoodsitemdatatable);
                TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);

                await tableClient.UpsertEntityAsync<GoodLuckGoodsRecordItemEntity>(entity);

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"SaveGoodLuckGoodsRecordItemEntity ={ex.Message}");
            }
            return false;
        }




        /// <summary>
        /// Deletes by PartitionKey and RowKey alone, so the entity passed in only needs those two
        /// keys set. No ETag is passed. Returns false only when an exception was caught.
        /// </summary>
        public async Task<bool> DeleteGoodLuckGoodsRecordItemEntity(GoodLuckGoodsRecordItemEntity entity)
        {
            try
            {


                TableClient tableClient = tableServiceClient!.GetTableClient(_goodluckgoodsitemdatatable);


                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"DeleteGoodLuckGoodsRecordItemEntity = {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Finds one member entry by posting, which is the PartitionKey, and by allowed user. When
        /// several rows match, the first in the service's key order is returned. Null covers both
        /// no match and failure.
        /// </summary>
        public async Task<MicroSpotPostingMemberDataEntity?> GetMicroSpotPostingMemberDataEntityByPostingGuid(string postingguid,string userguid)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);
            try
            {
                List< MicroSpotPostingMemberDataEntity> retList = new List<MicroSpotPostingMemberDataEntity>();


                AsyncPageable<MicroSpotPostingMemberDataEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingMemberDataEntity>(f => f.PartitionKey == postingguid && f.AllowedUserGuid == userguid);


                await foreach (MicroSpotPostingMemberDataEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                // FirstOrDefault gives null for an empty list. All matches are downloaded even
                // though only one is kept.
                return retList.FirstOrDefault();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Same posting and user lookup, further restricted by SpotKind. Every match is returned as
        /// a list rather than the first only.
        /// </summary>
        public async Task<List<MicroSpotPostingMemberDataEntity>?> GetMicroSpotPostingMemberDataEntityByPostingGuidBySpotKind(string postingguid,string userguid, string spotkind)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);
            try
            {
                List<MicroSpotPostingMemberDataEntity> retList = new List<MicroSpotPostingMemberDataEntity>();


                AsyncPageable<MicroSpotPostingMemberDataEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingMemberDataEntity>(f => f.PartitionKey == postingguid && f.SpotKind == spotkind && f.AllowedUserGuid == userguid);


                await foreach (MicroSpotPostingMemberDataEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }
        /// <summary>
        /// This overload drops the user test and returns every member entry of the posting that has
        /// the given SpotKind. It is still a single-partition query.
        /// </summary>
        public async Task<List<MicroSpotPostingMemberDataEntity>?> GetMicroSpotPostingMemberDataEntityByPostingGuidBySpotKind(string postingguid, string spotkind)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);
            try
            {
                List<MicroSpotPostingMemberDataEntity> retList = new List<MicroSpotPostingMemberDataEntity>();


                AsyncPageable<MicroSpotPostingMemberDataEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingMemberDataEntity>(f => f.PartitionKey == postingguid && f.SpotKind == spotkind );


                await foreach (MicroSpotPostingMemberDataEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }


        /// <summary>
        /// Returns the whole partition for one posting, meaning every member entry regardless of
        /// user or kind. The list is empty if the posting has none.
        /// </summary>
        public async Task<List<MicroSpotPostingMemberDataEntity>?> GetMicroSpotPostingMemberDataEntityByPostingGuid(string postingguid)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);
            try
            {
                List<MicroSpotPostingMemberDataEntity> retList = new List<MicroSpotPostingMemberDataEntity>();


                AsyncPageable<MicroSpotPostingMemberDataEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingMemberDataEntity>(f => f.PartitionKey == postingguid );


                await foreach (MicroSpotPostingMemberDataEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }








        /// <summary>
        /// Same create-then-upsert flow as the goods save. The member queries above assume
        /// PartitionKey holds the posting guid, so entities saved here must be keyed that way to be
        /// found.
        /// </summary>
        public async Task<bool> SaveMicroSpotPostingMemberDataEntity(MicroSpotPostingMemberDataEntity entity)
        {
            try
            {
                await tableServiceClient!.CreateTableIfNotExistsAsync(_microspotpostingmembertable);
                TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);

                await tableClient.UpsertEntityAsync<MicroSpotPostingMemberDataEntity>(entity);

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in SaveQNCodeSearchHistoryItemEntity = {ex.Message}");
            }
            return false;
        }




        /// <summary>
        /// Removes one member entry by its two keys. The table is not created here, so this returns
        /// false if it does not exist yet.
        /// </summary>
        public async Task<bool> DeleteMicroSpotPostingMemberDataEntity(MicroSpotPostingMemberDataEntity entity)
        {
            try
            {


                TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingmembertable);


                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in DeleteQNCodeSearchHistoryItemEntity = {ex.Message}");
            }
            return false;
        }




        /// <summary>
        /// Returns active postings of one kind whose RegisterTimeStamp is at or before the given
        /// time. Passing the current time returns every active posting of that kind. Passing now
        /// minus one day keeps only postings registered more than a day ago. Postings with
        /// IsPostingActive false are excluded. No key is filtered, so all partitions are scanned.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>?> GetMicroSpotPostingItemEntityByRecent(string kind, DateTime recent)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingtable);
            try
            {
                List<MicroSpotPostingItemEntity> retList = new List<MicroSpotPostingItemEntity>();


                AsyncPageable<MicroSpotPostingItemEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingItemEntity>(f => f.SpotKind == kind && f.IsPostingActive == true && f.RegisterTimeStamp <= recent);


                await foreach (MicroSpotPostingItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }





        /// <summary>
        /// Selects postings of one kind inside a latitude and longitude box whose bounds are all
        /// inclusive. For example, a box of 35.0 to 35.1 latitude and 139.0 to 139.1 longitude
        /// matches a point at 35.05, 139.1. Each start must not exceed its end, so a box given with
        /// longitudestart above longitudeend matches nothing. The whole table is scanned.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>?> GetMicroSpotPostingItemEntityByGeoCode(string spotkind,double latitudestart, double latitudeend, double longitudestart, double longitudeend)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingtable);
            try
            {
                List<MicroSpotPostingItemEntity> retList = new List<MicroSpotPostingItemEntity>();


                AsyncPageable<MicroSpotPostingItemEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingItemEntity>(f => f.Latitude >= latitudestart && f.Latitude <= latitudeend && f.Longitude >= longitudestart && f.Longitude <= longitudeend && f.SpotKind == spotkind);


                await foreach (MicroSpotPostingItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Same inclusive box query, with the spot kind fixed to "LSpot" instead of taken from the
        /// caller.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>?> GetMicroSpotPostingItemEntityByGeoCode( double latitudestart, double latitudeend, double longitudestart, double longitudeend)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingtable);
            try
            {
                List<MicroSpotPostingItemEntity> retList = new List<MicroSpotPostingItemEntity>();


                AsyncPageable<MicroSpotPostingItemEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingItemEntity>(f => f.Latitude >= latitudestart && f.Latitude <= latitudeend && f.Longitude >= longitudestart && f.Longitude <= longitudeend && f.SpotKind == "LSpot");


                await foreach (MicroSpotPostingItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }









        /// <summary>
        /// Returns every posting in one user's partition, since this table uses the user id as
        /// PartitionKey. The list is empty if the user has none, and null on failure.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>?> GetMicroSpotPostingItemEntityByUserID(string userid)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingtable);
            try
            {
                List<MicroSpotPostingItemEntity> retList = new List<MicroSpotPostingItemEntity>();


                AsyncPageable<MicroSpotPostingItemEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingItemEntity>(f => f.PartitionKey == userid );


                await foreach (MicroSpotPostingItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }




        /// <summary>
        /// Narrows the user's postings to one SpotKind within the same partition, which avoids a
        /// cross-partition scan.
        /// </summary>
        public async Task<List<MicroSpotPostingItemEntity>?> GetMicroSpotPostingItemEntityByUserID(string userid,string kind)
        {
            TableClient tableClient = tableServiceClient!.GetTableClient(_microspotpostingtable);
            try
            {
                List<MicroSpotPostingItemEntity> retList = new List<MicroSpotPostingItemEntity>();


                AsyncPageable<MicroSpotPostingItemEntity> queryEntityResults = tableClient.QueryAsync<MicroSpotPostingItemEntity>(f => f.PartitionKey == userid && f.SpotKind == kind);


                await foreach (MicroSpotPostingItemEntity qEntity in queryEntityResults)
                {
                    retList.Add(qEntity);
                }

                return retList;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in GetQNCodeSearchHistoryItemEntityByUserID = {ex.Message}");
            }
            return null;
        }








    }
}
