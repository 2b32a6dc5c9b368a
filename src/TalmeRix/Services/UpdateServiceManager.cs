using DravaRen.Helpers;

namespace TalmeRix.Services
{
    /// <summary>
    /// Looks for a newer app version in the platform settings (PlatformConfig.json, read through
    /// PlatformDataHelper) and tells its listeners through CanUpdateArrived.
    /// </summary>
    public class UpdateServiceManager
    {
        private static readonly Lazy<UpdateServiceManager> instanceHolder = new Lazy<UpdateServiceManager>(() => new UpdateServiceManager());
        public static UpdateServiceManager Instance => instanceHolder.Value;

        public event EventHandler CanUpdateArrived;

        public bool CanUpdate { get; private set; }

        /// <summary>
        /// The version named in the settings for this platform; null where none is named.
        /// </summary>
        public string VersionString { get; private set; }

        public async Task ExecuteAsync()
        {
            await PlatformDataHelper.Instance.GetPlatformData();
            VersionString = PlatformDataHelper.Instance.GetVerion();
            CanUpdate = Version.TryParse(VersionString, out Version latest) && latest > AppInfo.Current.Version;
            CanUpdateArrived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Installing a package is the work of the platform head (Android's package installer);
        /// this build has none, so it reports the version it would install.
        /// </summary>
        public void UpdateApk()
        {
            Console.WriteLine($"[update] install version {VersionString}");
        }
    }
}
