<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.SiteMap.UI.ManageUnorderedTemplates" %>
<asp:HiddenField ID="_hfStep" runat="server" />
<table id="_tblStep1" runat="server">
    <tr>
        <td><h3>1. Template</h3></td>
    </tr>
    <tr>
        <td><asp:ListBox ID="_lbxTemplates" runat="server" Rows="8" /></td>
    </tr>
    <tr>
        <td><asp:LinkButton ID="_lnkDeleteTemplate" runat="server" Text="Delete template" /></td>
    </tr>
</table>
<table id="_tblStep2" runat="server" visible="false">
    <tr>
        <td><h3>2. Stylesheet</h3></td>
    </tr>
    <tr>
        <td><asp:TextBox ID="_txbCss" runat="server" TextMode="MultiLine" Rows="20" Columns="70" /></td>
    </tr>
</table>
<table id="_tblStep3" runat="server" visible="false">
    <tr>
        <td colspan="2"><h3>3. List</h3></td>
    </tr>
    <tr>
        <td>Class of the main div</td>
        <td><asp:TextBox ID="_txtMainStyleClass" runat="server" /></td>
    </tr>
    <tr>
        <td>Id of the main list</td>
        <td><asp:TextBox ID="_txtMainULId" runat="server" /></td>
    </tr>
    <tr>
        <td>Class of the main list</td>
        <td><asp:TextBox ID="_txtMainULStyleClass" runat="server" /></td>
    </tr>
</table>
<table id="_tblStep4" runat="server" visible="false">
    <tr>
        <td><h3>4. Javascript</h3></td>
    </tr>
    <tr>
        <td><asp:TextBox ID="_txtJavascript" runat="server" TextMode="MultiLine" Rows="20" Columns="70" /></td>
    </tr>
</table>
<table id="_tblStep5" runat="server" visible="false">
    <tr>
        <td><h3>5. Save</h3></td>
    </tr>
    <tr>
        <td>Template name <asp:TextBox ID="_txbTemplateName" runat="server" /></td>
    </tr>
</table>
<p>
    <asp:LinkButton ID="_lnkBack" runat="server" Text="Back to settings" />
    <asp:ImageButton ID="_imbBack" runat="server" AlternateText="Back" Visible="false" />
    <asp:ImageButton ID="_imbNext" runat="server" AlternateText="Next" />
</p>
