<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.UserProfileView" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<dnn:ProfileEditorControl ID="_ctlProfile" runat="server" />
<asp:Button ID="_btnUpdateProfile" runat="server" Text="Update" OnClick="_lnkUpdateProfile_Click" />
<asp:LinkButton ID="_btnLockUnlock" runat="server" Visible="false" OnClick="OnLockUnlockClick" />
<asp:LinkButton ID="lnkReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
