<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.UMS_QMAEditors" %>
<%@ Register TagPrefix="umsc" TagName="UMS_Action_DeleteUserEditor" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/Actions/UMS_Action_DeleteUserEditor.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_Action_EmailEditor" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/Actions/UMS_Action_EmailEditor.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_Action_ForceUpdatePassword" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/Actions/UMS_Action_ForceUpdatePassword.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_Action_NoActionEditor" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/Actions/UMS_Action_NoActionEditor.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_Action_RolesEditor" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/Actions/UMS_Action_RolesEditor.ascx" %>
<asp:Panel ID="_pnlMessage" runat="server" />
<umsc:UMS_Action_EmailEditor ID="ctlEmailEditor" runat="server" />
<umsc:UMS_Action_NoActionEditor ID="ctlNoActionEditor" runat="server" />
<umsc:UMS_Action_DeleteUserEditor ID="ctlDeleteUserEditor" runat="server" />
<umsc:UMS_Action_RolesEditor ID="ctlRolesEditor" runat="server" />
<umsc:UMS_Action_ForceUpdatePassword ID="ctlForceUpdatePassword" runat="server" />
