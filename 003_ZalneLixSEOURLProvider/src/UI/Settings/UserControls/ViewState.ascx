<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.ViewState" %>
<table>
    <tr>
        <td>Portal</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chbEnableViewState" runat="server" Text="Keep view state on the server" /></td>
    </tr>
    <tr>
        <td>Store</td>
        <td>
            <asp:RadioButtonList ID="_rblViewStateProvider" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="Cache" Text="Memory" />
                <asp:ListItem Value="Xml" Text="XML files" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Memory timeout (minutes)</td>
        <td><asp:TextBox ID="_txtCacheTimeout" runat="server" Columns="6" /></td>
    </tr>
    <tr>
        <td>File cache timeout (minutes)</td>
        <td><asp:TextBox ID="_txtFileCacheTimeout" runat="server" Columns="6" /></td>
    </tr>
    <tr>
        <td>Record cache timeout (minutes)</td>
        <td><asp:TextBox ID="_txtRecordCacheTimeout" runat="server" Columns="6" /></td>
    </tr>
    <tr>
        <td valign="top">Excluded URLs (regular expressions)</td>
        <td><asp:TextBox ID="_txtRegexFilters" runat="server" TextMode="MultiLine" Rows="6" Columns="60" /></td>
    </tr>
</table>
<asp:LinkButton ID="_cmdSave" runat="server" />
<asp:Label ID="_lblSettingsSaved" runat="server" />
