// Stand-in for DNN's PortalSecurity: whether the current user is in one of the roles of a role list.
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        /// <summary>
        /// Roles separated by ';'. "All Users" admits everyone, "Unauthenticated Users" those not signed in; a
        /// super user is in every role.
        /// </summary>
        public static bool IsInRoles(string roles)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            foreach (string role in (roles ?? string.Empty).Split(';'))
            {
                if (role == string.Empty)
                {
                    continue;
                }
                if (role == "All Users" || (role == "Unauthenticated Users" && user.UserID == -1) || (user.UserID != -1 && user.IsInRole(role)))
                {
                    return true;
                }
            }
            return false;
        }

        public enum FilterFlag
        {
            MultiLine = 1,
            NoMarkup = 2,
            NoScripting = 4,
            NoSQL = 8,
            NoAngleBrackets = 16,
            NoProfanity = 32
        }

        /// <summary>The text with what the flags forbid taken out (scripts, markup, angle brackets).</summary>
        public string InputFilter(string userInput, FilterFlag filterType)
        {
            if (userInput == null)
            {
                return null;
            }
            string output = userInput;
            if ((filterType & FilterFlag.NoScripting) != 0)
            {
                output = System.Text.RegularExpressions.Regex.Replace(output, @"<script[^>]*>.*?</script>|javascript:|on\w+\s*=", string.Empty,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            }
            if ((filterType & FilterFlag.NoMarkup) != 0)
            {
                output = System.Web.HttpUtility.HtmlEncode(output);
            }
            if ((filterType & FilterFlag.NoAngleBrackets) != 0)
            {
                output = output.Replace("<", string.Empty).Replace(">", string.Empty);
            }
            return output;
        }
    }
}
