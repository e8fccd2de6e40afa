<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UserMediaComponents.MyVideo.MyPix.EditMyPix" %>
<table>
    <tr>
        <td>Largest picture width</td>
        <td>
            <asp:TextBox ID="_txtPicWidth" runat="server" />
            <asp:RegularExpressionValidator ID="_val1" runat="server" ControlToValidate="_txtPicWidth" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Largest picture height</td>
        <td>
            <asp:TextBox ID="_txtPicHeight" runat="server" />
            <asp:RegularExpressionValidator ID="_val2" runat="server" ControlToValidate="_txtPicHeight" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Thumbnail width</td>
        <td>
            <asp:TextBox ID="_txtTumbWidth" runat="server" />
            <asp:RegularExpressionValidator ID="_val3" runat="server" ControlToValidate="_txtTumbWidth" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Thumbnail height</td>
        <td>
            <asp:TextBox ID="_txtTumbHeight" runat="server" />
            <asp:RegularExpressionValidator ID="_val4" runat="server" ControlToValidate="_txtTumbHeight" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Pictures a user may have</td>
        <td>
            <asp:TextBox ID="_txtPhotoLimit" runat="server" />
            <asp:RegularExpressionValidator ID="_val5" runat="server" ControlToValidate="_txtPhotoLimit" ValidationExpression="^\d+$" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td>Upload in the profile</td>
        <td><asp:CheckBox ID="_chkProfileUpload" runat="server" /></td>
    </tr>
    <tr>
        <td>Resize to</td>
        <td>
            <asp:CheckBox ID="_chResize" runat="server" />
            <asp:TextBox ID="_txbResWidth" runat="server" /> x <asp:TextBox ID="_txbResHeight" runat="server" />
        </td>
    </tr>
    <tr>
        <td>Titles</td>
        <td><asp:CheckBox ID="_chkAllowTitles" runat="server" /></td>
    </tr>
</table>
<asp:LinkButton ID="_cmdUpdate" runat="server" Text="Update" OnClick="cmdUpdate_Click" />
<asp:LinkButton ID="_cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
