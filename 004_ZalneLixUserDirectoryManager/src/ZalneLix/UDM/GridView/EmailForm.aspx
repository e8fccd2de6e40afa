<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UDM.GridView.EmailForm" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<html>
<body>
<form id="Form" runat="server">
<table>
    <tr id="_trMailFrom" runat="server">
        <td>From</td>
        <td><asp:TextBox ID="_txbMailFrom" runat="server" /></td>
    </tr>
    <tr>
        <td>Subject</td>
        <td><asp:TextBox ID="_txbSubject" runat="server" /></td>
    </tr>
    <tr>
        <td>Message</td>
        <td><asp:TextBox ID="_txbMessage" runat="server" TextMode="MultiLine" /></td>
    </tr>
    <tr id="_trCaptcha" runat="server">
        <td>Code</td>
        <td><dnn:CaptchaControl ID="_ctlCaptcha" runat="server" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:LinkButton ID="_lnkSend" runat="server" Text="Send" /></td>
    </tr>
</table>
</form>
</body>
</html>
