<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserMediaComponents.MyPix.ManageImages" %>
<%@ Register TagPrefix="umc" TagName="Licensing" Src="~/DesktopModules/ZalneLix.UserMediaComponents/Utilities/LicensingControl.ascx" %>
<umc:Licensing ID="_ctlLicensing" runat="server" />
<asp:DataList ID="_dlImages" runat="server" RepeatDirection="Horizontal">
    <ItemTemplate>
        <asp:Literal ID="_litImage" runat="server" />
        <asp:Label ID="_lblTitle" runat="server" Visible="false" />
        <asp:LinkButton ID="_lnkDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("Item") %>' Text="Delete" CausesValidation="false" />
    </ItemTemplate>
</asp:DataList>
<asp:Panel ID="_pnlUpload" runat="server">
    <table>
        <tr id="_trTitle" runat="server">
            <td>Title</td>
            <td><asp:TextBox ID="_txbPicTitle" runat="server" /></td>
        </tr>
        <tr>
            <td>Picture</td>
            <td>
                <asp:FileUpload ID="_fuImage" runat="server" />
                <asp:CustomValidator ID="_valExt" runat="server" Display="Dynamic" ErrorMessage="This file type is not allowed." />
            </td>
        </tr>
    </table>
    <asp:LinkButton ID="_lnkSaveImage" runat="server" Text="Save" />
</asp:Panel>
