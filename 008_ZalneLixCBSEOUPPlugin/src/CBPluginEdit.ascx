<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.CB.SEOUP.Plugin.CBPluginEdit, ZalneLix.CB.SEOUP.Plugin" %>
<table>
    <tr>
        <td></td>
        <td><asp:CheckBox ID="_chbCapitalsURLToSmallLetters" runat="server" Text="Addresses in lower case" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:LinkButton ID="_lnkUpdate" runat="server" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:Button ID="_btnDeleteRules" runat="server" /></td>
    </tr>
</table>
