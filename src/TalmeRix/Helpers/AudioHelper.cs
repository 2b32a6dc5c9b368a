namespace TalmeRix.Helpers
{
    /// <summary>
    /// Plays the app's short sounds by file name (starteval.mp3, completeeval.mp3, tick.wav ...).
    /// This build runs without a platform head and so without an audio player: it reports the
    /// sound it would play on the console, where the host shows its output.
    /// </summary>
    public class AudioHelper
    {
        private static readonly Lazy<AudioHelper> instanceHolder = new Lazy<AudioHelper>(() => new AudioHelper());
        public static AudioHelper Instance => instanceHolder.Value;

        public void PlayAudio(string filename, bool loop = false)
        {
            Console.WriteLine($"[audio] {filename}{(loop ? " (loop)" : "")}");
        }
    }
}
