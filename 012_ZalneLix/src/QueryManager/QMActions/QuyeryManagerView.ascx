<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.QueryManagerView" %>
<asp:Panel ID="pnlMessage" runat="server" />
<asp:ListBox ID="lbxActionsQueries" runat="server" Rows="10" /><br />
<asp:CheckBox ID="cbxShowQueryText" runat="server" Visible="false" />
<asp:LinkButton ID="btnAddActionQuery" runat="server" Text="Add defined action" />
<asp:LinkButton ID="btnEditActionQuery" runat="server" Text="Edit" />
<asp:LinkButton ID="btnCopyActionQuery" runat="server" Text="Copy" />
<asp:LinkButton ID="btnDeleteActionQuery" runat="server" Text="Delete" />
<asp:LinkButton ID="btnExecuteActionQuery" runat="server" Text="Execute" />
<asp:DataGrid ID="dlsResults" runat="server" AutoGenerateColumns="true" />
