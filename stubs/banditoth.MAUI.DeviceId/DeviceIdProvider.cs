// Stand-in for banditoth.MAUI.DeviceId (the package is not served here): the id of this machine, the
// same at every start: /etc/machine-id where the system has one, else an id made once and kept in the
// app's data folder.
namespace banditoth.MAUI.DeviceId
{
    public class DeviceIdProvider
    {
        public string GetDeviceId()
        {
            if (File.Exists("/etc/machine-id"))
            {
                string machineId = File.ReadAllText("/etc/machine-id").Trim();
                if (machineId.Length > 0)
                {
                    return machineId;
                }
            }
            string stored = Path.Combine(FileSystem.AppDataDirectory, "device-id");
            if (!File.Exists(stored))
            {
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(stored, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(stored);
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureDeviceIdProvider(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<DeviceIdProvider>();
            return builder;
        }
    }
}
