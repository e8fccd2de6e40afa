<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Actions" %>
<%@ Register TagPrefix="cas" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<asp:TextBox ID="_txbDate" runat="server" />
<asp:HyperLink ID="_hypCalendar1" runat="server" />
<table><tr id="_trAction1" runat="server"><td></td></tr></table>
<table><tr id="_trAction2" runat="server"><td></td></tr></table>
<table><tr id="_trAction3" runat="server"><td></td></tr></table>
<table><tr id="_trAction4" runat="server"><td></td></tr></table>
<table><tr id="_trAction5" runat="server"><td></td></tr></table>
<table><tr id="_trExecute" runat="server"><td></td></tr></table>
<cas:TreeView ID="_treActionRoles" runat="server" />
<asp:RadioButton ID="_rbActionDelete" runat="server" />
<asp:RadioButton ID="_rbActionDeleteHard" runat="server" />
<asp:RadioButton ID="_rbActionAuth" runat="server" />
<asp:CheckBox ID="_chkAuth" runat="server" />
<asp:CheckBox ID="_chkLockedOut" runat="server" />
<asp:RadioButton ID="_rbActionReset" runat="server" />
<asp:CheckBox ID="_chkResetNotify" runat="server" />
<asp:RadioButton ID="_rbActionExport" runat="server" />
<asp:RadioButtonList ID="_rblActionExportType" runat="server"><asp:ListItem Value="1" Selected="True">XML</asp:ListItem><asp:ListItem Value="2">CSV</asp:ListItem><asp:ListItem Value="3">Excel</asp:ListItem></asp:RadioButtonList>
<asp:RadioButton ID="_rbActionSendInfo" runat="server" />
<asp:RadioButton ID="_rbActionLockedOut" runat="server" />
<asp:DropDownList ID="_ddlAccountInfoTemplates" runat="server" />
<asp:RadioButton ID="_rbActionSendEmail" runat="server" />
<asp:RadioButton ID="_rbActionRestore" runat="server" />
<asp:DropDownList ID="_ddlEmailTemplates" runat="server" />
<asp:Label ID="_lblResult" runat="server" />
<asp:Label ID="_lblError" runat="server" />
<asp:Button ID="_btnExecuteAction" runat="server" />
<table><tr id="_trActionDelete" runat="server"><td></td></tr></table>
<table><tr id="_trActionDeleteHard" runat="server"><td></td></tr></table>
<table><tr id="_trActionRestore" runat="server"><td></td></tr></table>
<table><tr id="_trActionAuth" runat="server"><td></td></tr></table>
<table><tr id="_trActionReset" runat="server"><td></td></tr></table>
<table><tr id="_trActionForce" runat="server"><td></td></tr></table>
<table><tr id="_trActionExport" runat="server"><td></td></tr></table>
<table><tr id="_trActionSendInfo" runat="server"><td></td></tr></table>
<table><tr id="_trActionSendEmail" runat="server"><td></td></tr></table>
<table><tr id="_trActionLockedOut" runat="server"><td></td></tr></table>
<asp:CheckBox ID="_chkNotify" runat="server" />
<asp:RadioButtonList ID="_rblNotifyType" runat="server"><asp:ListItem Value="D" Selected="True">Default</asp:ListItem><asp:ListItem Value="T">Template</asp:ListItem></asp:RadioButtonList>
<asp:DropDownList ID="_ddlRestoreEmailTemp" runat="server" />
<asp:TextBox ID="_txbEffectiveDate" runat="server" />
<asp:TextBox ID="_txbExpireDate" runat="server" />
<asp:HyperLink ID="_hypEffectiveDateCal" runat="server" />
<asp:HyperLink ID="_hypExpireDateCal" runat="server" />
<asp:DropDownList ID="_ddlExportTemplates" runat="server" />
<asp:UpdatePanel ID="_upActions" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:RadioButtonList ID="_rblResetPwdNotifyType" runat="server"><asp:ListItem Value="D" Selected="True">Default</asp:ListItem><asp:ListItem Value="T">Template</asp:ListItem></asp:RadioButtonList>
<asp:DropDownList ID="_ddlResetPwdNotifyTemplate" runat="server" />
<table id="_tblTrial" runat="server"><tr><td></td></tr></table>
<asp:RadioButton ID="_rbActionForce" runat="server" />
<asp:CheckBox ID="_chkForceNotify" runat="server" />
<asp:DropDownList ID="_ddlForceNotifyTemplate" runat="server" />
<asp:TextBox ID="_txtPackageSize" runat="server" />
<asp:CheckBox ID="_chkPackageDisabled" runat="server" />
