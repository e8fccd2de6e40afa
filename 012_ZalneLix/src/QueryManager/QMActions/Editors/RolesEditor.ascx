<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.Editors.RolesEditor" %>
<asp:Panel ID="pnlMessage" runat="server" />
<table>
    <tr><td>Roles to remove</td><td>Portal roles</td><td>Roles to set</td></tr>
    <tr>
        <td><asp:ListBox ID="lbxDeleteRole" runat="server" Rows="8" SelectionMode="Multiple" /></td>
        <td>
            <asp:LinkButton ID="lbtnAddToRemove" runat="server" Text="&lt; remove" />
            <asp:ImageButton ID="ImageButton1" runat="server" AlternateText="&lt;" />
            <asp:ImageButton ID="ImageButton2" runat="server" AlternateText="&gt;" />
            <asp:LinkButton ID="lbtnDeleteFromRemove" runat="server" Text="&gt;" /><br />
            <asp:ListBox ID="lbxRoles" runat="server" Rows="8" SelectionMode="Multiple" /><br />
            <asp:LinkButton ID="lbtnDeleteFromSet" runat="server" Text="&lt;" />
            <asp:ImageButton ID="ImageButton4" runat="server" AlternateText="&lt;" />
            <asp:ImageButton ID="ImageButton3" runat="server" AlternateText="&gt;" />
            <asp:LinkButton ID="lbtnAddToSet" runat="server" Text="set &gt;" />
        </td>
        <td><asp:ListBox ID="lbxAddRole" runat="server" Rows="8" SelectionMode="Multiple" /></td>
    </tr>
</table>
