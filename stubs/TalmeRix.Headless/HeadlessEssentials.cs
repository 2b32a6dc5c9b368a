// Stand-in for the MAUI Essentials platform parts that a phone gives the app. On plain net10.0 they
// throw NotImplementedInReferenceAssemblyException until a platform sets them; their setters are
// internal, so the host sets them by reflection. MainThread has no setter: its two platform members
// are patched to this host's UI thread. Permissions have no setter either: a check or a request answers
// Granted, as on a phone whose user granted them.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace TalmeRix.Headless;

public static class HeadlessEssentials
{
    internal static HeadlessDispatcher? Dispatcher;

    public static void Install(HeadlessDispatcher dispatcher, string dataDirectory)
    {
        Dispatcher = dispatcher;
        Directory.CreateDirectory(dataDirectory);
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataDirectory));
        Set(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(dataDirectory, "preferences.json")));
        Set(typeof(SecureStorage), "SetDefault", new HostSecureStorage());
        Set(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay());
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(TextToSpeech), "SetDefault", new HostTextToSpeech());

        Harmony harmony = new("TalmeRix.Headless");
        harmony.Patch(AccessTools.PropertyGetter(typeof(MainThread), "PlatformIsMainThread"),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(IsMainThreadPrefix)));
        harmony.Patch(AccessTools.Method(typeof(MainThread), "PlatformBeginInvokeOnMainThread"),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(BeginInvokePrefix)));

        Type permission = typeof(Permissions.BasePlatformPermission);
        harmony.Patch(AccessTools.Method(permission, nameof(Permissions.BasePlatformPermission.CheckStatusAsync)),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(GrantedPrefix)));
        harmony.Patch(AccessTools.Method(permission, nameof(Permissions.BasePlatformPermission.RequestAsync)),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(GrantedPrefix)));
        harmony.Patch(AccessTools.Method(permission, nameof(Permissions.BasePlatformPermission.ShouldShowRationale)),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(NoRationalePrefix)));

        // A page's alerts wait for a platform window that never comes here: the host shows them on the
        // console and answers them as HeadlessHost.AlertAnswer says (by default the cancel button).
        harmony.Patch(AccessTools.Method(typeof(Page), nameof(Page.DisplayAlertAsync), [typeof(string), typeof(string), typeof(string), typeof(string), typeof(FlowDirection)]),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(AlertPrefix)));
        harmony.Patch(AccessTools.Method(typeof(Page), nameof(Page.DisplayActionSheetAsync), [typeof(string), typeof(string), typeof(string), typeof(FlowDirection), typeof(string[])]),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(ActionSheetPrefix)));
        harmony.Patch(AccessTools.Method(typeof(Page), nameof(Page.DisplayPromptAsync)),
            prefix: new HarmonyMethod(typeof(HeadlessEssentials), nameof(PromptPrefix)));
    }

    private static bool AlertPrefix(string title, string message, string accept, string cancel, ref Task<bool> __result)
    {
        bool answer = accept != null && HeadlessHost.AlertAnswer;
        Console.WriteLine($"[alert] {title}: {message} -> {(answer ? accept : cancel)}");
        __result = Task.FromResult(answer);
        return false;
    }

    private static bool ActionSheetPrefix(string title, string cancel, string destruction, string[] buttons, ref Task<string> __result)
    {
        Console.WriteLine($"[action sheet] {title}: {string.Join(", ", buttons ?? [])} -> {cancel}");
        __result = Task.FromResult(cancel);
        return false;
    }

    private static bool PromptPrefix(string title, string message, ref Task<string> __result)
    {
        Console.WriteLine($"[prompt] {title}: {message} -> {HeadlessHost.PromptAnswer ?? "(cancel)"}");
        __result = Task.FromResult(HeadlessHost.PromptAnswer);
        return false;
    }

    private static void Set(Type type, string method, object value)
    {
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [value]);
    }

    private static bool IsMainThreadPrefix(ref bool __result)
    {
        __result = !Dispatcher!.IsDispatchRequired;
        return false;
    }

    private static bool GrantedPrefix(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    private static bool NoRationalePrefix(ref bool __result)
    {
        __result = false;
        return false;
    }

    private static bool BeginInvokePrefix(Action action)
    {
        Dispatcher!.Dispatch(action);
        return false;
    }

    private sealed class HostFileSystem(string dataDirectory) : IFileSystem
    {
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;
        public string AppDataDirectory { get; } = dataDirectory;

        // The app package holds no raw assets here.
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    private sealed class HostPreferences(string file) : IPreferences
    {
        private readonly object _lock = new();

        private Dictionary<string, string> Load() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new()
            : new();

        private static string Key(string key, string? sharedName) => (sharedName ?? "") + "/" + key;

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_lock) return Load().ContainsKey(Key(key, sharedName));
        }

        public void Remove(string key, string? sharedName = null)
        {
            lock (_lock) { var all = Load(); all.Remove(Key(key, sharedName)); File.WriteAllText(file, JsonSerializer.Serialize(all)); }
        }

        public void Clear(string? sharedName = null)
        {
            lock (_lock) { var all = Load(); foreach (var k in all.Keys.Where(k => k.StartsWith((sharedName ?? "") + "/")).ToList()) all.Remove(k); File.WriteAllText(file, JsonSerializer.Serialize(all)); }
        }

        /// <summary>
        /// Any T is stored here as JSON, while MAUI's Preferences accept only a fixed set of simple
        /// types and throw NotSupportedException for others; every Set, Remove and Clear rewrites
        /// the whole file.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (_lock) { var all = Load(); all[Key(key, sharedName)] = JsonSerializer.Serialize(value); File.WriteAllText(file, JsonSerializer.Serialize(all)); }
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (_lock) return Load().TryGetValue(Key(key, sharedName), out string? json) ? JsonSerializer.Deserialize<T>(json)! : defaultValue;
        }
    }

    private sealed class HostSecureStorage : ISecureStorage
    {
        /// <summary>
        /// Values live only in memory and are gone when the process ends, unlike the platform
        /// SecureStorage, which keeps them encrypted on the device.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _values = new();
        public Task<string?> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out string? v) ? v : null);
        public Task SetAsync(string key, string value) { _values[key] = value; return Task.CompletedTask; }
        public bool Remove(string key) => _values.TryRemove(key, out _);
        public void RemoveAll() => _values.Clear();
    }

    private sealed class HostConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// Never raised here, and the access stays at Internet, while the platform reports each
        /// change of the network.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    }

    private sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "Headless";
        public string Manufacturer => "TalmeRix";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.Create("Headless");
        public DeviceIdiom Idiom => DeviceIdiom.Tablet;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    private sealed class HostDeviceDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0);
        /// <summary>
        /// Never raised: the display stays at 1920 by 1080 in landscape, unlike a phone's, which
        /// reports its own screen and each rotation.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;
    }

    private sealed class HostAppInfo : IAppInfo
    {
        public string PackageName => "com.talmerix.app";
        public string Name => "TalmeRix";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        /// <summary>
        /// Does nothing here, while on a phone it opens the app's page in the system settings.
        /// </summary>
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    // The host has no speaker: it prints what it would say.
    private sealed class HostTextToSpeech : ITextToSpeech
    {
        /// <summary>
        /// Gives no locales here, while a phone lists the locales its speech engine offers.
        /// </summary>
        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());

        public Task SpeakAsync(string text, SpeechOptions? options = null, CancellationToken cancelToken = default)
        {
            Console.WriteLine($"[host] speak: {text}");
            return Task.CompletedTask;
        }
    }
}
