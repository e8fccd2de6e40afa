<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserMediaComponents.MyVideo.ManageVideos" %>
<%@ Register TagPrefix="umc" TagName="Licensing" Src="~/DesktopModules/ZalneLix.UserMediaComponents/Utilities/LicensingControl.ascx" %>
<umc:Licensing ID="_ctlLicensing" runat="server" />
<asp:DataList ID="_dlVideos" runat="server">
    <ItemTemplate>
        <asp:HyperLink ID="_hypOpen" runat="server" />
        <asp:LinkButton ID="_lnkDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("Item") %>' Text="Delete" CausesValidation="false" />
    </ItemTemplate>
</asp:DataList>
<asp:Panel ID="_pnlUpload" runat="server">
    <table>
        <tr>
            <td>Title</td>
            <td><asp:TextBox ID="_txbVideoTitle" runat="server" /></td>
        </tr>
        <tr>
            <td>Source</td>
            <td><asp:RadioButtonList ID="_rblSource" runat="server" AutoPostBack="true" RepeatDirection="Horizontal" /></td>
        </tr>
        <tr id="_trFile" runat="server">
            <td>File</td>
            <td>
                <asp:FileUpload ID="_fuVideo" runat="server" />
                <asp:Label ID="_lblNoCodecs" runat="server" Visible="false" Text="Uploading is off: the video codecs are not installed." />
                <asp:CustomValidator ID="_valExt" runat="server" Display="Dynamic" ErrorMessage="This file type is not allowed." />
            </td>
        </tr>
        <tr id="_trUrl" runat="server" visible="false">
            <td>Address</td>
            <td><asp:TextBox ID="_txbUrl" runat="server" Text="http://" Columns="50" /></td>
        </tr>
    </table>
    <asp:LinkButton ID="_lnkSave" runat="server" Text="Save" />
</asp:Panel>
