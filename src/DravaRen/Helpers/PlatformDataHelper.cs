/*
 * Serves platform settings from a JSON configuration file named PlatformConfig.json, stored in the
 * platformdata container, through one process-wide instance. GetPlatformData downloads and parses
 * the file on first use and caches the resulting DataItem in _data. Every getter reads only that
 * cache and returns null until GetPlatformData has produced data, so it must be awaited before
 * them.
 */
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using System.Diagnostics;

namespace DravaRen.Helpers
{
    /// <summary>
    /// 플랫폼 설정 데이터 Helper
    /// </summary>
    public class PlatformDataHelper
    {
        const string platformdatablobstorage = "platformdata";
        DataItem _data;

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the single instance on first access
        /// to Instance.
        /// </summary>
        private static readonly Lazy<PlatformDataHelper> instanceHolder = new Lazy<PlatformDataHelper>(() => new PlatformDataHelper());

        PlatformDataHelper() { }

        public static PlatformDataHelper Instance
        {
            get { return instanceHolder.Value; }
        }

        private DataItem GetContentsJsonData(string jsonstr)
        {
            // A null or empty download yields null without attempting to parse.
            if (!string.IsNullOrEmpty(jsonstr))
            {
                Trace.WriteLine($"jsonstr length = {jsonstr.Length}");
                DataItem data = JSONDataController.LoadDataFromJSON(jsonstr);
                return data;
            }
            return null;
        }

        public async Task<DataItem> GetDataItemFromCS()
        {
            string strjson = await ElleRelCloudServiceManagerV2.Instance.DownloadToStringFromContainerAsync("PlatformConfig.json", platformdatablobstorage, null);
            return GetContentsJsonData(strjson);
        }

        public async Task<DataItem> GetPlatformData()
        {
            // If loading produced null, _data stays null and the next call downloads again.
            if (_data == null)
            {
                _data = await GetDataItemFromCS();
            }
            return _data;
        }

        public string GetNiceMID()
        {
            if (_data != null)
            {
                // The as-cast yields null when the stored value is not a string.
                return _data.Properties.Get("NicePay.MID") as string;
            }
            return null;
        }

        public string GetNiceKey()
        {
            if (_data != null)
            {
                return _data.Properties.Get("NicePay.Key") as string;
            }
            return null;
        }

        /// <summary>
        /// Picks the version key by runtime platform. Only Android and iOS are matched; any other
        /// platform gets null.
        /// </summary>
        public string GetVerion()
        {
            if (_data != null)
            {
                if (Microsoft.Maui.Controls.Device.RuntimePlatform == "Android")
                {
                    return _data.Properties.Get("Ver.Android") as string;
                }

                if (Microsoft.Maui.Controls.Device.RuntimePlatform == "iOS")
                {
                    return _data.Properties.Get("Ver.iOS") as string;
                }
            }
            return null;
        }

        public string GetShippingAPIKey()
        {
            if (_data != null)
            {
                return _data.Properties.Get("ShippingAPIKey") as string;
            }
            return null;
        }
    }
}
