/*
 * Reads and sets the music stream volume as a fraction of its maximum, through an AudioManager
 * fetched once at construction.
 */
using Android.Content;
using Android.Media;
using TalmeRix;

namespace TalmeRix.Platforms.Android
{
    public class VolumeService : IVolumeService
    {
        private readonly AudioManager _audioManager;

        public VolumeService()
        {
            _audioManager = (AudioManager)Microsoft.Maui.MauiApplication.Current.GetSystemService(Context.AudioService);
        }

        public void SetVolume(float volume)
        {
            // With a maximum of 15 and volume 0.5, 7.5 truncates to level 7; GetVolume then
            // returns 7/15, about 0.47, so a round trip can lose precision.
            int volLevel = (int)(_audioManager.GetStreamMaxVolume(global::Android.Media.Stream.Music) * volume);
            _audioManager.SetStreamVolume(global::Android.Media.Stream.Music, volLevel, VolumeNotificationFlags.ShowUi);
        }

        public float GetVolume()
        {
            int maxVol = _audioManager.GetStreamMaxVolume(global::Android.Media.Stream.Music);

            return (float)_audioManager.GetStreamVolume(global::Android.Media.Stream.Music) / maxVol;
        }
    }
}
