<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.ImportTabView" %>
<%@ Register TagPrefix="ums" TagName="EIImportView" Src="EIImportView.ascx" %>
<%@ Register TagPrefix="ums" TagName="SqlImportView" Src="SqlImportView.ascx" %>
<%@ Register TagPrefix="ums" TagName="AdImportView" Src="AdImportView.ascx" %>
<ums:EIImportView ID="EIImportView" runat="server" />
<ums:SqlImportView ID="SqlImportView" runat="server" />
<ums:AdImportView ID="AdImportView" runat="server" />
