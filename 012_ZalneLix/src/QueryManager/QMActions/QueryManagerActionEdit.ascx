<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.QueryManagerEdit" %>
<%@ Register TagPrefix="qm" TagName="Editors" Src="Editors/QMAEditors.ascx" %>
<%@ Register TagPrefix="qm" TagName="Schedule" Src="../AdvancedScheduler/ASEdit.ascx" %>
<asp:Panel ID="pnlMessage" runat="server" />
<table>
    <tr><td>Name</td><td><asp:TextBox ID="tbxActionQueryName" runat="server" Columns="50" /></td></tr>
    <tr><td>Query</td><td><asp:DropDownList ID="ddlChooseQuery" runat="server" /></td></tr>
    <tr><td>Action</td><td><asp:DropDownList ID="ddlChooseAction" runat="server" AutoPostBack="true" /></td></tr>
</table>
<qm:Editors ID="QMAEditors" runat="server" />
<qm:Schedule ID="ASEdit" runat="server" />
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" />
<asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" CausesValidation="false" />
