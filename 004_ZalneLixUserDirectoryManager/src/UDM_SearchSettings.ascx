<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_SearchSettings" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<ca:TabStrip ID="_tbstrMain" runat="server" MultiPageId="_mpMain">
    <ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab />
</ca:TabStrip>
<ca:MultiPage ID="_mpMain" runat="server">
    <ca:PageView runat="server">
        <table>
            <tr><td>Result page</td><td><asp:DropDownList ID="_ddTabs" runat="server" DataTextField="TabName" DataValueField="TabID" /></td></tr>
            <tr><td>Rows</td><td><asp:CheckBox ID="_chkSearchActive1" runat="server" /><asp:CheckBox ID="_chkSearchActive2" runat="server" /><asp:CheckBox ID="_chkSearchActive3" runat="server" /></td></tr>
        </table>
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:RadioButtonList ID="_rblSuggesting" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList>
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:LinkButton ID="_unselect1" runat="server" Text="1" /> <asp:LinkButton ID="_unselect2" runat="server" Text="2" /> <asp:LinkButton ID="_unselect3" runat="server" Text="3" />
        <asp:Table ID="_mainTable" runat="server" />
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:CheckBoxList ID="_cblOperators1" runat="server" /><asp:CheckBoxList ID="_cblOperators2" runat="server" /><asp:CheckBoxList ID="_cblOperators3" runat="server" />
    </ca:PageView>
    <ca:PageView runat="server" />
</ca:MultiPage>
<asp:LinkButton ID="_lnkUpdate" runat="server" Text="Update" /> <asp:LinkButton ID="_lnkCancel" runat="server" Text="Cancel" />
