<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserMediaComponents.MyAudio.ManageAudios" %>
<%@ Register TagPrefix="umc" TagName="Licensing" Src="~/DesktopModules/ZalneLix.UserMediaComponents/Utilities/LicensingControl.ascx" %>
<umc:Licensing ID="_ctlLicensing" runat="server" />
<asp:DataList ID="_dlAudios" runat="server">
    <ItemTemplate>
        <asp:HyperLink ID="_hypOpen" runat="server" />
        <asp:LinkButton ID="_lnkDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("MediaID") %>' Text="Delete" CausesValidation="false" />
    </ItemTemplate>
</asp:DataList>
<asp:Panel ID="_pnlUpload" runat="server">
    Title <asp:TextBox ID="_txbAudioTitle" runat="server" />
    <asp:FileUpload ID="_fuAudio" runat="server" />
    <asp:CustomValidator ID="_valExt" runat="server" Display="Dynamic" ErrorMessage="This file type is not allowed." />
    <asp:LinkButton ID="_lnkSave" runat="server" Text="Save" />
</asp:Panel>
