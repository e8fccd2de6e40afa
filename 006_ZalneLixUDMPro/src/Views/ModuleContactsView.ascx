<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.ModuleContactsView" %>
<%@ Register TagPrefix="udm" TagName="UserProfileEdit" Src="UserControls/UserProfileEdit.ascx" %>
<div id="moduleContacts" runat="server">
    <p><asp:Label ID="lblGoogleApi" runat="server" AssociatedControlID="_txtGoogleApi" Text="Google API key" /> <asp:TextBox ID="_txtGoogleApi" runat="server" Text='<%# Model.GoogleApi %>' /></p>
    <asp:LinkButton ID="_btnSave" runat="server" Text="Save" OnClick="OnSaveButtonClick" />
    <asp:LinkButton ID="_btnReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
</div>
<div id="editUser" runat="server"><udm:UserProfileEdit ID="_ctlUserProfileEdit" runat="server" /></div>
