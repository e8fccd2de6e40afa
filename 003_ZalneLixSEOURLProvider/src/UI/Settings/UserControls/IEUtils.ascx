<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.IEUtils" %>
<div><asp:Label ID="_lblWarning" runat="server" /></div>
<h3>Export redirect rules</h3>
<table>
    <tr>
        <td>Site</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnExport" runat="server" /></td>
    </tr>
</table>
<asp:Panel ID="_pnlExport" runat="server" Visible="false">
    Exported file: <asp:HyperLink ID="_hlExportedFile" runat="server" />
</asp:Panel>
<h3>Import redirect rules (XML)</h3>
<table>
    <tr>
        <td>Site</td>
        <td><asp:DropDownList ID="_ddlImportPortals" runat="server" /></td>
    </tr>
    <tr>
        <td>File</td>
        <td><input type="file" id="cmdImportRules" runat="server" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnImportRules" runat="server" /></td>
    </tr>
</table>
<asp:Panel ID="_pnlImportInfo" runat="server" Visible="false">
    Rules in file: <asp:Label ID="_lblTotalRulesImport" runat="server" /><br />
    Rules not imported: <asp:Label ID="_lblRulesProcessed" runat="server" />
</asp:Panel>
<h3>Import redirect rules (Excel)</h3>
<table>
    <tr>
        <td>Site</td>
        <td><asp:DropDownList ID="_ddlPortalsImportExcel" runat="server" /></td>
    </tr>
    <tr>
        <td>File (.xlsx)</td>
        <td><input type="file" id="cmdImportExcel" runat="server" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnImportExcel" runat="server" /></td>
    </tr>
</table>
<div><asp:Label ID="_lblImportExcelWarning" runat="server" /></div>
