<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UDM_Pro.Views.ModuleSettingsView" %>
<dl class="udmModuleSettings">
    <dt>Data module</dt><dd><asp:DropDownList ID="_ddlDataModule" runat="server" SelectedValue='<%# Model.DataModuleId %>' /></dd>
    <dt>Category</dt><dd><asp:TextBox ID="_txtCategoryName" runat="server" Text='<%# Model.CategoryName %>' /></dd>
    <dt>Main template</dt><dd><asp:DropDownList ID="_ddlMainTemplate" runat="server" SelectedValue='<%# Model.MainTemplateName %>' /></dd>
    <dt>Search template</dt><dd><asp:DropDownList ID="_ddlSearchTemplate" runat="server" SelectedValue='<%# Model.SearchTemplateName %>' /></dd>
    <dt>Edit template</dt><dd><asp:DropDownList ID="_ddlEditTemplate" runat="server" SelectedValue='<%# Model.EditTemplateName %>' /></dd>
    <dt>Map template</dt><dd><asp:DropDownList ID="_ddlMapTemplate" runat="server" SelectedValue='<%# Model.MapTemplateName %>' /></dd>
    <dt>Data template</dt><dd><asp:DropDownList ID="_ddlDataTemplate" runat="server" SelectedValue='<%# Model.DataTemplateName %>' /></dd>
    <dt>Detail template</dt><dd><asp:DropDownList ID="_ddlDetailTemplate" runat="server" SelectedValue='<%# Model.DetailTemplateName %>' /></dd>
    <dt>Gallery template</dt><dd><asp:DropDownList ID="_ddlGalleryTemplate" runat="server" SelectedValue='<%# Model.GalleryTemplateName %>' /></dd>
    <dt>Files template</dt><dd><asp:DropDownList ID="_ddlFilesTemplate" runat="server" SelectedValue='<%# Model.FilesTemplateName %>' /></dd>
    <dt>Category list template</dt><dd><asp:DropDownList ID="_ddlCategoryListTemplate" runat="server" SelectedValue='<%# Model.CategoryListTemplateName %>' /></dd>
    <dt>Google API key</dt><dd><asp:TextBox ID="_txtGoogleApi" runat="server" Text='<%# Model.GoogleApi %>' /></dd>
    <dt>Initial map address</dt><dd><asp:TextBox ID="_txtMapsInitial" runat="server" Text='<%# Model.MapsInitial %>' /></dd>
    <dt>Latitude property</dt><dd><asp:TextBox ID="_txtLat" runat="server" Text='<%# Model.lat %>' /></dd>
    <dt>Longitude property</dt><dd><asp:TextBox ID="_txtLng" runat="server" Text='<%# Model.lng %>' /></dd>
</dl>
<p>
    <asp:CheckBox ID="_chkGoogleMaps" runat="server" Text="Google Maps" Checked='<%# Model.ChkGoogleMaps == "True" %>' />
    <asp:CheckBox ID="_chkShowSearch" runat="server" Text="Search" Checked='<%# Model.ChkShowSearch == "True" %>' />
    <asp:CheckBox ID="_chkShowCategoryList" runat="server" Text="Category list" Checked='<%# Model.ChkShowCategoryList == "True" %>' />
    <asp:CheckBox ID="_chkShowEditBtn" runat="server" Text="Edit button" Checked='<%# Model.ChkShowEditBtn == "True" %>' />
    <asp:CheckBox ID="_chkShowDetailBtn" runat="server" Text="Detail button" Checked='<%# Model.ChkShowDetailBtn == "True" %>' />
    <asp:CheckBox ID="_chkShowGalleryBtn" runat="server" Text="Gallery button" Checked='<%# Model.ChkShowGalleryBtn == "True" %>' />
    <asp:CheckBox ID="_chkPeople" runat="server" Text="People" Checked='<%# Model.ChkPeople == "True" %>' />
    <asp:CheckBox ID="_chkCompany" runat="server" Text="Company" Checked='<%# Model.ChkCompany == "True" %>' />
</p>
<asp:LinkButton ID="_btnSave" runat="server" Text="Save" OnClick="OnSaveButtonClick" />
<asp:LinkButton ID="_btnReturn" runat="server" Text="Return" CausesValidation="false" OnClick="OnReturnButtonClick" />
