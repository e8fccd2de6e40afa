<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QueryManagerEdit" %>
<asp:Panel ID="pnlMessage" runat="server" />
<table>
    <tr><td>Name</td><td><asp:TextBox ID="tbxQueryName" runat="server" Columns="50" /></td></tr>
    <tr><td>Description</td><td><asp:TextBox ID="tbxQueryDescription" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></td></tr>
    <tr><td>Query</td><td><asp:TextBox ID="tbxQueryText" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /></td></tr>
</table>
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" />
<asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" CausesValidation="false" />
