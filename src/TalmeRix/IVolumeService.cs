/*
 * Contract for setting and reading a volume level as a float.
 */
namespace TalmeRix
{
    public interface IVolumeService
    {
        void SetVolume(float volume);
        float GetVolume();
    }
}
