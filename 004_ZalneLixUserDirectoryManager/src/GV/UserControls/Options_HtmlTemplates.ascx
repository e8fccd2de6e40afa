<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.GV.UserControls.Options_HtmlTemplates" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:Panel ID="_pnlTemplatesList" runat="server">
    <asp:ListBox ID="_lbxHtmlTemplates" runat="server" />
    <asp:ImageButton ID="_imbAddTemplate" runat="server" AlternateText="Add" />
    <asp:ImageButton ID="_imbEditTemplate" runat="server" AlternateText="Edit" />
    <asp:ImageButton ID="_imbDeleteTemplate" runat="server" AlternateText="Delete" />
    <asp:LinkButton ID="_lnkUseSelectedTemplate" runat="server" Text="Use selected" />
    <table>
        <tr><td>HTML export</td><td><asp:RadioButtonList ID="_rblExportHtml" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
        <tr><td>HTML export of the user data</td><td><asp:RadioButtonList ID="_rblExportUserDataHtml" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
        <tr><td>Sort</td><td><asp:DropDownList ID="_ddProfileFields" runat="server" DataTextField="localization" DataValueField="name" />
            <asp:RadioButtonList ID="_rblSortDir" runat="server"><asp:ListItem Value="asc" /><asp:ListItem Value="desc" /></asp:RadioButtonList></td></tr>
    </table>
    <asp:LinkButton ID="_lnkUpdate" runat="server" Text="Update" OnClick="lnkUpdate_Click" />
</asp:Panel>
<asp:Panel ID="_pnlTemplatesEditor" runat="server" Visible="false">
    <asp:TextBox ID="_txbTemplateName" runat="server" />
    <dnn:TextEditor ID="_txeTemplate" runat="server" />
    <asp:Panel ID="_pnlFields" runat="server" />
    <asp:LinkButton ID="_lnkSaveTemplate" runat="server" Text="Save" /> <asp:LinkButton ID="_lnkCancelEdit" runat="server" Text="Cancel" />
</asp:Panel>
