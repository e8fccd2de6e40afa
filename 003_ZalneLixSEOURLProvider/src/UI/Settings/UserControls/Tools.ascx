<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Tools" %>
<%-- The code reads the uploaded file from the inputs cmdImportTabRewrite and cmdImportFile and only the name of the
     saved copy from the FileUpload controls, so those stay hidden. --%>
<asp:Panel ID="_pnlMessage" runat="server" />
<h3>Import page rewrites</h3>
<table>
    <tr>
        <td>File</td>
        <td>
            <input type="file" id="cmdImportTabRewrite" runat="server" />
            <asp:FileUpload ID="_fuImportTabRewrite" runat="server" Visible="false" />
        </td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnImportTabRewrite" runat="server" /></td>
    </tr>
</table>
<h3>Import rewrite rules</h3>
<table>
    <tr>
        <td>File</td>
        <td>
            <input type="file" id="cmdImportFile" runat="server" />
            <asp:FileUpload ID="_fuImportRules" runat="server" Visible="false" />
        </td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnImportRules" runat="server" /></td>
    </tr>
</table>
<asp:Panel ID="_pnlPreImport" runat="server" Visible="false">
    <h3>Rules read</h3>
    <div><asp:TextBox ID="_txtPreImport" runat="server" TextMode="MultiLine" Rows="15" Columns="80" /></div>
    <asp:Button ID="_btnImportTabRewriteIntoDatabase" runat="server" />
</asp:Panel>
