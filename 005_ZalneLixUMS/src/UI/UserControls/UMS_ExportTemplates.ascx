<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_ExportTemplates" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<asp:Literal ID="_litPanels" runat="server" />
<asp:HiddenField ID="_hfConfig" runat="server" />
<asp:Panel ID="_pnlExportTemplatesList" runat="server" />
<asp:ListBox ID="_lbxExportTemplates" runat="server" />
<dnnwc:CommandButton ID="_cmdNewExportTemplate" runat="server" />
<dnnwc:CommandButton ID="_cmdEditExportTemplate" runat="server" />
<dnnwc:CommandButton ID="_cmdDeleteExportTemplate" runat="server" />
<asp:Panel ID="_pnlExportTemplatesEditor" runat="server" />
<asp:LinkButton ID="_lnkBack" runat="server" />
<asp:LinkButton ID="_lnkNext" runat="server" />
<asp:DropDownList ID="_ddlPortal" runat="server" DataTextField="PortalName" DataValueField="PortalID" />
<asp:TextBox ID="_txbTemplateName" runat="server" />
<table><tr id="_trStep1" runat="server"><td></td></tr></table>
<table><tr id="_trStep2" runat="server"><td></td></tr></table>
<table><tr id="_trStep3" runat="server"><td></td></tr></table>
<table><tr id="_trStep4" runat="server"><td></td></tr></table>
<table><tr id="_trStep5" runat="server"><td></td></tr></table>
<table><tr id="_trStep6" runat="server"><td></td></tr></table>
<table><tr id="_trPanels" runat="server"><td></td></tr></table>
<asp:HyperLink ID="_lnkIncludeAll" runat="server" />
<asp:HyperLink ID="_lnkExcludeAll" runat="server" />
<asp:DropDownList ID="_ddlStep5ExternalTables" runat="server" />
<asp:Panel ID="_pnlStep5ExternalTables" runat="server" />
