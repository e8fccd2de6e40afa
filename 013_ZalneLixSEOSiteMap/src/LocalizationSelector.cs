namespace ZalneLix.SEO.SiteMap
{
    /// <summary>
    /// Where localized page names come from: DNN itself (None), or the Apollo or Ealo localization extension.
    /// </summary>
    public enum LocalizationSelector
    {
        None,
        Apollo,
        Ealo
    }
}
