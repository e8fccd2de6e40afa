<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_MappingTemplatesEx" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:Panel ID="_pnlMappingTemplatesList" runat="server" />
<asp:Panel ID="_pnlMappingTemplateEdit" runat="server" />
<asp:ListBox ID="_lbxMappingTemplates" runat="server" />
<dnnwc:CommandButton ID="_cmdNewMappingTemplate" runat="server" />
<dnnwc:CommandButton ID="_cmdDeleteMappingTemplate" runat="server" />
<asp:DropDownList ID="_ddlPortals" runat="server" />
<asp:CheckBoxList ID="_cblImportModes" runat="server"><asp:ListItem Value="U">Users</asp:ListItem><asp:ListItem Value="UR">User roles</asp:ListItem><asp:ListItem Value="R">Roles</asp:ListItem></asp:CheckBoxList>
<asp:CheckBox ID="_chkReadFirst" runat="server" />
<asp:FileUpload ID="_fuMappingFile" runat="server" />
<asp:LinkButton ID="_lnkStoreFields" runat="server" />
<asp:CustomValidator ID="_valInvalidFile" runat="server" />
<asp:TextBox ID="_txbTemplateName" runat="server" />
<asp:LinkButton ID="_lnkSaveTemplate" runat="server" />
<asp:DropDownList ID="_ddlMapUserId" runat="server" />
<asp:DropDownList ID="_ddlMapUserName" runat="server" />
<asp:DropDownList ID="_ddlMapEmail" runat="server" />
<asp:DropDownList ID="_ddlMapDisplayName" runat="server" />
<asp:DropDownList ID="_ddlMapPassword" runat="server" />
<asp:DataList ID="_dlMapProperties" runat="server" DataKeyField="PropertyName"><ItemTemplate><asp:Label ID="lblProp" runat="server" Text='<%# Eval("PropertyName") %>' /> <asp:DropDownList ID="_ddlMapField" runat="server" /></ItemTemplate></asp:DataList>
<asp:DataList ID="_dlMapUserRoles" runat="server"><ItemTemplate><asp:DropDownList ID="_ddlMapUserRole" runat="server" /> <asp:DropDownList ID="_ddlEffectiveDate" runat="server" /> <asp:DropDownList ID="_ddlExpiryDate" runat="server" /></ItemTemplate></asp:DataList>
<dnnwc:CommandButton ID="_cmdNewUserRole" runat="server" />
<table id="_tblBasicUserData" runat="server"><tr><td></td></tr></table>
<table id="_tblUserRoles" runat="server"><tr><td></td></tr></table>
<table id="_tblRoleData" runat="server"><tr><td></td></tr></table>
<asp:DropDownList ID="_ddlMapRoleId" runat="server" />
<asp:DropDownList ID="_ddlMapRoleName" runat="server" />
<asp:DropDownList ID="_ddlMapRoleDesc" runat="server" />
<asp:DropDownList ID="_ddlMapRoleIsPublic" runat="server" />
<asp:DropDownList ID="_ddlMapRoleAutoAssignment" runat="server" />
<asp:CustomValidator ID="_valTemplate" runat="server" />
<dnnwc:CommandButton ID="_cmdEditMappingTemplate" runat="server" />
<ui:UserControl ID="lblPortals" runat="server" />
<ui:UserControl ID="lblImportModes" runat="server" />
<ui:UserControl ID="lblReadFirst" runat="server" />
<asp:Label ID="_lblReq1" runat="server" />
<asp:Label ID="_lblReq2" runat="server" />
<asp:Label ID="_lblReq3" runat="server" />
<asp:Label ID="_lblReqPass" runat="server" />
<asp:Label ID="_lblReqRoleName" runat="server" />
<asp:LinkButton ID="_lnkCancel" runat="server" />
<asp:Image ID="imgLoader" runat="server" />
