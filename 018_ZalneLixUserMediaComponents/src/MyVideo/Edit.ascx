<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UserMediaComponents.MyVideo.EditMyVideo" %>
<table>
    <tr>
        <td>Window width</td>
        <td>
            <asp:TextBox ID="txtWindowWidth" runat="server" />
            <asp:RegularExpressionValidator ID="val1" runat="server" ControlToValidate="txtWindowWidth" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Window height</td>
        <td>
            <asp:TextBox ID="txtWindowHeight" runat="server" />
            <asp:RegularExpressionValidator ID="val2" runat="server" ControlToValidate="txtWindowHeight" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Videos a user may have</td>
        <td>
            <asp:TextBox ID="txtVideoLimit" runat="server" />
            <asp:RegularExpressionValidator ID="val3" runat="server" ControlToValidate="txtVideoLimit" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Video quality</td>
        <td><asp:DropDownList ID="ddVideoQuality" runat="server" /></td>
    </tr>
    <tr>
        <td>Play at once</td>
        <td><asp:CheckBox ID="_chkAutoplay" runat="server" /></td>
    </tr>
    <tr>
        <td>Upload in the profile</td>
        <td><asp:CheckBox ID="_chkProfileUpload" runat="server" /></td>
    </tr>
    <tr>
        <td>Advanced upload (progress)</td>
        <td><asp:CheckBox ID="_chkAdvancedUpload" runat="server" /></td>
    </tr>
    <tr>
        <td>Upload limit (MB)</td>
        <td><asp:TextBox ID="txbUploadLimit" runat="server" /></td>
    </tr>
</table>
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" OnClick="cmdUpdate_Click" />
<asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
