<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UDM.SearchSkinObject.UDM_Search_SO" %>
<table id="_mainTable" runat="server">
    <tr id="_tr1" runat="server">
        <td><asp:DropDownList ID="_ddSearch1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch1_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator1" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch1" runat="server" /><asp:HyperLink ID="_cmdCalendar1" runat="server" /></td>
    </tr>
    <tr id="_tr2" runat="server">
        <td><asp:DropDownList ID="_ddSearch2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch2_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator2" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch2" runat="server" /><asp:HyperLink ID="_cmdCalendar2" runat="server" /></td>
    </tr>
    <tr id="_tr3" runat="server">
        <td><asp:DropDownList ID="_ddSearch3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch3_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator3" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch3" runat="server" /><asp:HyperLink ID="_cmdCalendar3" runat="server" /></td>
    </tr>
    <tr>
        <td colspan="3"><asp:Button ID="_lnkSearch" runat="server" /></td>
    </tr>
</table>
<asp:Panel ID="_pnlAlert" runat="server" Visible="false"><asp:Label ID="_lblAlert" runat="server" /></asp:Panel>
