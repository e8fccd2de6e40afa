<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.EIImportView" %>
<%@ Register TagPrefix="ums" TagName="EIImportAdvancedView" Src="EIImportAdvancedView.ascx" %>
<%@ Register TagPrefix="ums" TagName="EIImportWizardView" Src="EIImportWizardView.ascx" %>
<ums:EIImportAdvancedView ID="EIImportAdvancedView" runat="server" />
<ums:EIImportWizardView ID="EIImportWizardView" runat="server" />
