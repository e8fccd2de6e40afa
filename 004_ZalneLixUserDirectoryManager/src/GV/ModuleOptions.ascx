<%@ Control Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Entities.Modules.PortalModuleBase" %>
<%@ Register TagPrefix="udm" TagName="HtmlTemplates" Src="Options_HtmlTemplates.ascx" %>
<script runat="server">
    // The module's options: the option control is shown for this module.
    protected override void OnInit(EventArgs e)
    {
        _htmlTemplates.ModuleConfiguration = ModuleConfiguration;
        base.OnInit(e);
    }
</script>
<udm:HtmlTemplates ID="_htmlTemplates" runat="server" />
