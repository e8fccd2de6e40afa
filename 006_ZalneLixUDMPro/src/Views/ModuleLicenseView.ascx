<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.ModuleLicenseView" %>
<asp:Panel ID="_pnlBuyLicense" runat="server"><asp:HyperLink ID="_hlBuyLicense" runat="server" Text="Buy a licence" /></asp:Panel>
<p><asp:Literal ID="_litEvaldDaysInUse" runat="server" /></p>
<p><asp:Label ID="lblEnterLicenseKey" runat="server" AssociatedControlID="_txtLicenseKey" Text="Licence key" /> <asp:TextBox ID="_txtLicenseKey" runat="server" Text='<%# Model.ModuleLicense %>' /></p>
<p><asp:Label ID="lblOffline" runat="server" AssociatedControlID="_chkOffline" Text="Offline registration" /> <asp:CheckBox ID="_chkOffline" runat="server" /></p>
<p><asp:Label ID="lblEnterLicenseOfflineKey" runat="server" AssociatedControlID="_txtLicenseOfflineKey" Text="Offline key" /> <asp:TextBox ID="_txtLicenseOfflineKey" runat="server" /></p>
<p><asp:Label ID="lblEnterVerifyKey" runat="server" AssociatedControlID="_txtEnterVerifyKey" Text="Verification key" /> <asp:TextBox ID="_txtEnterVerifyKey" runat="server" /></p>
<p id="_trRegisterLinkPanel" runat="server"><asp:Label ID="_lblRegisterInfo" runat="server" /> <asp:HyperLink ID="_hlRegisterLink" runat="server" /></p>
<p id="_trProperLicense" runat="server"><asp:Label ID="_lblProperLicense" runat="server" /> <asp:HyperLink ID="_hlProperLicense" runat="server" /></p>
<asp:Button ID="_btnCheck" runat="server" Text="Register" OnClick="OnSaveButtonClick" />
<asp:LinkButton ID="_btnReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
