<%@ WebService Language="C#" Class="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.ImportService, ZalneLix.SEO.URLProvider" %>
