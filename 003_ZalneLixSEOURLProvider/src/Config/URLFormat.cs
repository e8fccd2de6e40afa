using System;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Form of the page URLs that a portal gets. SEOFriendly builds them from the page names
    /// ("/Products/Shoes.aspx"); DNNFriendly keeps DNN's own form ("/Products/Shoes/tabid/57/Default.aspx").
    /// The name is compared as text ("DNNFriendly") where the setting is read through ToString.
    /// </summary>
    public enum URLFormat
    {
        SEOFriendly,
        DNNFriendly
    }
}
