<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserRoles" %>
<html><body><form id="form1" runat="server">
<asp:GridView ID="_grdRoles" runat="server" AutoGenerateColumns="false"><Columns><asp:BoundField DataField="RoleName" HeaderText="Role" /><asp:BoundField DataField="EffectiveDate" HeaderText="Effective" /><asp:BoundField DataField="ExpiryDate" HeaderText="Expires" /></Columns></asp:GridView>
<asp:Label ID="_lblUserName" runat="server" />
</form></body></html>
