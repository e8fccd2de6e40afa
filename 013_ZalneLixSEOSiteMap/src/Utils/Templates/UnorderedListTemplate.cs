using ZalneLix.SEO.SiteMap.Config;

namespace ZalneLix.SEO.SiteMap.Utils.Templates
{
    /// <summary>
    /// A <ul> site map template (.upl file): the classes and id of the root div and list, and the names of its
    /// stylesheet and script files beside it.
    /// </summary>
    public class UnorderedListTemplate
    {
        public string RootDivClass { get; set; }

        public string RootULClass { get; set; }

        public string RootULId { get; set; }

        public string CssClassFileName { get; set; }

        public string JavascriptFileName { get; set; }

        public static void Serialize(string file, object template)
        {
            UtilsConfig.Serialize(file, template);
        }

        public static object Deserialize(string file, object template)
        {
            return UtilsConfig.Deserialize(file, template);
        }
    }
}
