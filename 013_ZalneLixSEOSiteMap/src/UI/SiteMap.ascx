<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.SiteMap.UI.SiteMap" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<asp:PlaceHolder runat="server"><link href="<%= GetCssPath() %>" type="text/css" rel="stylesheet" /></asp:PlaceHolder>
<asp:Literal ID="_litStyle" runat="server" />
<table>
    <tr id="_trPortals" runat="server" visible="false">
        <td>Portal:</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" /></td>
    </tr>
</table>
<ca:SiteMap ID="_ctlSiteMap" runat="server" />
<asp:Literal ID="_litSitemapUnorder" runat="server" />
<asp:Literal ID="_litJSTreeData" runat="server" />
