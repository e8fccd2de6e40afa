<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_SearchResultSettings" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<ca:TabStrip ID="tbstrMain" runat="server" MultiPageId="mpMain">
    <ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab />
</ca:TabStrip>
<ca:MultiPage ID="mpMain" runat="server">
    <ca:PageView runat="server">
        <asp:Table ID="mainTable" runat="server" />
    </ca:PageView>
    <ca:PageView runat="server">
        <table>
            <tr><td>Width</td><td><asp:TextBox ID="txtWidth" runat="server" /></td></tr>
            <tr><td>Height</td><td><asp:TextBox ID="txtHeight" runat="server" /></td></tr>
            <tr><td>Page size</td><td><asp:TextBox ID="txtPageSize" runat="server" /></td></tr>
            <tr><td>Pager</td><td><asp:DropDownList ID="_ddlPagerStyle" runat="server"><asp:ListItem Value="Slider" /><asp:ListItem Value="Numbered" /><asp:ListItem Value="Buttons" /></asp:DropDownList></td></tr>
            <tr><td>Roles</td><td><asp:RadioButtonList ID="rblOperator" runat="server"><asp:ListItem Value="AND" /><asp:ListItem Value="OR" /></asp:RadioButtonList></td></tr>
            <tr><td>Search</td><td><asp:RadioButtonList ID="rblSearchOperator" runat="server"><asp:ListItem Value="AND" /><asp:ListItem Value="OR" /></asp:RadioButtonList></td></tr>
            <tr><td>Detail view</td><td><asp:RadioButtonList ID="rblDetailView" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList> <asp:DropDownList ID="_ddlDetailViewTabs" runat="server" DataTextField="TabName" DataValueField="TabID" /></td></tr>
            <tr><td>Edit</td><td><asp:RadioButtonList ID="rblAllowEdit" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
            <tr><td>Export</td><td><asp:RadioButtonList ID="rblExport" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
            <tr><td>Profile view permission</td><td><asp:RadioButtonList ID="rblViewPerm" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
            <tr><td>Profile links</td><td><asp:RadioButtonList ID="rbllblShowDNNFusion" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
            <tr><td>Dynamic Registration</td><td><asp:RadioButtonList ID="rblIntegrateDR" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList>
                <asp:DropDownList ID="ddDRTab" runat="server" AutoPostBack="true" DataTextField="TabName" DataValueField="TabID" OnSelectedIndexChanged="ddDRTab_SelectedIndexChanged" />
                <asp:DropDownList ID="ddDRModule" runat="server" DataTextField="ModuleTitle" DataValueField="ModuleID" /></td></tr>
        </table>
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:CheckBoxList ID="chklRoles" runat="server" /> <asp:CheckBoxList ID="chklExcludeRoles" runat="server" />
    </ca:PageView>
</ca:MultiPage>
<asp:HyperLink ID="HyperLink1" runat="server" />
<asp:LinkButton ID="lnkUpdate" runat="server" Text="Update" /> <asp:LinkButton ID="lnkCancel" runat="server" Text="Cancel" />
