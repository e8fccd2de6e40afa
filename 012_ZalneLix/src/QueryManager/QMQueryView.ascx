<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMQueryView" %>
<asp:Panel ID="pnlMessage" runat="server" />
<table>
    <tr>
        <td><asp:ListBox ID="lbxQueries" runat="server" Rows="10" AutoPostBack="true" /></td>
        <td>
            <asp:CheckBox ID="cbxShowQueryText" runat="server" Text="Show query text" Checked="true" AutoPostBack="true" /><br />
            <asp:TextBox ID="tbxQueryText" runat="server" TextMode="MultiLine" Rows="5" Columns="60" ReadOnly="true" /><br />
            <asp:CheckBox ID="cbxShowQueryDescription" runat="server" Text="Show description" Checked="true" AutoPostBack="true" /><br />
            <asp:TextBox ID="tbxQueryDescription" runat="server" TextMode="MultiLine" Rows="3" Columns="60" ReadOnly="true" />
        </td>
    </tr>
</table>
<asp:LinkButton ID="btnAddQuery" runat="server" Text="Add query" />
<asp:LinkButton ID="btnEditQuery" runat="server" Text="Edit query" />
<asp:LinkButton ID="btnDelete" runat="server" Text="Delete query" />
<asp:LinkButton ID="btnExecute" runat="server" Text="Run query" />
<asp:DataGrid ID="dlsResults" runat="server" AutoGenerateColumns="true" />
