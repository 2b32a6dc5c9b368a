/*
 * Formats a byte count with decimal units (powers of 1000, not 1024), at most one decimal, and a
 * leading minus for negative sizes.
 */
namespace DravaRen.Helpers
{
  public static class FileSizeFormat
  {
    private static string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

    public static string ByteSize(long size)
    {
      if (size == 0)
      {
        return string.Format("{0}{1:0.#} {2}", null, 0, sizeSuffixes[0]);
      }
      var absolute_i = System.Math.Abs((double)size);
      // Example: 1536 gives index 1 and "1.5 KB". A long never goes past index 6 (EB), so the cap
      // below is only a guard.
      var index = (int)System.Math.Log(absolute_i, 1000);
      if (index >= sizeSuffixes.Length)
      {
        index = sizeSuffixes.Length - 1;
      }

      var adjustedSize = absolute_i / (System.Math.Pow(1000, index));
      return string.Format("{0}{1:0.#} {2}", size < 0 ? "-" : null, adjustedSize, sizeSuffixes[index]);
    }

  }
}
