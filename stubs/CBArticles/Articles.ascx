<%@ Control Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Entities.Modules.PortalModuleBase" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="Microsoft.ApplicationBlocks.Data" %>
<%-- Stand-in for the CB articles module's view: the article that the address names, and the module's links to its
     articles, as the module writes them. --%>
<script runat="server">
    private DataTable Query(string sql)
    {
        return SqlHelper.ExecuteDataset(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql,
            new SqlParameter("@portal", PortalId), new SqlParameter("@article", Request.QueryString["ArticleID"] ?? "-1")).Tables[0];
    }
</script>
<% foreach (DataRow shown in Query("SELECT Title FROM CB_Articles WHERE ArticleID = @article").Rows) { %>
<h3 class="shown"><%= HttpUtility.HtmlEncode(shown["Title"]) %></h3>
<% } %>
<ul>
<% foreach (DataRow article in Query("SELECT ArticleID, Title FROM CB_Articles WHERE PortalID = @portal ORDER BY ArticleID").Rows) { %>
<li><a href="Default.aspx?TabId=<%= TabId %>&amp;ArticleID=<%= article["ArticleID"] %>"><%= HttpUtility.HtmlEncode(article["Title"]) %></a></li>
<% } %>
</ul>
