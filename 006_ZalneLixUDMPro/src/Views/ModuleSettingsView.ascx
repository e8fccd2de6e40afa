<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.ModuleSettingsView" %>
<dl class="udmModuleSettings">
    <dt>Main template</dt><dd><%# Model.MainTemplateName %></dd>
    <dt>Data template</dt><dd><%# Model.DataTemplateName %></dd>
    <dt>Search template</dt><dd><%# Model.SearchTemplateName %></dd>
    <dt>Detail template</dt><dd><%# Model.DetailTemplateName %></dd>
    <dt>Category</dt><dd><%# Model.CategoryName %></dd>
    <dt>Google API key</dt><dd><%# Model.GoogleApi %></dd>
</dl>
<asp:LinkButton ID="_btnSave" runat="server" Text="Save" OnClick="OnSaveButtonClick" />
<asp:LinkButton ID="_btnReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
