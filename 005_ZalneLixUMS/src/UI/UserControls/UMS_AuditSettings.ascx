<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_AuditSettings" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<dnnweb:DnnGrid ID="dgUsers" runat="server" AllowFilteringByColumn="true" />
<ui:UserControl ID="lblEnableAudit" runat="server" />
<asp:Button ID="_cmdEnableAudit" runat="server" />
<asp:Panel ID="_pnlFormAudit" runat="server" />
<asp:Label ID="lblUsersAuditSettinesInfo" runat="server" />
<ui:UserControl ID="lblUsersPortal" runat="server" />
<asp:DropDownList ID="_ddlUsersPortal" runat="server" />
<ui:UserControl ID="lblEnableFirstName" runat="server" />
<asp:CheckBox ID="_chkEnableFirstName" runat="server" />
<ui:UserControl ID="lblEnableLastName" runat="server" />
<asp:CheckBox ID="_chkEnableLastName" runat="server" />
<ui:UserControl ID="lblEnableDisplayName" runat="server" />
<asp:CheckBox ID="_chkEnableDisplayName" runat="server" />
<ui:UserControl ID="lblEnableEmail" runat="server" />
<asp:CheckBox ID="_chkEnableEmail" runat="server" />
<asp:LinkButton ID="_lnkUpdateUsersAuditSettings" runat="server" />
<asp:Label ID="lblProfileAuditSettingsInfo" runat="server" />
<ui:UserControl ID="lblProfilePortal" runat="server" />
<asp:DropDownList ID="_ddlProfilePortal" runat="server" />
<asp:CheckBoxList ID="_chkProfile" runat="server" />
<asp:LinkButton ID="_lnkProfileUsersAuditSettings" runat="server" />
<ui:UserControl ID="lblRolesPortal" runat="server" />
<asp:DropDownList ID="_ddlRolesPortal" runat="server" />
<ui:UserControl ID="lblEnableAddUserRole" runat="server" />
<asp:CheckBox ID="_chkEnableAddUserRole" runat="server" />
<ui:UserControl ID="lblEnableDeleteUserRole" runat="server" />
<asp:CheckBox ID="_chkEnableDeleteUserRole" runat="server" />
<asp:LinkButton ID="_lnkRoleAuditSettingsUpdate" runat="server" />
<ui:UserControl ID="lblAuditPortal" runat="server" />
<asp:DropDownList ID="_ddlAuditPortal" runat="server" />
<dnnweb:DnnGrid ID="dgProfiles" runat="server" AllowFilteringByColumn="true" />
<dnnweb:DnnGrid ID="dgRoles" runat="server" AllowFilteringByColumn="true" />
