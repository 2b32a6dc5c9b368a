/*
 * Formats a distance in metres with a 미터 or 킬로미터 suffix and at most one decimal.
 */
using System;

namespace DravaRen.Helpers
{
    public class DistanceFormat
    {
        private static string[] sizeSuffixes = { "미터", "킬로미터" };

        public static string ToString(double size)
        {
            if (size == 0)
            {
                return String.Format("{0}{1:0.#} {2}", null, 0, sizeSuffixes[0]);
            }
            var fsize = Math.Abs((double)size);
            // A base-1000 log picks the unit. 1500 gives index 1 and "1.5 킬로미터". Values under 1
            // give a negative log that truncates to 0. The index is capped at 1, so 2,500,000
            // gives "2500 킬로미터".
            var index = (int)Math.Log(fsize, 1000);

            if (index >= sizeSuffixes.Length)
            {
                index = sizeSuffixes.Length - 1;
            }

            var adjustedSize = fsize / (Math.Pow(1000, index));
            return String.Format("{0}{1:0.#} {2}", size < 0 ? "-" : null, adjustedSize, sizeSuffixes[index]);
        }
    }
}
