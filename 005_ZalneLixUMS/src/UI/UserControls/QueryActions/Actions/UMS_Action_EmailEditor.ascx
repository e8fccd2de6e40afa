<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.Actions.UMS_Action_EmailEditor" %>
<asp:TextBox ID="_txtToAddress" runat="server" />
<asp:TextBox ID="_txtCcAddress" runat="server" />
<asp:TextBox ID="_txtBccAddress" runat="server" />
<asp:TextBox ID="_txtFromAddress" runat="server" />
<asp:TextBox ID="_txtSubject" runat="server" />
<asp:TextBox ID="_txtEmailBody" runat="server" />
<asp:Panel ID="_pnlMessage" runat="server" />
