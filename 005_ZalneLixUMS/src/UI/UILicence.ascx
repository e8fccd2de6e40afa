<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UILicence" %>
<asp:Literal ID="_litEvaldDaysInUse" runat="server" />
<asp:TextBox ID="_txtLicenseKey" runat="server" />
<asp:TextBox ID="_txtLicenseOfflineKey" runat="server" />
<asp:TextBox ID="_txtEnterVerifyKey" runat="server" />
<asp:CheckBox ID="_chkOffline" runat="server" />
<asp:Button ID="_btnCheck" runat="server" />
<asp:Label ID="_lblRegisterInfo" runat="server" />
<asp:Label ID="_lblProperLicense" runat="server" />
<table><tr id="_trRegisterLinkPanel" runat="server"><td></td></tr></table>
<table><tr id="_trProperLicense" runat="server"><td></td></tr></table>
<asp:HyperLink ID="_hlRegisterLink" runat="server" />
<asp:HyperLink ID="_hlProperLicense" runat="server" />
<asp:HyperLink ID="_hlBuyLicense" runat="server" />
<asp:Panel ID="_pnlBuyLicense" runat="server" />
