<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.SEOCombineAndMinify" %>
<div>
    <p><asp:Button ID="_cmdEnableCombine" runat="server" /></p>
    <asp:Panel ID="_pnlError" runat="server" Visible="false">
        <asp:Image ID="_imgInfoError" runat="server" AlternateText="" />
        <asp:Label ID="_lblErrorMesage" runat="server" />
    </asp:Panel>
    <table>
        <tr><td>Template</td><td><asp:DropDownList ID="_ddlCombineTemplates" runat="server" AutoPostBack="true" /></td></tr>
        <tr><td>Active</td><td><asp:DropDownList ID="_ddlActive" runat="server" /></td></tr>
        <tr><td>Combine CSS files</td><td><asp:DropDownList ID="_ddlCombineCssFiles" runat="server" /></td></tr>
        <tr><td>Combine JavaScript files</td><td><asp:DropDownList ID="_ddlCombineJavascriptFiles" runat="server" /></td></tr>
        <tr><td>Minify CSS</td><td><asp:DropDownList ID="_ddlMinifyCss" runat="server" /></td></tr>
        <tr><td>Minify JavaScript</td><td><asp:DropDownList ID="_ddlMinifyJavascript" runat="server" /></td></tr>
        <tr><td>Cookieless domains</td><td><asp:DropDownList ID="_ddlEnableCookielessDomains" runat="server" /></td></tr>
        <tr><td>Preload all images</td><td><asp:DropDownList ID="_ddlPreloadAllImages" runat="server" /></td></tr>
        <tr><td>Lowercase image URLs</td><td><asp:DropDownList ID="_ddlImageUrlsLowercase" runat="server" /></td></tr>
        <tr><td>Version id in image URLs</td><td><asp:DropDownList ID="_ddlInsertVersionIdInImageUrls" runat="server" /></td></tr>
        <tr><td>Exception on missing file</td><td><asp:DropDownList ID="_ddlExceptionOnMissingFile" runat="server" /></td></tr>
        <tr><td>Remove whitespace</td><td><asp:DropDownList ID="_ddlRemoveWhitespace" runat="server" /></td></tr>
        <tr><td>Head caching</td><td><asp:DropDownList ID="_ddlHeadCaching" runat="server" /></td></tr>
        <tr><td>New template name</td><td><asp:TextBox ID="_txtTemplateName" runat="server" /></td></tr>
    </table>
    <p>
        <asp:LinkButton ID="_lnkApply" runat="server" />
        <asp:LinkButton ID="_lnkSave" runat="server" />
    </p>
</div>
