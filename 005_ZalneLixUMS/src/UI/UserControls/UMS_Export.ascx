<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Export" %>
<%@ Register TagPrefix="dnnuc" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ASEdit" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ASEdit.ascx" %>
<asp:DropDownList ID="ddlExportPortals" runat="server" />
<asp:HyperLink ID="_hlExportFileZip" runat="server" />
<dnnuc:LabelControl ID="_lblExportError" runat="server" />
<asp:LinkButton ID="_cmdExportExecute" runat="server" />
<asp:RadioButtonList ID="rblExportFormat" runat="server"><asp:ListItem Value="1" Selected="True">XML</asp:ListItem><asp:ListItem Value="2">CSV</asp:ListItem><asp:ListItem Value="3">Excel</asp:ListItem><asp:ListItem Value="4">Sigma</asp:ListItem></asp:RadioButtonList>
<asp:CheckBox ID="_cbExportEncryptPasswords" runat="server" />
<dnnuc:LabelControl ID="_lblExportReportUserRoles" runat="server" />
<dnnuc:LabelControl ID="_lblExportReportRoles" runat="server" />
<dnnuc:LabelControl ID="_lblExportReportUsers" runat="server" />
<dnnuc:LabelControl ID="_lblExportReportFormat" runat="server" />
<asp:Panel ID="_pnlExportReport" runat="server" />
<asp:TextBox ID="_txtExportEmail" runat="server" />
<asp:LinkButton ID="_cmdAddExportToSchedule" runat="server" ValidationGroup="ASEdit" />
<umsc:UMS_ASEdit ID="ctlASEdit" runat="server" />
<asp:DropDownList ID="_ddlExportTemplates" runat="server" />
<asp:Panel ID="_pnlAddExportToScheduleError" runat="server" />
<asp:UpdatePanel ID="_upExport" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<table id="_tblTrial" runat="server"><tr><td></td></tr></table>
<asp:CheckBox ID="_chkZipfile" runat="server" />
<asp:TextBox ID="_txtPackageSize" runat="server" />
<asp:CheckBox ID="_chkPackageDisabled" runat="server" />
