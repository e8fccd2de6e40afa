<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.Editors.DeleteUserEditor" %>
<asp:Panel ID="pnlMessage" runat="server" />
<asp:CheckBox ID="cbNotifyUser" runat="server" Text="Notify the user" /><br />
<asp:CheckBox ID="cbDeleteAdmin" runat="server" Text="Delete administrators too" />
