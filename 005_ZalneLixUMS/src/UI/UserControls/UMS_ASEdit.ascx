<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_ASEdit" %>
<asp:LinkButton ID="_cmdUpdate" runat="server" ValidationGroup="ASEdit" />
<asp:Panel ID="_pnlMessage" runat="server" />
<asp:LinkButton ID="_cmdCancel" runat="server" />
<asp:TextBox ID="_txtDateStart" runat="server" />
<asp:CheckBox ID="_cbxDateStart" runat="server" />
<asp:HyperLink ID="_cmdDateStart" runat="server" />
<asp:CheckBox ID="_cbxDateEnd" runat="server" />
<asp:CheckBox ID="_cbxMonday" runat="server" />
<asp:CheckBox ID="_cbxTuesday" runat="server" />
<asp:CheckBox ID="_cbxWednesday" runat="server" />
<asp:CheckBox ID="_cbxThursday" runat="server" />
<asp:CheckBox ID="_cbxFriday" runat="server" />
<asp:CheckBox ID="_cbxSaturday" runat="server" />
<asp:CheckBox ID="_cbxSunday" runat="server" />
<asp:TextBox ID="_txtRepeat" runat="server" />
<asp:DropDownList ID="_ddlRepeat" runat="server"><asp:ListItem Value="mi">Minutes</asp:ListItem><asp:ListItem Value="h">Hours</asp:ListItem><asp:ListItem Value="d">Days</asp:ListItem><asp:ListItem Value="w">Weeks</asp:ListItem><asp:ListItem Value="m">Months</asp:ListItem></asp:DropDownList>
<asp:TextBox ID="_txtDateStartHour" runat="server" />
<asp:TextBox ID="_txtDateStartMinute" runat="server" />
<asp:TextBox ID="_txtDateEndHour" runat="server" />
<asp:TextBox ID="_txtDateEnd" runat="server" />
<asp:TextBox ID="_txtDateEndMinute" runat="server" />
<asp:CustomValidator ID="_valDayOfWeek" runat="server" ValidationGroup="ASEdit" />
<asp:RadioButton ID="_rbtDayOfWeek" runat="server" />
<asp:RadioButton ID="_rbtRepeat" runat="server" />
<asp:CheckBox ID="_cbxEnabled" runat="server" />
<asp:HyperLink ID="_cmdDateEnd" runat="server" />
<asp:CustomValidator ID="_valDateStartCustom" runat="server" ValidationGroup="ASEdit" />
<asp:CustomValidator ID="_valDateEndCustom" runat="server" ValidationGroup="ASEdit" />
<asp:CustomValidator ID="_valRepeat" runat="server" ValidationGroup="ASEdit" />
<asp:RadioButton ID="_rbtOnce" runat="server" />
<asp:CustomValidator ID="_valOnce" runat="server" ValidationGroup="ASEdit" />
<asp:Panel ID="_pnlSchedulerConfig" runat="server" />
<table id="_tblEnable" runat="server"><tr><td></td></tr></table>
