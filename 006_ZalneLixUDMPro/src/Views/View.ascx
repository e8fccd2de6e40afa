<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.View" %>
<%@ Register TagPrefix="udm" TagName="UserProfileEdit" Src="UserControls/UserProfileEdit.ascx" %>
<div id="moduleView" runat="server"><asp:Literal ID="_litMainTemplateName" runat="server" /></div>
<div id="editUserView" runat="server"><udm:UserProfileEdit ID="_ctlUserProfileEdit" runat="server" /></div>
