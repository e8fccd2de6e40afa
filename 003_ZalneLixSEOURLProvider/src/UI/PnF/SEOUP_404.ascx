<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.PnF.SEOUP_404" %>
<div><asp:Literal ID="_lit404Text" runat="server" /></div>
<asp:Literal ID="_litBR" runat="server" Text="<br />" />
<div>
    <asp:Button ID="_btnDisableEnableSEOUP" runat="server" />
    <asp:Button ID="_cmdEnableLocalization" runat="server" />
</div>
