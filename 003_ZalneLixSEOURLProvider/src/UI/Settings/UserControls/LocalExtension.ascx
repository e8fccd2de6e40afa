<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.LocalExtension" %>
<div>
    <p><asp:Button ID="_cmdEnableLocalization" runat="server" /></p>
    <table>
        <tr><td>Portal</td><td><asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" /></td></tr>
        <tr><td>Language</td><td><asp:DropDownList ID="_ddlPortalLang" runat="server" AutoPostBack="true" /></td></tr>
        <tr><td>Enabled for this portal</td><td><asp:CheckBox ID="_chkLEPortalEnabled" runat="server" /></td></tr>
        <tr><td>Home page</td><td><asp:DropDownList ID="_ddlHomeTabId" runat="server" /></td></tr>
        <tr><td>Login page</td><td><asp:DropDownList ID="_ddlLoginTabId" runat="server" /></td></tr>
        <tr><td>User page</td><td><asp:DropDownList ID="_ddlUserTabId" runat="server" /></td></tr>
        <tr><td>Registration page</td><td><asp:DropDownList ID="_ddlRegisterTabId" runat="server" /></td></tr>
        <tr><td>Splash page</td><td><asp:DropDownList ID="_ddlSplashTabId" runat="server" /></td></tr>
        <tr><td>After login</td><td><asp:DropDownList ID="_ddlAfterLoginTabId" runat="server" /></td></tr>
        <tr><td>After logout</td><td><asp:DropDownList ID="_ddlAfterLogoutTabId" runat="server" /></td></tr>
        <tr><td>After registration</td><td><asp:DropDownList ID="_ddlAfterRegistrationTabId" runat="server" /></td></tr>
    </table>
    <p>
        <asp:LinkButton ID="_cmdSave" runat="server" />
        <asp:Label ID="_lblSettingsSaved" runat="server" />
    </p>
</div>
