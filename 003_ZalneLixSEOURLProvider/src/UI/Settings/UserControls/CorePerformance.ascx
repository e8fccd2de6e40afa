<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.CorePerformance" %>
<%@ Register TagPrefix="web" Namespace="System.Web.UI" Assembly="System.Web" %>
<div>
    <web:UserControl ID="_dshLoaderControlProvider" runat="server" /><h3>File registration providers</h3>
    <table id="tblLoaderControlProvider" runat="server">
        <tr><td colspan="2"><asp:Label ID="lblFileRegistrationInfo" runat="server" Text="Combine the files that each provider registers into composite files." /></td></tr>
        <tr><td><web:UserControl ID="lblDnnBodyProvider" runat="server" />DnnBodyProvider</td><td><asp:CheckBox ID="_chkDnnBodyProvider" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblDnnFormBottomProvider" runat="server" />DnnFormBottomProvider</td><td><asp:CheckBox ID="_chkDnnFormBottomProvider" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblPageHeaderProvider" runat="server" />PageHeaderProvider</td><td><asp:CheckBox ID="_chkPageHeaderProvider" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblLazyLoadProvider" runat="server" />LazyLoadProvider</td><td><asp:CheckBox ID="_chkLazyLoadProvider" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblLoaderControlProvider" runat="server" />LoaderControlProvider</td><td><asp:CheckBox ID="_chkLoaderControlProvider" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblDnnPageHeaderProvider" runat="server" />DnnPageHeaderProvider</td><td><asp:CheckBox ID="_chkDnnPageHeaderProvider" runat="server" /></td></tr>
    </table>
    <web:UserControl ID="_dshcompositeFiles" runat="server" /><h3>Composite files</h3>
    <table id="tblcompositeFiles" runat="server">
        <tr><td colspan="2"><asp:Label ID="lblCompositeFilesInfo" runat="server" Text="How composite files are processed." /></td></tr>
        <tr><td><web:UserControl ID="lblEnableCssMinify" runat="server" />Minify CSS</td><td><asp:CheckBox ID="_chkEnableCssMinify" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblEnableJsMinify" runat="server" />Minify JavaScript</td><td><asp:CheckBox ID="_chkEnableJsMinify" runat="server" /></td></tr>
        <tr><td><web:UserControl ID="lblPersistFiles" runat="server" />Persist files</td><td><asp:CheckBox ID="_chkPersistFiles" runat="server" /></td></tr>
    </table>
    <p><asp:Label ID="lblWebConfigBackupInfo" runat="server" Text="A backup of web.config is written before it is changed." /></p>
    <p>
        <asp:LinkButton ID="_lnkUpdate" runat="server" />
        <asp:Label ID="_lblSettingsSaved" runat="server" />
    </p>
</div>
