<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.UI.UserControls.GlobalOptions" %>
E-mail for error notices <asp:TextBox ID="_txtEmailForErrorsNotify" runat="server" Columns="40" />
<asp:LinkButton ID="_lnkUpdate" runat="server" Text="Update" />
