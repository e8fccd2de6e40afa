<%@ Page Language="C#" %>
<%-- The keep-alive address of the tests: each request adds a line to pings.txt beside the page. --%>
<% System.IO.File.AppendAllText(Server.MapPath("pings.txt"), Request.Url.AbsoluteUri + Environment.NewLine); %>
alive
