<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.PlugRules" %>
<div><asp:Label ID="_lblWarning" runat="server" /></div>
<h3>Plug rules</h3>
<table>
    <tr>
        <td></td>
        <td><asp:CheckBox ID="_chkPlugRulesEnabled" runat="server" Text="Plug rules enabled" /></td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:LinkButton ID="_cmdSave" runat="server" />
            <asp:Label ID="_lblSettingsSaved2" runat="server" />
        </td>
    </tr>
</table>
<h3>Import plug rules (Excel)</h3>
<table>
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
<div>
    <asp:Label ID="_lblTotalRulesImport" runat="server" />
    <asp:Label ID="_lblRulesProcessed" runat="server" />
</div>
