 /*
  * Checks a replace-with-character setting and returns a usable value: an empty string passes
  * through unchanged, while null and anything other than one allowed character fall back to the
  * default constant.
  */
 using System;
using System.Text.RegularExpressions;
using ZalneLix.SEO.URLProvider.Config;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using ZalneLix.SEO.URLProvider.Entities;
using DotNetNuke.Entities.Tabs;





namespace ZalneLix.SEO.URLProvider.Utils.Tabs
{
    public static class ReplaceUtils
    {
        public static string ReturnValidReplaceWithCharSetting(string valueToCheck)
        {
            string replaceWithChar = Consts._c_DEFAULT_REPLACE_WITH_CHAR;

            if (valueToCheck == "")
            {
                return valueToCheck;
            }
            // Because the empty case returned above, only null reaches this branch.
            if (String.IsNullOrEmpty(valueToCheck))
            {
                return Consts._c_DEFAULT_REPLACE_WITH_CHAR;
            }
            if (valueToCheck.Length == 1)
            {
                // The allowed characters are wrapped in a regex character class, so a single
                // matching character is kept; longer values skip this and get the default.
                if (Regex.IsMatch(valueToCheck, "[" + Consts._c_AVAILABLE_REPLACE_CHARS + "]", RegexOptions.IgnoreCase))
                {
                    replaceWithChar = valueToCheck;
                }

            }
            return replaceWithChar;
        }
    }
}
