<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.MainView" %>
<%@ Register TagPrefix="ums" TagName="UserProfileView" Src="UserControls/UserProfileView.ascx" %>
<div id="editUser" runat="server">
    <ums:UserProfileView ID="_ctlUserProfileView" runat="server" />
</div>
