using System;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Where localized page names come from. None and Off both mean that no localization module
    /// is used and DNN's own tab names stay: the global settings screen writes None, the rule
    /// generation compares against Off. Apollo and Ealo name the third-party localization
    /// modules whose tables hold the translated tab names.
    /// </summary>
    public enum LocalizationSelector
    {
        None,
        Off,
        Apollo,
        Ealo
    }
}
