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

        /// <summary>DNN's encryption: TripleDES with the MD5 hash of the key, the text as UTF-8, the result in Base64.</summary>
        public string Encrypt(string strKey, string strData)
        {
            System.Security.Cryptography.TripleDESCryptoServiceProvider des = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                des.Key = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strKey));
            }
            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(strData);
            return System.Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>Signs the current user out of this request.</summary>
        public void SignOut()
        {
            System.Web.HttpContext.Current.Items["UserInfo"] = new UserInfo();
            System.Web.HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(""), new string[0]);
        }
    }
}
