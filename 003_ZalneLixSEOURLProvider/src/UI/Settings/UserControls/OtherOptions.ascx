<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.OtherOptions" %>
<%@ Register TagPrefix="web" Namespace="System.Web.UI" Assembly="System.Web" %>
<div>
    <p><asp:Label ID="lblOtherSettingsInfo" runat="server" Text="These settings apply to IIS 7 and are stored in web.config." /></p>
    <p><web:UserControl ID="lblServerVersion" runat="server" />Server: <asp:Label ID="_lblServerVersionInfo" runat="server" /></p>
    <asp:Panel ID="_pnlSettings" runat="server">
        <web:UserControl ID="_dshCaching" runat="server" /><h3>Caching profiles</h3>
        <table id="tblCaching" runat="server">
            <tr><td colspan="2"><asp:Label ID="lblCachingInfo" runat="server" Text="Output caching per file extension." /></td></tr>
            <tr><td><web:UserControl ID="lblJsProfile" runat="server" />.js</td><td><asp:CheckBox ID="_chkJsProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblCssProfile" runat="server" />.css</td><td><asp:CheckBox ID="_chkCssProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblHtmProfile" runat="server" />.htm</td><td><asp:CheckBox ID="_chkHtmProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblHtmlProfile" runat="server" />.html</td><td><asp:CheckBox ID="_chkHtmlProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblIcoProfile" runat="server" />.ico</td><td><asp:CheckBox ID="_chkIcoProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblGifProfile" runat="server" />.gif</td><td><asp:CheckBox ID="_chkGifProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblJpgProfile" runat="server" />.jpg</td><td><asp:CheckBox ID="_chkJpgProfile" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblPngProfile" runat="server" />.png</td><td><asp:CheckBox ID="_chkPngProfile" runat="server" /></td></tr>
        </table>
        <web:UserControl ID="_dshHeaders" runat="server" /><h3>Custom headers</h3>
        <table id="tblHeaders" runat="server">
            <tr><td colspan="2"><asp:Label ID="lblHeadersInfo" runat="server" Text="Response headers." /></td></tr>
            <tr><td><web:UserControl ID="lblETagHeader" runat="server" />ETag</td><td><asp:CheckBox ID="_chkETagHeader" runat="server" /></td></tr>
            <tr><td><web:UserControl ID="lblVaryHeader" runat="server" />Vary</td><td><asp:CheckBox ID="_chkVaryHeader" runat="server" /></td></tr>
        </table>
        <web:UserControl ID="_dshStaticContent" runat="server" /><h3>Static content</h3>
        <table id="tblStaticContent" runat="server">
            <tr><td colspan="2"><asp:Label ID="lblStaticContentInfo" runat="server" Text="Client caching of static files." /></td></tr>
            <tr><td><web:UserControl ID="lblClientCache" runat="server" />Client cache (max age)</td><td><asp:CheckBox ID="_chkClientCache" runat="server" /></td></tr>
        </table>
        <p><asp:Label ID="lblWebConfigBackupInfo" runat="server" Text="A backup of web.config is written before it is changed." /></p>
        <p>
            <asp:LinkButton ID="_lnkUpdate" runat="server" />
            <asp:Label ID="_lblSettingsSaved" runat="server" />
        </p>
    </asp:Panel>
</div>
