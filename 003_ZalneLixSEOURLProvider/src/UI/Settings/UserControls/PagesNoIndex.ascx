<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.PagesNoindex" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<table>
    <tr>
        <td>Portal</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" /></td>
    </tr>
</table>
<asp:DropDownList ID="_ddlRuleHttpStatus" runat="server" Visible="false" />
<ca:CallBack ID="_pagesCallbackNI" runat="server" />
<asp:PlaceHolder ID="_phPages" runat="server">
    <asp:Panel ID="_pnlError" runat="server" Visible="false">
        <asp:Image ID="_imgInfoError" runat="server" />
        <asp:Label ID="_lblErrorMesage" runat="server" />
    </asp:Panel>
    <div>Checked pages are marked noindex.</div>
    <ca:TreeView ID="_tvTabs" runat="server" LineImagesFolderUrl="images/lines/" />
</asp:PlaceHolder>
