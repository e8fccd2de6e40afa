<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.AuditProviderView" %>
<%@ Register TagPrefix="ums" TagName="AuditResultsView" Src="AuditResultsView.ascx" %>
<%@ Register TagPrefix="ums" TagName="EIImportAuditView" Src="EIImportAuditView.ascx" %>
<ums:AuditResultsView ID="AuditResultsView" runat="server" />
<ums:EIImportAuditView ID="EIImportAuditView" runat="server" />
