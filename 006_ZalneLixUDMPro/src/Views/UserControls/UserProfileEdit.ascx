<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.UserControls.UserProfileEdit" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<dnn:ProfileEditorControl ID="_ctlProfile" runat="server" />
<asp:Button ID="_btnUpdateProfile" runat="server" Text="Update" OnClick="_lnkUpdateProfile_Click" />
<asp:LinkButton ID="_btnReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
