<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.Editors.EmailEditor" %>
<asp:Panel ID="pnlMessage" runat="server" />
<table>
    <tr><td>To</td><td><asp:TextBox ID="txtToAddress" runat="server" Columns="50" /></td></tr>
    <tr><td>Cc</td><td><asp:TextBox ID="txtCcAddress" runat="server" Columns="50" /></td></tr>
    <tr><td>Bcc</td><td><asp:TextBox ID="txtBccAddress" runat="server" Columns="50" /></td></tr>
    <tr><td>From</td><td><asp:TextBox ID="txtFromAddress" runat="server" Columns="50" /></td></tr>
    <tr><td>Subject</td><td><asp:TextBox ID="txtSubject" runat="server" Columns="50" /></td></tr>
    <tr><td>Body (${Column} is the row's value)</td><td><asp:TextBox ID="txtEmailBody" runat="server" TextMode="MultiLine" Rows="6" Columns="50" /></td></tr>
</table>
