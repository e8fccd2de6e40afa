<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.ModuleSettingsView" %>
<asp:LinkButton ID="lnkSave" runat="server" Text="Save" OnClick="OnSaveButtonClick" />
<asp:LinkButton ID="lnkReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
