<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserRoles" %>
<html><body><form id="form1" runat="server">
<asp:GridView ID="_grdRoles" runat="server" />
<asp:Label ID="_lblUserName" runat="server" />
</form></body></html>
