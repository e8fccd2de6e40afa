<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserMediaComponents.Utilities.LicensingControl" %>
<table id="_tblTrial" runat="server" visible="false">
    <tr>
        <td>
            <asp:Label ID="_lblTrial" runat="server" />
            <asp:LinkButton ID="_lnkRegTrial" runat="server" Text="Register" CausesValidation="false" />
        </td>
    </tr>
</table>
<table id="_tblReg" runat="server" visible="false">
    <tr>
        <td>
            Licence key <asp:TextBox ID="_txbLicenseKey" runat="server" Columns="40" />
            <asp:LinkButton ID="_lnkRegister" runat="server" Text="Register" CausesValidation="false" />
            <asp:LinkButton ID="_lnkReg" runat="server" Text="Get a licence key" CausesValidation="false" />
            <asp:HyperLink ID="_lnkBuy" runat="server" Text="Buy" />
        </td>
    </tr>
</table>
