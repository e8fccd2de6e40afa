<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Robots" %>
<table>
    <tr>
        <td>Portal</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" /></td>
    </tr>
    <tr>
        <td valign="top">Excluded folders</td>
        <td><asp:CheckBoxList ID="_chkExcludeFolders" runat="server" RepeatColumns="3" /></td>
    </tr>
    <tr>
        <td valign="top">Excluded controls</td>
        <td><asp:CheckBoxList ID="_chkExcludeControls" runat="server" RepeatDirection="Horizontal" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnGenerate" runat="server" /></td>
    </tr>
    <tr>
        <td valign="top">robots.txt</td>
        <td><asp:TextBox ID="_txtGenerated" runat="server" TextMode="MultiLine" Rows="15" Columns="60" /></td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:Button ID="_btnOpen" runat="server" />
            <asp:Button ID="_btnSave" runat="server" />
        </td>
    </tr>
</table>
