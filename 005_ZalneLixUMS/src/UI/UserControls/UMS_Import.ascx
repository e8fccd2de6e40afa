<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Import" %>
<%@ Register TagPrefix="dnnuc" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ASEdit" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ASEdit.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ManageTemplates" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ImportExport_Templates.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_MappingTemplates" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_MappingTemplates.ascx" %>
<asp:Label ID="_lblTrialAlert" runat="server" />
<umsc:UMS_ManageTemplates ID="tmplImport" runat="server" ControlNames="ddlImportPortals;cblImportAdditionalRoles;cbImportAuthorized;txtImportSuffixUserName;rbImportModeUsersRolesUserRoles;rbImportModeUsersUserRoles;rbImportModeOnlyUsers;rbImportModeOnlyRoles;txtImportExpiryDate;cbImportSendNotification;rbImportExistsCreateWithSuffix;rbImportExistsExportToFile;rbImportExistsUpdate;cbAutogeneratePassword;rbAutoGenPassAll;rbAutoGenPassWhereMissing;_txtPackageSize" />
<ui:UserControl ID="_dshWebServiceImport" runat="server" />
<table id="_tblWebServiceImport" runat="server"><tr><td></td></tr></table>
<ui:UserControl ID="WebServiceUrl" runat="server" />
<ui:UserControl ID="_dshImport" runat="server" />
<table id="ImportTable1" runat="server"><tr><td></td></tr></table>
<ui:UserControl ID="ImportDesc" runat="server" />
<ui:UserControl ID="ImportDestinationPortal" runat="server" />
<ui:UserControl ID="lblImportMode" runat="server" />
<ui:UserControl ID="lblImportModeUsersRolesUserRoles" runat="server" />
<ui:UserControl ID="lblImportModeUsersUserRoles" runat="server" />
<ui:UserControl ID="lblImportModeOnlyUsers" runat="server" />
<ui:UserControl ID="lblImportModeOnlyRoles" runat="server" />
<ui:UserControl ID="lblControlledImport" runat="server" />
<ui:UserControl ID="lblImportAdditionalRoles" runat="server" />
<ui:UserControl ID="lblImportExpiryDate" runat="server" />
<ui:UserControl ID="ImportDuplicates" runat="server" />
<ui:UserControl ID="ImportExistsExportToFile" runat="server" />
<ui:UserControl ID="ImportExistsCreateWithSuffix" runat="server" />
<ui:UserControl ID="lblImportExistsUpdate" runat="server" />
<ui:UserControl ID="lblImportExistsUpdate_PasswordUpdate" runat="server" />
<ui:UserControl ID="ImportAdditionalSettings" runat="server" />
<ui:UserControl ID="lblImportSendNotification" runat="server" />
<ui:UserControl ID="ImportMethod" runat="server" />
<asp:CheckBox ID="_chkEnableAuditTracking" runat="server" />
<ui:UserControl ID="ImportGeneratePasswords" runat="server" />
<ui:UserControl ID="AutogeneratePassword" runat="server" />
<ui:UserControl ID="AutoGenPassWhereMissing" runat="server" />
<ui:UserControl ID="AutoGenPassAll" runat="server" />
<ui:UserControl ID="lblPackageSize" runat="server" />
<ui:UserControl ID="lblImportAuthorized" runat="server" />
<ui:UserControl ID="lblImportNotEmptyProfileData" runat="server" />
<asp:CheckBox ID="_chkImportNotEmptyProfileData" runat="server" />
<ui:UserControl ID="lblTaskName" runat="server" />
<asp:TextBox ID="_txtTaskName" runat="server" />
<ui:UserControl ID="ImportFileToImport" runat="server" />
<ui:UserControl ID="ImportFileAlreadyExists" runat="server" />
<asp:Label ID="lblLocalInfo" runat="server" />
<ui:UserControl ID="ImFileSelLocal" runat="server" />
<asp:RadioButton ID="rbImFileSelLocal" runat="server" />
<ui:UserControl ID="lblImportFileName" runat="server" />
<asp:Label ID="lblFTPSettings" runat="server" />
<asp:Label ID="lblFileSelFTP" runat="server" />
<asp:RadioButton ID="rbImFileSelFTP" runat="server" />
<ui:UserControl ID="lblFTPHost" runat="server" />
<asp:TextBox ID="_txtFTPHost" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="_txtFTPHost" ValidationGroup="FTP" />
<ui:UserControl ID="lblFTPUsername" runat="server" />
<asp:TextBox ID="_txtFTPUsername" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="_txtFTPUsername" ValidationGroup="FTP" />
<ui:UserControl ID="lblFTPPassword" runat="server" />
<asp:TextBox ID="_txtFTPPassword" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="_txtFTPPassword" ValidationGroup="FTP" />
<ui:UserControl ID="lblFTPPath" runat="server" />
<asp:TextBox ID="_txtFTPPath" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="_txtFTPPath" ValidationGroup="FTP" />
<ui:UserControl ID="lblFTPSectionsFilename" runat="server" />
<asp:TextBox ID="_txtFTPSectionsFilename" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="_txtFTPSectionsFilename" ValidationGroup="FTP" />
<ui:UserControl ID="lblFTPDeleteFile" runat="server" />
<asp:CheckBox ID="_chkFTPDeleteFile" runat="server" />
<asp:LinkButton ID="_lnkTestConnection" runat="server" />
<asp:Label ID="_lblFTPInfo" runat="server" />
<asp:HyperLink ID="hlImportUsersRecByRecInfoError" runat="server" />
<ui:UserControl ID="_dshSchedulerImport" runat="server" />
<table id="_tblSchedulerImport" runat="server"><tr><td></td></tr></table>
<ui:UserControl ID="lblScheduleImportSettings" runat="server" />
<ui:UserControl ID="lblSchedulerCustomImportTemplate" runat="server" />
<asp:RadioButtonList ID="_rblstSchedulerMappingType2" runat="server"><asp:ListItem Value="LT" Selected="True">Legacy</asp:ListItem><asp:ListItem Value="AT">Advanced</asp:ListItem></asp:RadioButtonList>
<ui:UserControl ID="lblImportEmail" runat="server" />
<ui:UserControl ID="lblAddImportToScheduleError" runat="server" />
<ui:UserControl ID="Label1" runat="server" />
<ui:UserControl ID="Label2" runat="server" />
<ui:UserControl ID="lblImportReportActionUsersLabel" runat="server" />
<asp:Label ID="lblImportReportActionUsers" runat="server" />
<ui:UserControl ID="lblImportReportActionRolesLabel" runat="server" />
<asp:Label ID="lblImportReportActionRoles" runat="server" />
<ui:UserControl ID="lblImportReportActionUserRolesLabel" runat="server" />
<asp:Label ID="lblImportReportActionUserRoles" runat="server" />
<ui:UserControl ID="Label3" runat="server" />
<ui:UserControl ID="lblImportReportDetailsUsersAddedLabel" runat="server" />
<asp:Label ID="lblImportReportDetailsUsersAdded" runat="server" />
<ui:UserControl ID="lblImportReportDetailsExistsUsersDesc" runat="server" />
<asp:Label ID="lblImportReportDetailsExistsUsers" runat="server" />
<ui:UserControl ID="lblImportReportDetailsRolesAddedLabel" runat="server" />
<asp:Label ID="lblImportReportDetailsRolesAdded" runat="server" />
<ui:UserControl ID="lblImportReportDetailsUserPortalsAddedLabel" runat="server" />
<asp:Label ID="lblImportReportDetailsUserPortalsAdded" runat="server" />
<asp:HyperLink ID="hlImportUsersRecByRecInfo" runat="server" />
<ui:UserControl ID="Label5" runat="server" />
<ui:UserControl ID="lblImportReportAdditionalSendNotifyErrorLabel" runat="server" />
<asp:Label ID="lblImportReportAdditionalSendNotify" runat="server" />
<asp:Label ID="lblImportReportAdditionalSendNotifyError" runat="server" />
<ui:UserControl ID="lblImportReportAdditionalExistsUsersBackupLabel" runat="server" />
<asp:Label ID="lblImportReportAdditionalExistsUsersBackup" runat="server" />
<ui:UserControl ID="lblImportReportAdditionalExistsUsersBackupError" runat="server" />
<ui:UserControl ID="lblImportReportAdditionalExistsUsersFileLabel" runat="server" />
<asp:Panel ID="pnlImportReportAdditionalExistsUsersFile" runat="server" />
<asp:HyperLink ID="hlImportReportAdditonalExistsUsersExportFile" runat="server" />
<ui:UserControl ID="Label6" runat="server" />
<ui:UserControl ID="lblImportReportBackupUsersLabel" runat="server" />
<asp:Label ID="lblImportReportBackupUsers" runat="server" />
<ui:UserControl ID="lblImportReportBackupRolesLabel" runat="server" />
<asp:Label ID="lblImportReportBackupRoles" runat="server" />
<ui:UserControl ID="lblImportReportBackupUserRolesLabel" runat="server" />
<asp:Label ID="lblImportReportBackupUserRoles" runat="server" />
<asp:Label ID="lblImportReportInfo" runat="server" />
<asp:Image ID="imgLoader" runat="server" />
<ui:UserControl ID="lblMappingTemplates" runat="server" />
<asp:RadioButtonList ID="_rblstsMappingType" runat="server"><asp:ListItem Value="LT" Selected="True">Legacy</asp:ListItem><asp:ListItem Value="AT">Advanced</asp:ListItem></asp:RadioButtonList>
<ui:UserControl ID="lblMappingTemplates2" runat="server" />
<asp:DropDownList ID="_ddlMappingTemplatesEx" runat="server" />
<ui:UserControl ID="lblBasicUserData" runat="server" />
<asp:Label ID="_lblReq1" runat="server" />
<asp:Label ID="_lblReq2" runat="server" />
<asp:Label ID="_lblReq3" runat="server" />
<ui:UserControl ID="lblUserProfileData" runat="server" />
<ui:UserControl ID="lblUserRoles" runat="server" />
<ui:UserControl ID="lblRoles" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:Panel ID="_pnlImport" runat="server" />
<asp:CheckBox ID="cbImportAuthorized" runat="server" />
<dnnuc:LabelControl ID="_lblImportError" runat="server" />
<input type="file" id="cmdImportFile" runat="server" />
<asp:LinkButton ID="_cmdImportExecute" runat="server" />
<asp:DropDownList ID="ddlImportPortals" runat="server" />
<asp:CheckBoxList ID="cblImportAdditionalRoles" runat="server" />
<dnnuc:LabelControl ID="_lblImportFileError" runat="server" />
<asp:TextBox ID="txtImportSuffixUserName" runat="server" />
<asp:RadioButton ID="rbImportModeUsersRolesUserRoles" runat="server" />
<asp:RadioButton ID="rbImportModeUsersUserRoles" runat="server" />
<asp:RadioButton ID="rbImportModeOnlyUsers" runat="server" />
<asp:RadioButton ID="rbImportModeOnlyRoles" runat="server" />
<asp:RadioButton ID="_rbControlledImport" runat="server" />
<asp:TextBox ID="txtImportExpiryDate" runat="server" />
<asp:CompareValidator ID="_valImportExpiryDate" runat="server" ControlToValidate="txtImportExpiryDate" Operator="DataTypeCheck" Type="Date" />
<asp:CheckBox ID="cbImportSendNotification" runat="server" />
<asp:RadioButton ID="rbImportExistsCreateWithSuffix" runat="server" />
<asp:RadioButton ID="rbImportExistsExportToFile" runat="server" />
<asp:Panel ID="_pnlImportReport" runat="server" />
<asp:Panel ID="_pnlAddImportToScheduleMessage" runat="server" />
<asp:TextBox ID="_txtImportEmail" runat="server" />
<asp:LinkButton ID="_cmdAddImportToSchedule" runat="server" ValidationGroup="ASEdit" />
<asp:CheckBox ID="_cbImportFileAlreadyExists" runat="server" />
<asp:TextBox ID="_txtImportFileName" runat="server" />
<asp:Panel ID="_pnlImprotFileSelection" runat="server" />
<asp:CheckBox ID="cbAutogeneratePassword" runat="server" />
<asp:RadioButton ID="rbAutoGenPassAll" runat="server" />
<asp:RadioButton ID="rbAutoGenPassWhereMissing" runat="server" />
<input type="file" id="cmdBrowse" runat="server" />
<asp:TextBox ID="_txtPackageSize" runat="server" />
<asp:Panel ID="_pnlSchedulerMappImportFields" runat="server" />
<asp:DropDownList ID="_ddlSchedulerMappingTemplate" runat="server" />
<asp:CustomValidator ID="_valSchedulerMappingTemplate" runat="server" />
<asp:CustomValidator ID="_valSchedulerCustomImportPath" runat="server" />
<asp:RadioButton ID="rbImportExistsUpdate" runat="server" />
<asp:CheckBox ID="_chkImportExistsUpdate_PasswordUpdate" runat="server" />
<asp:RadioButton ID="_rbNotifyDef" runat="server" />
<asp:RadioButton ID="_rbNotifyCustom" runat="server" />
<asp:DropDownList ID="_ddlImprtEmailTemplates" runat="server" />
<asp:Panel ID="_pnlFieldMapping" runat="server" />
<asp:DropDownList ID="_ddlMapUserId" runat="server" />
<asp:DropDownList ID="_ddlMapUserName" runat="server" />
<asp:DropDownList ID="_ddlMapEmail" runat="server" />
<asp:DropDownList ID="_ddlMapDisplayName" runat="server" />
<asp:DropDownList ID="_ddlMapPassword" runat="server" />
<asp:DataList ID="_dlMapProperties" runat="server" DataKeyField="PropertyName"><ItemTemplate><asp:Label ID="lblProp" runat="server" Text='<%# Eval("PropertyName") %>' /> <asp:DropDownList ID="_ddlMapField" runat="server" /></ItemTemplate></asp:DataList>
<asp:LinkButton ID="_lnkMappingImportExecute" runat="server" />
<asp:RadioButtonList ID="_rblControlledImportMode" runat="server"><asp:ListItem Value="U" Selected="True">Users</asp:ListItem><asp:ListItem Value="UR">Users and user roles</asp:ListItem><asp:ListItem Value="R">Roles</asp:ListItem></asp:RadioButtonList>
<table id="_tblMappingUser" runat="server"><tr><td></td></tr></table>
<table id="_tblMappingRole" runat="server"><tr><td></td></tr></table>
<table id="_tblMappingUserRoles" runat="server"><tr><td></td></tr></table>
<asp:DataList ID="_dlMapUserRoles" runat="server"><ItemTemplate><asp:DropDownList ID="_ddlMapUserRole" runat="server" /> <asp:DropDownList ID="_ddlEffectiveDate" runat="server" /> <asp:DropDownList ID="_ddlExpiryDate" runat="server" /></ItemTemplate></asp:DataList>
<dnnwc:CommandButton ID="_cmdNewUserRole" runat="server" />
<asp:Label ID="_lblReqPass" runat="server" />
<asp:DropDownList ID="_ddlMappingTemplates" runat="server" />
<asp:DropDownList ID="_ddlMapRoleId" runat="server" />
<asp:DropDownList ID="_ddlMapRoleName" runat="server" />
<asp:DropDownList ID="_ddlMapRoleDesc" runat="server" />
<asp:DropDownList ID="_ddlMapRoleIsPublic" runat="server" />
<asp:DropDownList ID="_ddlMapRoleAutoAssignment" runat="server" />
<asp:CustomValidator ID="_valMapFields" runat="server" />
<asp:CheckBox ID="_chkReadFirst" runat="server" />
<asp:LinkButton ID="_lnkMappingTemplate" runat="server" />
<umsc:UMS_MappingTemplates ID="_ctlMappingTemplates" runat="server" />
<asp:Panel ID="_pnlMappingTemplates" runat="server" />
<asp:LinkButton ID="_lnkBackFromMappingTemplates" runat="server" />
<umsc:UMS_ASEdit ID="ctlASEdit" runat="server" />
<asp:HyperLink ID="_hypCalendarExpiry" runat="server" />
<asp:Panel ID="_pnlWebServiceImport" runat="server" />
<asp:Label ID="_lblWebServiceUrl" runat="server" />
<table id="_tblTrial" runat="server"><tr><td></td></tr></table>
