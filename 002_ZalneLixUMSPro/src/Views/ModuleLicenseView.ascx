<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.ModuleLicenseView" %>
<asp:Panel ID="_pnlBuyLicense" runat="server">
    <asp:HyperLink ID="_hlBuyLicense" runat="server" Text="Buy a licence" />
</asp:Panel>
<p><asp:Literal ID="_litEvaldDaysInUse" runat="server" /></p>
<table>
    <tr><td><asp:Label ID="lblEnterLicenseKey" runat="server" Text="Licence key" AssociatedControlID="_txtLicenseKey" /></td><td><asp:TextBox ID="_txtLicenseKey" runat="server" /></td></tr>
    <tr><td><asp:Label ID="lblOffline" runat="server" Text="Offline registration" AssociatedControlID="_chkOffline" /></td><td><asp:CheckBox ID="_chkOffline" runat="server" /></td></tr>
    <tr><td><asp:Label ID="lblEnterLicenseOfflineKey" runat="server" Text="Offline key" AssociatedControlID="_txtLicenseOfflineKey" /></td><td><asp:TextBox ID="_txtLicenseOfflineKey" runat="server" /></td></tr>
    <tr><td><asp:Label ID="lblEnterVerifyKey" runat="server" Text="Verification code" AssociatedControlID="_txtEnterVerifyKey" /></td><td><asp:TextBox ID="_txtEnterVerifyKey" runat="server" /></td></tr>
</table>
<div id="_trRegisterLinkPanel" runat="server"><asp:Label ID="_lblRegisterInfo" runat="server" /> <asp:HyperLink ID="_hlRegisterLink" runat="server" /></div>
<div id="_trProperLicense" runat="server"><asp:Label ID="_lblProperLicense" runat="server" /> <asp:HyperLink ID="_hlProperLicense" runat="server" /></div>
<asp:Button ID="_btnCheck" runat="server" Text="Register" OnClick="OnSaveButtonClick" />
<asp:LinkButton ID="lnkReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
