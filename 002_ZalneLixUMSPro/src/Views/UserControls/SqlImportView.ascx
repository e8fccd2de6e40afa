<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.SqlImportView" %>
<%@ Register TagPrefix="ums" TagName="SqlImportAdvancedView" Src="SqlImportAdvancedView.ascx" %>
<%@ Register TagPrefix="ums" TagName="SqlImportWizardView" Src="SqlImportWizardView.ascx" %>
<ums:SqlImportAdvancedView ID="SqlImportAdvancedView" runat="server" />
<ums:SqlImportWizardView ID="SqlImportWizardView" runat="server" />
