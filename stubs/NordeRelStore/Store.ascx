<%@ Control Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Entities.Modules.PortalModuleBase" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="Microsoft.ApplicationBlocks.Data" %>
<%-- Stand-in for the NordeRelStore shop module's view: the product or category that the address names, and the shop's
     links to its products (in their first category) and categories, as the shop writes them. --%>
<script runat="server">
    private DataTable Query(string sql)
    {
        return SqlHelper.ExecuteDataset(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql,
            new SqlParameter("@portal", PortalId), new SqlParameter("@product", Request.QueryString["ProductID"] ?? "-1"),
            new SqlParameter("@category", Request.QueryString["CategoryID"] ?? "-1")).Tables[0];
    }
</script>
<% foreach (DataRow shown in Query("SELECT ProductName AS Name FROM CAT_Products WHERE ProductID = @product UNION ALL " +
       "SELECT CategoryName FROM CAT_Categories WHERE CategoryID = @category AND @product = '-1'").Rows) { %>
<h3 class="shown"><%= HttpUtility.HtmlEncode(shown["Name"]) %></h3>
<% } %>
<ul>
<% foreach (DataRow product in Query("SELECT p.ProductID, p.ProductName, MIN(pc.CategoryID) AS CategoryID FROM CAT_Products p " +
       "LEFT JOIN CAT_ProductCategories pc ON pc.ProductID = p.ProductID WHERE p.PortalID = @portal GROUP BY p.ProductID, p.ProductName ORDER BY p.ProductID").Rows) { %>
<li><a href="Default.aspx?TabId=<%= TabId %>&amp;ProductID=<%= product["ProductID"] %><%= product["CategoryID"] is DBNull ? "" : "&amp;CategoryID=" + product["CategoryID"] %>"><%= HttpUtility.HtmlEncode(product["ProductName"]) %></a></li>
<% } %>
<% foreach (DataRow category in Query("SELECT CategoryID, CategoryName FROM CAT_Categories ORDER BY CategoryID").Rows) { %>
<li><a href="Default.aspx?TabId=<%= TabId %>&amp;CategoryID=<%= category["CategoryID"] %>"><%= HttpUtility.HtmlEncode(category["CategoryName"]) %></a></li>
<% } %>
</ul>
