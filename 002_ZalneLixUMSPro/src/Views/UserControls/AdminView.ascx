<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.AdminView" %>
<%@ Register TagPrefix="ums" TagName="ATemplatesView" Src="AdminViewControl/ATemplatesView.ascx" %>
<%@ Register TagPrefix="ums" TagName="APermissionsView" Src="AdminViewControl/APermissionsView.ascx" %>
<%@ Register TagPrefix="ums" TagName="ASchedulerView" Src="AdminViewControl/ASchedulerView.ascx" %>
<%@ Register TagPrefix="ums" TagName="AGlobalSettingsView" Src="AdminViewControl/AGlobalSettingsView.ascx" %>
<ums:ATemplatesView ID="_ctlATemplatesView" runat="server" />
<ums:APermissionsView ID="_ctlAPermissionsView" runat="server" />
<ums:ASchedulerView ID="_ctlASchedulerView" runat="server" />
<ums:AGlobalSettingsView ID="_ctlAGlobalSettingsView" runat="server" />
