using Microsoft.Maui.Controls;

namespace DravaRen.Helpers
{
    /// <summary>
    /// Resource Helper
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// 문자열을 이용해 자원을 찾는 모듈
        /// </summary>
        /// <typeparam name="T">자원 형식</typeparam>
        /// <param name="resourceKey"></param>
        /// <returns></returns>
        public static T FindResource<T>(string resourceKey)
        {
            object resource;
            // Returns default when there is no running application, the key is missing, or the
            // resource fits neither T nor OnPlatform<T>.
            if (Application.Current?.Resources is not null && Application.Current.Resources.TryGetValue(resourceKey, out resource))
            {
                if (resource is T)
                {
                    return (T)resource;
                }
                else if (resource is OnPlatform<T>)
                {
                    // The cast uses OnPlatform's conversion, which picks the value set for the
                    // running platform.
                    return (T)(OnPlatform<T>)resource;
                }
            }

            return default;
        }
    }
}
