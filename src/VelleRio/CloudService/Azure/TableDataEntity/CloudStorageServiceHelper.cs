using Azure;
using Azure.Data.Tables;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// One stored evaluation's history row (row key = the evaluation's CPREvalUID): its recorded
    /// video file and the 2025 result text the result view shows comments from.
    /// </summary>
    public class CPREvalHistoryDataEntity : ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
        public string EvalVideoFile { get; set; }
        public string EvalResult2025 { get; set; }
    }
}

namespace TalmeRix.Helpers
{
    /// <summary>
    /// Reads evaluation history rows from the storage account of ElleRelCloudServiceManagerV2.
    /// </summary>
    public class CloudStorageServiceHelper
    {
        private const string _cprevalhistorytable = "cprevalhistorytable";

        private static readonly Lazy<CloudStorageServiceHelper> instanceHolder = new Lazy<CloudStorageServiceHelper>(() => new CloudStorageServiceHelper());
        public static CloudStorageServiceHelper Instance => instanceHolder.Value;

        /// <summary>The row of this evaluation uid, or null when there is none or the query fails.</summary>
        public async Task<CPREvalHistoryDataEntity> LoadCPREvalHistoryCloud(string uid)
        {
            try
            {
                var table = new TableServiceClient(ElleRelCloudServiceManagerV2.StorageConnectionString).GetTableClient(_cprevalhistorytable);
                await foreach (var item in table.QueryAsync<CPREvalHistoryDataEntity>(e => e.RowKey == uid))
                {
                    return item;
                }
            }
            catch (RequestFailedException)
            {
            }
            return null;
        }
    }

    /// <summary>A scored result as named values: "F" (overall flag), "Depth", "Relax", "Speed", "Hold".</summary>
    public class MisaRenEvalDataResult
    {
        public List<MisaRenEvalDataMessage> Messages { get; set; }
    }

    public class MisaRenEvalDataMessage
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public static class AXICPREvalAlgorithem
    {
        /// <summary>Reads the 2025 result text (JSON) into its named values.</summary>
        public static MisaRenEvalDataResult ProcessCPREvalResult2025(string body)
        {
            return JsonConvert.DeserializeObject<MisaRenEvalDataResult>(body);
        }
    }
}
