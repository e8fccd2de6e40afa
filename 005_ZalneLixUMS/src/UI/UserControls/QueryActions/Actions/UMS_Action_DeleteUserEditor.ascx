<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.Actions.UMS_Action_DeleteUserEditor" %>
<asp:CheckBox ID="_cbNotifyUser" runat="server" />
<asp:CheckBox ID="_cbDeleteAdmin" runat="server" />
<asp:Panel ID="_pnlMessage" runat="server" />
