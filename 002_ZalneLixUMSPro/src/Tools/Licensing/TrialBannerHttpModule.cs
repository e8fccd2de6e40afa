/*
 * Runs on every request after session state is released. When no domain is registered and the
 * evaluation for the request's host has expired, it wraps the response output in an
 * EvaluationFilterInfo so the page content passes through that filter.
 */
using System;
using System.Web;
using DotNetNuke.Common.Utilities;

using ZalneLix.UMS_Pro.Tools;

// ReSharper disable TooManyDeclarations
// ReSharper disable RedundantClassUsage
// ReSharper disable RedundantArgumentNameForLiteralExpression
// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable RedundantStringFormatCall

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    public class TrialBannerHttpModule : IHttpModule
	{
        public void Init(HttpApplication context)
		{
            context.PostReleaseRequestState += context_ReleaseRequestState;
		}

		public void Dispose()
		{
		}

        private void context_ReleaseRequestState(object sender, EventArgs e)
		{
			var app = (HttpApplication)sender;
			var request = app.Request;
			var s = app.Request.Url.AbsoluteUri;

			var tabId = -1;
			if (!int.TryParse(request.QueryString["tabid"], out tabId))
			{
                tabId = Null.NullInteger;
			}

            var host = request.Url.Host;

			// The expiry check is skipped whenever any domain is registered.
			if (!LicenseTools.IsAnyDomainRegistered())
			{
				//check if license is expired already...
				if (LicenseTools.IsEvaluationExpired(app.Request.Url.Host))
				{
					// The current Filter is handed to the new one, so it stays in the output
					// chain.
					app.Response.Filter = new EvaluationFilterInfo(app.Response.Filter);
				}
			}
		}
	}
}
