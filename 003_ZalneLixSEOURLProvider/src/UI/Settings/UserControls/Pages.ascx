<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Pages" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<table>
    <tr>
        <td>Portal</td>
        <td><asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" /></td>
    </tr>
    <tr>
        <td>Language</td>
        <td><asp:DropDownList ID="_ddlLanguages" runat="server" /></td>
    </tr>
</table>
<ca:CallBack ID="_pagesCallback" runat="server" />
<asp:PlaceHolder ID="_phPages" runat="server">
    <table>
        <tr>
            <td valign="top"><ca:TreeView ID="_tvTabs" runat="server" LineImagesFolderUrl="images/lines/" /></td>
            <td valign="top">
                <ca:Grid ID="_grdRedirectRules" runat="server" AllowPaging="true" PageSize="10">
                    <Levels>
                        <ca:GridLevel DataKeyField="RedirectId">
                            <Columns>
                                <ca:GridColumn DataField="RedirectId" Visible="false" />
                                <ca:GridColumn DataField="Url" HeadingText="URL" />
                                <ca:GridColumn DataField="Locale" HeadingText="Language" />
                                <ca:GridColumn DataField="HttpStatus" HeadingText="Status" />
                                <ca:GridColumn DataField="Active" HeadingText="Active" />
                                <ca:GridColumn DataField="SubRuleUrl" HeadingText="Sub rule URL" />
                                <ca:GridColumn DataField="IsDeleted" Visible="false" />
                                <ca:GridColumn DataField="Hidden" Visible="false" />
                                <ca:GridColumn DataField="Disabled" Visible="false" />
                            </Columns>
                        </ca:GridLevel>
                    </Levels>
                </ca:Grid>
                <div>
                    <asp:CheckBox ID="_chbExcludePageRewrite" runat="server" Text="Exclude this page from rewriting" />
                    <asp:LinkButton ID="_cmdSave" runat="server" />
                </div>
                <asp:Panel ID="_pnlInsertRule" runat="server" Visible="false">
                    <table>
                        <tr>
                            <td>Language</td>
                            <td><asp:DropDownList ID="_ddlLocale" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>URL</td>
                            <td><asp:TextBox ID="_txtUrl" runat="server" Columns="50" /></td>
                        </tr>
                        <tr>
                            <td>Status</td>
                            <td>
                                <asp:DropDownList ID="_ddlRuleHttpStatus" runat="server">
                                    <asp:ListItem Value="301" Text="301 (redirect)" />
                                    <asp:ListItem Value="200" Text="200 (page URL)" />
                                </asp:DropDownList>
                            </td>
                        </tr>
                        <tr>
                            <td colspan="2"><asp:CheckBox ID="_chkActive" runat="server" Text="Active" Checked="true" /></td>
                        </tr>
                        <tr>
                            <td colspan="2"><asp:CheckBox ID="_chkPartlyUrl" runat="server" Text="Regular expression" /></td>
                        </tr>
                    </table>
                </asp:Panel>
            </td>
        </tr>
    </table>
</asp:PlaceHolder>
