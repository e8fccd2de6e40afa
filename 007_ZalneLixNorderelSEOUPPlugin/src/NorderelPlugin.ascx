<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.Norderel.SEOUP.Plugin.NorderelPluginEdit, ZalneLix.Norderel.SEOUP.Plugin" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<table>
    <tr>
        <td>Categories</td>
        <td>
            <asp:RadioButtonList ID="_rblCategories" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="0" Text="Shop categories" />
                <asp:ListItem Value="1" Text="Advanced categories" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>URL structure</td>
        <td>
            <asp:RadioButtonList ID="_rblUrlStructure" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="0" Text="/category/product" />
                <asp:ListItem Value="1" Text="/page/category/product" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Page names</td>
        <td>
            <asp:RadioButtonList ID="_rblLocalizationSelector" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="None" Text="None" />
                <asp:ListItem Value="Apollo" Text="Apollo" />
                <asp:ListItem Value="Ealo" Text="Ealo" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:CheckBox ID="_chbCapitalsURLToSmallLetters" runat="server" Text="Addresses in lower case" /><br />
            <asp:CheckBox ID="_chkLevelOnOff" runat="server" Text="Every category level in the address" /><br />
            <asp:CheckBox ID="_chkReplaceSortFieldOnOff" runat="server" Text="Sort field in the address" /><br />
            <asp:CheckBox ID="_chkEnableWebserviceOnOff" runat="server" Text="Enable the web service" />
        </td>
    </tr>
    <tr>
        <td>Links left alone (regular expression)</td>
        <td><asp:TextBox ID="_txtRegexFilters" runat="server" Columns="80" /></td>
    </tr>
    <tr>
        <td></td>
        <td><asp:LinkButton ID="_lnkUpdate" runat="server" /></td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:Button ID="_btnDeleteRules" runat="server" />
            <asp:Button ID="_btnDeleteAndRegenerateRules" runat="server" />
            <asp:Button ID="_btnRebuildPluginCache" runat="server" />
        </td>
    </tr>
    <tr>
        <td>Scheduled rebuild every</td>
        <td>
            <asp:TextBox ID="txtTimeLapseI" runat="server" Columns="4" />
            <asp:DropDownList ID="ddlTimeLapseMeasurementI" runat="server">
                <asp:ListItem Value="s" Text="Seconds" />
                <asp:ListItem Value="m" Text="Minutes" />
                <asp:ListItem Value="h" Text="Hours" />
                <asp:ListItem Value="d" Text="Days" Selected="True" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>Retry after</td>
        <td>
            <asp:TextBox ID="txtRetryTimeLapseI" runat="server" Columns="4" />
            <asp:DropDownList ID="ddlRetryTimeLapseMeasurementI" runat="server">
                <asp:ListItem Value="s" Text="Seconds" />
                <asp:ListItem Value="m" Text="Minutes" />
                <asp:ListItem Value="h" Text="Hours" Selected="True" />
                <asp:ListItem Value="d" Text="Days" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>History kept</td>
        <td>
            <asp:DropDownList ID="ddlRetainHistoryNumI" runat="server">
                <asp:ListItem Value="0" Text="None" />
                <asp:ListItem Value="5" Text="5" />
                <asp:ListItem Value="10" Text="10" Selected="True" />
                <asp:ListItem Value="50" Text="50" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>Also run</td>
        <td>
            <asp:DropDownList ID="ddlAttachToEventI" runat="server">
                <asp:ListItem Value="" Text="None" />
                <asp:ListItem Value="APPLICATION_START" Text="At application start" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:LinkButton ID="cmdAddImportToSchedule" runat="server" Text="Add to schedule" />
            <dnn:LabelControl ID="lblAddImportToScheduleError" runat="server" Visible="false" />
        </td>
    </tr>
</table>
