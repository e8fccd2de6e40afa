<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.AuditResultsView" %>
<%@ Register TagPrefix="ums" TagName="AuditSettingsView" Src="AuditSettingsView.ascx" %>
<ums:AuditSettingsView ID="AuditSettingsView" runat="server" />
