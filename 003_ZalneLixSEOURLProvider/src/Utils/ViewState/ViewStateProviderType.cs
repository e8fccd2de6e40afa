using System;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    /// <summary>
    /// Where a portal's offloaded view state is kept. Cache keeps it in the application's
    /// in-memory cache (CacheViewStateProvider); Memory is the name the settings screen uses for
    /// that same store, so it has the same value. Xml keeps it in files under XMLCache_N
    /// (XmlViewStateProvider).
    /// </summary>
    public enum ViewStateProviderType
    {
        Cache = 0,
        Memory = Cache,
        Xml = 1
    }
}
