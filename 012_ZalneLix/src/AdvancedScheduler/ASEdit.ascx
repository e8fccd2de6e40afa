<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.AdvancedScheduler.ASEdit" %>
<asp:CheckBox ID="cbxEnabled" runat="server" Text="Scheduled" AutoPostBack="true" />
<asp:Panel ID="pnlSchedulerConfig" runat="server">
<table>
    <tr>
        <td><asp:CheckBox ID="cbxDateStart" runat="server" Text="Start" /></td>
        <td>
            <asp:TextBox ID="txtDateStart" runat="server" Columns="10" /> <asp:HyperLink ID="cmdDateStart" runat="server" Text="Calendar" />
            <asp:TextBox ID="txtDateStartHour" runat="server" Columns="2" />:<asp:TextBox ID="txtDateStartMinute" runat="server" Columns="2" />
            <asp:CustomValidator ID="valDateStartCustom" runat="server" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td><asp:CheckBox ID="cbxDateEnd" runat="server" Text="End" /></td>
        <td>
            <asp:TextBox ID="txtDateEnd" runat="server" Columns="10" /> <asp:HyperLink ID="cmdDateEnd" runat="server" Text="Calendar" />
            <asp:TextBox ID="txtDateEndHour" runat="server" Columns="2" />:<asp:TextBox ID="txtDateEndMinute" runat="server" Columns="2" />
            <asp:CustomValidator ID="valDateEndCustom" runat="server" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td><asp:RadioButton ID="rbtOnce" runat="server" GroupName="ScheduleKind" Text="Once" /></td>
        <td><asp:CustomValidator ID="valOnce" runat="server" Display="Dynamic" /></td>
    </tr>
    <tr>
        <td><asp:RadioButton ID="rbtDayOfWeek" runat="server" GroupName="ScheduleKind" Text="On days of the week" /></td>
        <td>
            <asp:CheckBox ID="cbxMonday" runat="server" Text="Monday" />
            <asp:CheckBox ID="cbxTuesday" runat="server" Text="Tuesday" />
            <asp:CheckBox ID="cbxWednesday" runat="server" Text="Wednesday" />
            <asp:CheckBox ID="cbxThursday" runat="server" Text="Thursday" />
            <asp:CheckBox ID="cbxFriday" runat="server" Text="Friday" />
            <asp:CheckBox ID="cbxSaturday" runat="server" Text="Saturday" />
            <asp:CheckBox ID="cbxSunday" runat="server" Text="Sunday" />
            <asp:CustomValidator ID="valDayOfWeek" runat="server" Display="Dynamic" />
        </td>
    </tr>
    <tr>
        <td><asp:RadioButton ID="rbtRepeat" runat="server" GroupName="ScheduleKind" Text="Repeat every" /></td>
        <td>
            <asp:TextBox ID="txtRepeat" runat="server" Columns="4" />
            <asp:DropDownList ID="ddlRepeat" runat="server">
                <asp:ListItem Value="mi" Text="minutes" />
                <asp:ListItem Value="h" Text="hours" />
                <asp:ListItem Value="d" Text="days" />
                <asp:ListItem Value="w" Text="weeks" />
                <asp:ListItem Value="m" Text="months" />
                <asp:ListItem Value="y" Text="years" />
            </asp:DropDownList>
            <asp:CustomValidator ID="valRepeat" runat="server" Display="Dynamic" />
        </td>
    </tr>
</table>
</asp:Panel>
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" Visible="false" />
<asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" Visible="false" CausesValidation="false" />
