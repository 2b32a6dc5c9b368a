using DravaRen.Helpers;

namespace TalmeRix.Helpers
{
    /// <summary>
    /// Writes the pages' log entries to the platform log table, partitioned by the booth's micro code.
    /// </summary>
    public class LogServiceHelper
    {
        private static readonly Lazy<LogServiceHelper> instanceHolder = new Lazy<LogServiceHelper>(() => new LogServiceHelper());
        public static LogServiceHelper Instance => instanceHolder.Value;

        public Task<bool> Log(string microCode, string kind, string source, string message)
        {
            return MicroPlatformHelper.CreateLog(microCode, kind, source, "Log", message);
        }
    }
}
