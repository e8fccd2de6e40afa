<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.SiteMap.UI.ManageTemplates" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<asp:HiddenField ID="_hfStep" runat="server" />
<table>
    <tr>
        <td>
            <table id="_tblStep1" runat="server">
                <tr>
                    <td><h3>1. Template</h3></td>
                </tr>
                <tr>
                    <td><asp:ListBox ID="_lbxTemplates" runat="server" Rows="8" /></td>
                </tr>
                <tr>
                    <td><asp:LinkButton ID="_lnkDeleteTemplate" runat="server" Text="Delete template" /></td>
                </tr>
            </table>
            <table id="_tblStep2" runat="server" visible="false">
                <tr>
                    <td colspan="2"><h3>2. Layout</h3></td>
                </tr>
                <tr>
                    <td>Layout</td>
                    <td><asp:DropDownList ID="_ddlLayoutType" runat="server" /></td>
                </tr>
                <tr>
                    <td>Table cells</td>
                    <td><asp:DropDownList ID="_ddlCells" runat="server" /></td>
                </tr>
                <tr>
                    <td>Root pages per cell</td>
                    <td><asp:DropDownList ID="_ddlRoots" runat="server" /></td>
                </tr>
            </table>
            <table id="_tblStep3" runat="server" visible="false">
                <tr>
                    <td colspan="2"><h3>3. Pictures</h3></td>
                </tr>
                <tr>
                    <td>Pictures from</td>
                    <td>
                        <asp:RadioButtonList ID="_rblPictureLoc" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                            <asp:ListItem Value="0" Text="Module images" Selected="True" />
                            <asp:ListItem Value="1" Text="Portal files" />
                        </asp:RadioButtonList>
                    </td>
                </tr>
                <tr>
                    <td>Page picture</td>
                    <td>
                        <asp:DropDownList ID="_ddlTabPicElem" runat="server" AutoPostBack="true" />
                        <asp:DropDownList ID="_ddlTabPic" runat="server" />
                        <dnn:UrlControl ID="_urlTabPic" runat="server" Visible="false" />
                    </td>
                </tr>
                <tr>
                    <td>Level picture</td>
                    <td>
                        <asp:DropDownList ID="_ddlLevel" runat="server" AutoPostBack="true" />
                        <asp:DropDownList ID="_ddlLevelPic" runat="server" />
                        <dnn:UrlControl ID="_urlLevelImage" runat="server" Visible="false" />
                    </td>
                </tr>
            </table>
            <table id="_tblStep4" runat="server" visible="false">
                <tr>
                    <td><h3>4. Stylesheet</h3></td>
                </tr>
                <tr>
                    <td><asp:TextBox ID="_txbCss" runat="server" TextMode="MultiLine" Rows="20" Columns="70" /></td>
                </tr>
            </table>
            <table id="_tblStep5" runat="server" visible="false">
                <tr>
                    <td><h3>5. Save</h3></td>
                </tr>
                <tr>
                    <td>Template name <asp:TextBox ID="_txbTemplateName" runat="server" /></td>
                </tr>
            </table>
        </td>
        <td id="_tdPreview" runat="server" visible="false">
            <asp:Literal ID="_litCSS" runat="server" />
            <ca:SiteMap ID="_ctlSiteMap" runat="server" />
        </td>
    </tr>
</table>
<p>
    <asp:LinkButton ID="_lnkBack" runat="server" Text="Back to settings" />
    <asp:ImageButton ID="_imbBack" runat="server" AlternateText="Back" Visible="false" />
    <asp:ImageButton ID="_imbRefresh" runat="server" AlternateText="Refresh preview" Visible="false" />
    <asp:ImageButton ID="_imbNext" runat="server" AlternateText="Next" />
</p>
