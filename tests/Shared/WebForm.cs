/*
 * Rebuilds an ASP.NET Web Forms postback from a page's HTML using regular expressions. Fields
 * collects what a browser would submit. PostBackFields adds the __EVENTTARGET and __EVENTARGUMENT
 * pair plus the caller's overrides. PostBack posts the result form-encoded, blocks until it
 * completes, and turns any non-success status into an exception.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace ZalneLix.Tests
{
    /// <summary>Posts a Web Forms page back as a browser does: the form's fields as the page has them, the event target and the fields typed in.</summary>
    public static class WebForm
    {
        public static string PostBack(HttpClient client, string url, string page, string eventTarget, params string[] nameValues)
        {
            HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(PostBackFields(page, eventTarget, nameValues))).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                // The status code and body go into the message, so a failing test shows the
                // server's error page.
                throw new HttpRequestException((int)response.StatusCode + " " + body);
            }
            return body;
        }

        /// <summary>The values a browser would post: inputs (checked boxes only), the selected option of each list, text areas.</summary>
        public static Dictionary<string, string> Fields(string page)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = Attribute(input.Value, "name");
                string type = (Attribute(input.Value, "type") ?? "text").ToLowerInvariant();
                // The checked test is a case-insensitive substring search over the whole tag.
                if (name == null || type == "submit" || type == "image" || type == "button" ||
                    ((type == "checkbox" || type == "radio") && input.Value.IndexOf("checked", System.StringComparison.OrdinalIgnoreCase) < 0))
                {
                    continue;
                }
                // A checked box with no value posts "on", and other inputs post an empty string. A
                // later field with the same name overwrites an earlier one.
                fields[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(page, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string name = Attribute(select.Groups[1].Value, "name");
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase);
                if (name == null || options.Count == 0)
                {
                    continue;
                }
                // The first option is the default. A later option whose tag contains "selected"
                // replaces it, so the last such option wins.
                string value = Attribute(options[0].Value, "value");
                foreach (Match option in options)
                {
                    if (option.Value.IndexOf("selected", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        value = Attribute(option.Value, "value");
                    }
                }
                fields[name] = value ?? "";
            }
            foreach (Match area in Regex.Matches(page, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string name = Attribute(area.Groups[1].Value, "name");
                if (name != null)
                {
                    // Leading CR and LF are dropped because browsers ignore the newline right
                    // after the opening tag. The content is HTML-decoded like attribute values.
                    fields[name] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
                }
            }
            return fields;
        }

        private static string Attribute(string tag, string name)
        {
            // Only double-quoted attributes are found. For example, value="a&amp;b" returns a&b,
            // and a missing attribute gives null, which callers turn into a default or a skip.
            Match match = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>The fields a browser posts back: the page's, the event target and the fields typed in (null leaves one out).</summary>
        public static Dictionary<string, string> PostBackFields(string page, string eventTarget, params string[] nameValues)
        {
            Dictionary<string, string> fields = Fields(page);
            fields["__EVENTTARGET"] = eventTarget;
            fields["__EVENTARGUMENT"] = "";
            // nameValues holds name, value pairs. For example, ("txtUser", "host", "chkRemember",
            // null) sets txtUser to host and drops chkRemember from the post.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null)
                {
                    fields.Remove(nameValues[i]);
                }
                else
                {
                    fields[nameValues[i]] = nameValues[i + 1];
                }
            }
            return fields;
        }
    }
}
