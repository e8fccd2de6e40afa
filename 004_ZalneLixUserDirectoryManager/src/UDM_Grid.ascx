<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_Grid" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<asp:Literal ID="_litStyle" runat="server" />
<asp:PlaceHolder ID="_phRadWindow" runat="server" />
<table id="mainTable" runat="server">
    <tr id="tr1" runat="server">
        <td><asp:DropDownList ID="ddSearch1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch1_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="ddOperator1" runat="server" /></td>
        <td><asp:TextBox ID="txtSearch1" runat="server" /><asp:HyperLink ID="cmdCalendar1" runat="server" /></td>
        <td><asp:DropDownList ID="ddPropValue1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue1_OnSelectedIndexChanged" /></td>
    </tr>
    <tr id="tr2" runat="server">
        <td><asp:DropDownList ID="ddSearch2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch2_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="ddOperator2" runat="server" /></td>
        <td><asp:TextBox ID="txtSearch2" runat="server" /><asp:HyperLink ID="cmdCalendar2" runat="server" /></td>
        <td><asp:DropDownList ID="ddPropValue2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue2_OnSelectedIndexChanged" /></td>
    </tr>
    <tr id="tr3" runat="server">
        <td><asp:DropDownList ID="ddSearch3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch3_SelectedIndexChanged" /></td>
        <td><asp:DropDownList ID="ddOperator3" runat="server" /></td>
        <td><asp:TextBox ID="txtSearch3" runat="server" /><asp:HyperLink ID="cmdCalendar3" runat="server" /></td>
        <td><asp:DropDownList ID="ddPropValue3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddPropValue3_OnSelectedIndexChanged" /></td>
    </tr>
    <tr>
        <td id="tdSearch" runat="server" colspan="4"><asp:HyperLink ID="_hypReset" runat="server" Visible="false" /></td>
    </tr>
</table>
<asp:Panel ID="maindiv" runat="server">
    <asp:Label ID="_lblLoading" runat="server" />
    <ca:Grid ID="_grdMD" runat="server" RunningMode="WebService">
        <Levels>
            <ca:GridLevel DataKeyField="id" />
        </Levels>
    </ca:Grid>
</asp:Panel>
<asp:LinkButton ID="_lnkExport" runat="server" Text="Excel" />
<asp:LinkButton ID="lnkVCExport" runat="server" Text="vCards" />
<asp:HyperLink ID="_hypExportHtml" runat="server" Text="HTML" />
<asp:HyperLink ID="_hypExportHtmlUserData" runat="server" Text="HTML (user data)" />
