/*
 * Shared string keys that the plugin uses for settings and cache entries.
 */
namespace ZalneLix.CB.SEOUP.Plugin.Utils
{
    public abstract class Consts
    {
        protected Consts()
        {
        }
        // Other constants

        public static string _c_ZALNELIX_CB_CONVERT_UPPER_TO_LOWER = "ZALNELIX_CB_CONVERT_UPPER_TO_LOWER";

        /// <summary>
        /// Cache key under which CacheUtils.GetTab stores its tab dictionary.
        /// </summary>
        public static string _c_ZALNELIX_CB_CacheTabs = "ZALNELIX_CB_CacheTabs";
    }
}
