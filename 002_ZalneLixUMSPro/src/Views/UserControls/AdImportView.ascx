<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.AdImportView" %>
<%@ Register TagPrefix="ums" TagName="AdImportAdvancedView" Src="AdImportAdvancedView.ascx" %>
<%@ Register TagPrefix="ums" TagName="AdImportWizardView" Src="AdImportWizardView.ascx" %>
<ums:AdImportAdvancedView ID="AdImportAdvancedView" runat="server" />
<ums:AdImportWizardView ID="AdImportWizardView" runat="server" />
