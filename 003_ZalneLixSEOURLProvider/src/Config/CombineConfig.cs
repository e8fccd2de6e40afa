/*
 * A serializable bag of ten string properties with no logic. Every setting, even one that reads as
 * a switch, is kept as text, so no value is checked or defaulted here.
 */
using DotNetNuke.Common.Utilities;
using System;
using System.Web;
using System.Xml.Serialization;

namespace ZalneLix.SEO.URLProvider.Config
{
    [Serializable]
    public class CombineConfig
    {
        /// <summary>
        /// Null until set, since no constructor supplies defaults.
        /// </summary>
        public string Active { get; set; }
        public string CombineCssFiles { get; set; }
        public string CombineJavaScriptFiles { get; set; }
        public string HeadCaching { get; set; }
        public string PreloadAllImages { get; set; }
        public string MakeImageUrlsLowercase { get; set; }
        public string MinifyCss { get; set; }
        public string MinifyJavaScript { get; set; }
        public string InsertVersionIdInImageUrls { get; set; }
        public string RemoveWhitespace { get; set; }
    }
}
