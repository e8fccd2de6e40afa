<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_DetailView" %>
<asp:Literal ID="_litStyle" runat="server" />
<asp:PlaceHolder ID="_phRadWindow" runat="server" />
<asp:PlaceHolder ID="_placeholder1" runat="server">
    <asp:Literal ID="_literal1" runat="server" />
</asp:PlaceHolder>
<asp:HyperLink ID="_hlReturn" runat="server" />
