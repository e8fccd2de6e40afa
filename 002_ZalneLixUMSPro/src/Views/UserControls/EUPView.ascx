<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.EUPView" %>
<%@ Register TagPrefix="ums" TagName="EUPWizardView" Src="EUPWizardView.ascx" %>
<%@ Register TagPrefix="ums" TagName="EUPSettingsView" Src="EUPSettingsView.ascx" %>
<ums:EUPWizardView ID="EUPWizardView" runat="server" />
<ums:EUPSettingsView ID="EUPSettingsView" runat="server" />
