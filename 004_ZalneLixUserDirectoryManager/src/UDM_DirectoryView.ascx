<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_DirectoryView" %>
<asp:Literal ID="_litStyle" runat="server" />
<asp:PlaceHolder ID="_phRadWindow" runat="server" />
<table id="_mainTable" runat="server">
    <tr id="_tr1" runat="server">
        <td><asp:DropDownList ID="_ddSearch1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch1_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator1" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch1" runat="server" /><asp:HyperLink ID="_cmdCalendar1" runat="server" /></td>
        <td><asp:DropDownList ID="_ddPropValue1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue1_OnSelectedIndexChanged" /></td>
    </tr>
    <tr id="_tr2" runat="server">
        <td><asp:DropDownList ID="_ddSearch2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch2_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator2" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch2" runat="server" /><asp:HyperLink ID="_cmdCalendar2" runat="server" /></td>
        <td><asp:DropDownList ID="_ddPropValue2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue2_OnSelectedIndexChanged" /></td>
    </tr>
    <tr id="_tr3" runat="server">
        <td><asp:DropDownList ID="_ddSearch3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch3_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="_ddOperator3" runat="server" /></td>
        <td><asp:TextBox ID="_txtSearch3" runat="server" /><asp:HyperLink ID="_cmdCalendar3" runat="server" /></td>
        <td><asp:DropDownList ID="_ddPropValue3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue3_OnSelectedIndexChanged" /></td>
    </tr>
    <tr>
        <td id="_tdSearch" runat="server" colspan="4"><asp:HyperLink ID="_hypSearch" runat="server" NavigateUrl="javascript:void(0);" /></td>
    </tr>
</table>
<asp:CheckBoxList ID="_chkRoles" runat="server" Visible="false" />
<asp:PlaceHolder ID="_placeholder1" runat="server" />
<asp:HyperLink ID="_hyperLink1" runat="server" />
<div id="<%= ClientID %>_result"><asp:Label ID="_lblResult" runat="server" /></div>
