<%@ Page Language="C#" %>
<%-- The addresses DNN's pages give for a page and for one of its module's controls, through the friendly-URL provider. --%>
<html><body>
<a id="page" href="<%= DotNetNuke.Common.Globals.NavigateURL(int.Parse(Request.QueryString["page"])) %>">page</a>
<a id="control" href="<%= DotNetNuke.Common.Globals.NavigateURL(int.Parse(Request.QueryString["page"]), "Edit", "mid=" + Request.QueryString["mid"]) %>">control</a>
</body></html>
