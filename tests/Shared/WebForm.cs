using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace ZalneLix.Tests
{
    /// <summary>Posts a Web Forms page back as a browser does: its hidden fields, the event target and the fields typed in.</summary>
    public static class WebForm
    {
        public static string PostBack(HttpClient client, string url, string page, string eventTarget, params string[] nameValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                fields[hidden.Groups[1].Value] = System.Net.WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            fields["__EVENTTARGET"] = eventTarget;
            fields["__EVENTARGUMENT"] = "";
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                fields[nameValues[i]] = nameValues[i + 1];
            }
            HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + body);
            }
            return body;
        }
    }
}
