<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Page404" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<table>
    <tr>
        <td>Portal</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" DataTextField="PortalName" DataValueField="PortalID" /></td>
    </tr>
    <tr id="_trLanguages" runat="server">
        <td>Language</td>
        <td><asp:DropDownList ID="_ddLanguages" runat="server" AutoPostBack="true" /></td>
    </tr>
    <tr>
        <td>404 text</td>
        <td><dnn:TextEditor ID="_txe404Text" runat="server" Rows="15" Columns="70" /></td>
    </tr>
</table>
<asp:LinkButton ID="_cmdSave" runat="server" />
