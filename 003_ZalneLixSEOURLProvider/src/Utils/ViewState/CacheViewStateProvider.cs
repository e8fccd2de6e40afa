using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using ZalneLix.SEO.URLProvider.Entities;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    /// <summary>
    /// View State Cache Provider. If YOu have a ton of content on your pages this is the provider to use.  Else the XML Provider might be better
    /// </summary>
    /// <remarks></remarks>
    public class CacheViewStateProvider : ViewStateProviderBase
    {
        private string _cacheTimeout = "3";
        public override ArrayList LoadPageState(string sViewStateKey)
        {
            ArrayList otp = new ArrayList();
            string returnViewState = "";

            // An empty key skips the lookup, so the result holds an empty state followed by the
            // empty key.
            if ((sViewStateKey != ""))
            {
                try
                {
                    if (HttpContext.Current.Cache["" + sViewStateKey] != null)
                    {
                        returnViewState = HttpContext.Current.Cache[sViewStateKey].ToString();
                    }
                    else
                    {
                        // A missing or expired entry yields a null state, and the key is still
                        // returned after it.
                        returnViewState = null;
                       
                    }
                }
                catch
                {
                    // If the lookup fails, the request is sent back to the same URL instead of
                    // returning a result.
                    HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl);
                }


            }
            // The result always has two items, the state first and then the key.
            otp.Add(returnViewState);
            otp.Add(sViewStateKey);

            return otp;
        }

        /// <summary>
        /// Saves the page state.
        /// </summary>
        /// <param name="sViewState">State of the s view.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public override string SavePageState(string sViewState)
        {
            string sStart = "";
            string sState = "";
            string sKey = "";

            sStart = "value=";
            int i = sViewState.ToLower().IndexOf(sStart);
            int j;
            if ((i > -1))
            {
                // The extra one skips the opening quote after "value=".
                i = i + (sStart.Length + 1);
                j = sViewState.IndexOf("\"", i);
                // If no "value=" is found, an empty string is stored as the state.
                sState = sViewState.Substring(i, (j - i));
            }
            string sACtualKey;
            // Unique viewsstate key for every time the page is called + unique viewstate

                if (HttpContext.Current.Items["__VIEWSTATEKEY"] != null)
                {
                    // A key already set for this request is reused, so repeated saves within the
                    // same request share one cache entry.
                    sACtualKey = HttpContext.Current.Items["__VIEWSTATEKEY"].ToString(); // = GUID 
                }
                else
            {
                sACtualKey = Guid.NewGuid().ToString();
            }

            sKey = sACtualKey;
            HttpContext.Current.Cache.Remove(sKey);//incase key already exists
            // use your underlying state retrieval mechanism here
            HttpContext.Current.Cache.Add(sKey, sState, null, DateTime.Now.AddMinutes(double.Parse(_cacheTimeout)), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);
            return sKey;
        }

    }
}
