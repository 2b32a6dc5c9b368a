using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix;

/// <summary>
/// Images kept in blob storage, as the booth's notice board shows them (cover images of the postings).
/// </summary>
public class SCUtility
{
    private static readonly Lazy<SCUtility> instanceHolder = new Lazy<SCUtility>(() => new SCUtility());
    public static SCUtility Instance => instanceHolder.Value;

    /// <summary>
    /// The blob as an image, from a copy under AppDataDirectory/containerName that is downloaded when missing
    /// or when overwrite is set; null when there is no such blob. The callers pass a second flag whose meaning
    /// nothing in the program shows; it changes nothing here.
    /// </summary>
    public async Task<ImageSource> GetImageFileAsync(string containerName, string blobName, bool overwrite, bool flag = false)
    {
        if (string.IsNullOrEmpty(blobName))
            return null;
        var file = System.IO.Path.Combine(FileSystem.AppDataDirectory, containerName, blobName);
        if (overwrite || !File.Exists(file))
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            await ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(file, blobName, containerName);
        }
        return File.Exists(file) ? ImageSource.FromFile(file) : null;
    }
}
