using System;
using System.Web;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// Helpers of the Grid: reading stored settings back, URLs, JavaScript literals, finding a posting control.
	/// </summary>
	internal class Utils
	{
		/// <summary>The stored int, or the fallback when nothing (or something else) is stored.</summary>
		public static int ParseInt(object value, int fallback)
		{
			return value is int ? (int)value : fallback;
		}

		/// <summary>The stored slide type; ExponentialDecelerate when none is stored.</summary>
		public static SlideType ParseSlideType(object value)
		{
			if (value is SlideType) return (SlideType)value;
			return value == null ? SlideType.ExponentialDecelerate : (SlideType)Enum.Parse(typeof(SlideType), value.ToString(), true);
		}

		/// <summary>The stored transition type; None when none is stored.</summary>
		public static TransitionType ParseTransitionType(object value)
		{
			if (value is TransitionType) return (TransitionType)value;
			return value == null ? TransitionType.None : (TransitionType)Enum.Parse(typeof(TransitionType), value.ToString(), true);
		}

		/// <summary>
		/// The URL of an image under a base folder: an absolute URL, or one from the site root, stands as it is;
		/// otherwise it is joined to the base; a "~/" URL is resolved against the application.
		/// </summary>
		public static string ConvertUrl(HttpContext context, string baseUrl, string url)
		{
			if (url == null || url.StartsWith("/") || url.IndexOf("://") >= 0)
			{
				return url;
			}
			if (!url.StartsWith("~") && !string.IsNullOrEmpty(baseUrl))
			{
				url = baseUrl.EndsWith("/") ? baseUrl + url : baseUrl + "/" + url;
			}
			if (url.StartsWith("~") && context != null)
			{
				url = VirtualPathUtility.ToAbsolute(url, context.Request.ApplicationPath);
			}
			return url;
		}

		/// <summary>The text as a quoted JavaScript string literal.</summary>
		public static string ConvertStringToJSString(string text)
		{
			if (text == null)
			{
				return "null";
			}
			return "'" + text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "'";
		}

		/// <summary>The date as a JavaScript Date (months count from 0 there).</summary>
		public static string ConvertDateTimeToJsDate(DateTime date)
		{
			return string.Format("new Date({0},{1},{2},{3},{4},{5})", date.Year, date.Month - 1, date.Day, date.Hour, date.Minute, date.Second);
		}

		/// <summary>The control below the root whose UniqueID is the given one (a postback's event target), or null.</summary>
		public static Control FindControl(Control root, string uniqueId)
		{
			foreach (Control child in root.Controls)
			{
				if (child.UniqueID == uniqueId)
				{
					return child;
				}
				Control found = FindControl(child, uniqueId);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
