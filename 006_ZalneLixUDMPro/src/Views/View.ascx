<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.View" %>
<%@ Register TagPrefix="udm" TagName="UserProfileEdit" Src="UserControls/UserProfileEdit.ascx" %>
<%@ Register TagPrefix="udm" TagName="PVTemplates" Src="UserControls/PVTemplates.ascx" %>
<%@ Register TagPrefix="udm" TagName="SVTemplates" Src="UserControls/SVTemplates.ascx" %>
<div id="moduleView" runat="server"><asp:Literal ID="_litMainTemplateName" runat="server" /></div>
<div id="editUserView" runat="server"><udm:UserProfileEdit ID="_ctlUserProfileEdit" runat="server" /></div>
<udm:PVTemplates ID="_ctlPVTemplates" runat="server" />
<udm:SVTemplates ID="_ctlSVTemplates" runat="server" />
