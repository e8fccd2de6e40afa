<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.Actions.UMS_Action_RolesEditor" %>
<asp:ListBox ID="_listBox2" runat="server" />
<asp:ListBox ID="_lbxDeleteRole" runat="server" />
<asp:ListBox ID="_lbxRoles" runat="server" />
<asp:ListBox ID="_lbxAddRole" runat="server" />
<asp:Panel ID="_pnlMessage" runat="server" />
<asp:ImageButton ID="_imbAddToRemove" runat="server" />
<asp:ImageButton ID="_imgDeleteFromRemove" runat="server" />
<asp:ImageButton ID="_imbAddToSet" runat="server" />
<asp:ImageButton ID="_imbDeleteFromSet" runat="server" />
