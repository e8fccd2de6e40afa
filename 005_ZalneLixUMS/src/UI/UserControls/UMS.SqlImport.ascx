<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_SqlImport" %>
<%@ Register TagPrefix="dnnuc" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="umsc" TagName="ManageTemplatesESMDI" Src="~/DesktopModules/ZalneLix.ExtSrcMembershipImport/Manage_Templates.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ASEdit" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ASEdit.ascx" %>
<asp:TextBox ID="txtConnectionString" runat="server" />
<asp:TextBox ID="txtSql" runat="server" />
<dnnuc:LabelControl ID="lblMembershipImport" runat="server" />
<dnnuc:LabelControl ID="lblUserDataSQL" runat="server" />
<asp:Label ID="lblSchemaError" runat="server" />
<asp:Label ID="lblImportError" runat="server" />
<asp:Panel ID="pnlImprotReport" runat="server" />
<asp:LinkButton ID="lnkReturn" runat="server" />
<asp:TextBox ID="tbPassSuffix" runat="server" />
<asp:RadioButton ID="rbDatabase" runat="server" />
<asp:RadioButton ID="rbLDAP" runat="server" />
<asp:TextBox ID="tbDomain" runat="server" />
<asp:RequiredFieldValidator ID="rfvDomain" runat="server" ControlToValidate="tbDomain" ValidationGroup="LDAP" />
<asp:Label ID="lblLDAPError" runat="server" />
<asp:TextBox ID="tbDomainUser" runat="server" />
<asp:TextBox ID="tbDomainUserPass" runat="server" />
<asp:Panel ID="_pnlMain" runat="server" />
<asp:Label ID="lblProgress" runat="server" />
<asp:CheckBox ID="cbSendNotif" runat="server" />
<asp:CheckBox ID="cbRandomPassword" runat="server" />
<asp:CheckBoxList ID="cblAdditionalRoles" runat="server" />
<umsc:ManageTemplatesESMDI ID="ManageTemplates1" runat="server" ControlNames="rbDatabase,rbLDAP,txtConnectionString,txtSql,tbDomain,tbDomainUser,cbSendNotif,cbRandomPassword,tbPassSuffix,cblAdditionalRoles,rbImportWithSuffix,txtSuffix,cbAuthorizedOnOff,_txtImportEmail" />
<asp:TextBox ID="txtSuffix" runat="server" />
<asp:RadioButton ID="rbImportWithSuffix" runat="server" />
<asp:CheckBox ID="cbAuthorizedOnOff" runat="server" />
<asp:DataList ID="_dlMapProperties" runat="server" DataKeyField="PropertyName"><ItemTemplate><asp:Label ID="lblProp" runat="server" Text='<%# Eval("PropertyName") %>' /> <asp:DropDownList ID="_ddlMapField" runat="server" /></ItemTemplate></asp:DataList>
<asp:DropDownList ID="_ddlMapUserName" runat="server" />
<asp:DropDownList ID="_ddlMapEmail" runat="server" />
<asp:DropDownList ID="_ddlMapDisplayName" runat="server" />
<asp:DropDownList ID="_ddlMapPassword" runat="server" />
<asp:LinkButton ID="_lnkSqlImport" runat="server" />
<table id="_tblSqlImport" runat="server"><tr><td></td></tr></table>
<table><tr id="_trSqlStep1" runat="server"><td></td></tr></table>
<table><tr id="_trSqlStep2" runat="server"><td></td></tr></table>
<table><tr id="_trSqlStep3" runat="server"><td></td></tr></table>
<table><tr id="_trSqlStep4" runat="server"><td></td></tr></table>
<asp:ImageButton ID="_imbSqlPrev" runat="server" />
<asp:ImageButton ID="_imbSqlNext" runat="server" />
<asp:CustomValidator ID="_valMappingFields" runat="server" />
<asp:DropDownList ID="_ddlSqlMappingSchema" runat="server" />
<asp:LinkButton ID="_lnkSqlLoadSchema" runat="server" />
<asp:TextBox ID="_txbSqlMappingSchema" runat="server" />
<asp:LinkButton ID="_lnkSqlSaveSchema" runat="server" />
<table id="_tblSqlConnection" runat="server"><tr><td></td></tr></table>
<table id="_tblLDAPConnection" runat="server"><tr><td></td></tr></table>
<asp:HiddenField ID="_hfLDAPParss" runat="server" />
<asp:TextBox ID="_txtImportEmail" runat="server" />
<dnnuc:LabelControl ID="lblAddImportToScheduleError" runat="server" />
<asp:LinkButton ID="_cmdAddImportToSchedule" runat="server" ValidationGroup="ASEdit" />
<umsc:UMS_ASEdit ID="ctlASEdit" runat="server" />
