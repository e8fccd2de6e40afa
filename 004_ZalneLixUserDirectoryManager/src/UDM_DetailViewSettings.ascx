<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_DetailViewSettings" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<ca:TabStrip ID="_tbstrMain" runat="server" MultiPageId="_mpMain">
    <ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab /><ca:TabStripTab />
</ca:TabStrip>
<ca:MultiPage ID="_mpMain" runat="server">
    <ca:PageView runat="server">
        <table>
            <tr><td>Thumbnail</td><td><asp:TextBox ID="_txbThumbWidth" runat="server" /> x <asp:TextBox ID="_txbThumbHeight" runat="server" /></td></tr>
            <tr><td>Photo</td><td><asp:RadioButtonList ID="_rblPhotoSize" runat="server"><asp:ListItem Value="O" /><asp:ListItem Value="T" /></asp:RadioButtonList></td></tr>
            <tr><td>Profile view permission</td><td><asp:RadioButtonList ID="_rblViewPerm" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="0" /></asp:RadioButtonList></td></tr>
            <tr><td>MyPix</td><td><asp:RadioButtonList ID="_rblMyPixImg" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:RadioButtonList></td></tr>
        </table>
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:ListBox ID="_lbxTemplates" runat="server" />
        <asp:LinkButton ID="_btnEditTemplate" runat="server" Text="Edit" OnClick="btnEditTemplate_Click" /> <asp:LinkButton ID="_btnDeleteTemplate" runat="server" Text="Delete" OnClick="btnDeleteTemplate_Click" />
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:TextBox ID="_txtTemplateName" runat="server" />
        <dnn:TextEditor ID="_txtTemplate" runat="server" />
        <asp:Panel ID="_pnlFields" runat="server" />
        <asp:LinkButton ID="_lnkSaveTemplate" runat="server" Text="Save template" />
    </ca:PageView>
    <ca:PageView runat="server">
        <table><tr><td id="_trChk" runat="server"></td></tr></table>
    </ca:PageView>
    <ca:PageView runat="server">
        <asp:HyperLink ID="_hyperLink1" runat="server" />
    </ca:PageView>
</ca:MultiPage>
<asp:LinkButton ID="_lnkUpdate" runat="server" Text="Update" /> <asp:LinkButton ID="_lnkCancel" runat="server" Text="Cancel" />
