<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.SiteMap.UI.EditSiteMap" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<h3>Site map</h3>
<table class="SiteMapSettings">
    <tr id="_trType" runat="server">
        <td>Layout</td>
        <td>
            <asp:DropDownList ID="_cboType" runat="server" AutoPostBack="true" />
            <asp:LinkButton ID="_lnkManageTemplates" runat="server" Text="Manage templates" />
        </td>
    </tr>
    <tr id="_trTemplate" runat="server" visible="false">
        <td>Template</td>
        <td><asp:DropDownList ID="_cboTemplate" runat="server" /></td>
    </tr>
    <tr id="_trShowLines" runat="server" visible="false">
        <td>Show tree lines</td>
        <td>
            <asp:RadioButtonList ID="_rbShowLines" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trOrgChartStartCollapsed" runat="server" visible="false">
        <td>Org chart starts collapsed</td>
        <td>
            <asp:RadioButtonList ID="_rbOrgChartStartCollapsed" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trParentIco" runat="server" visible="false">
        <td>Parent icons</td>
        <td>
            <asp:RadioButtonList ID="_rbParentIco" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trSourceIco" runat="server" visible="false">
        <td>Icon source</td>
        <td>
            <asp:RadioButtonList ID="_rbIconSource" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="0" Text="Module images" />
                <asp:ListItem Value="1" Text="Portal files" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trLevel" runat="server" visible="false">
        <td>Level</td>
        <td><asp:DropDownList ID="_cboLevel" runat="server" AutoPostBack="true" /></td>
    </tr>
    <tr id="_trDefaultParentIco" runat="server" visible="false">
        <td>Icon</td>
        <td><asp:DropDownList ID="_cboDefaultParentIco" runat="server" /></td>
    </tr>
    <tr id="_trParentIcoFile" runat="server" visible="false">
        <td>Icon file</td>
        <td><dnn:UrlControl ID="_urlParentIco" runat="server" /></td>
    </tr>
    <tr id="_trAccept" runat="server">
        <td></td>
        <td><asp:LinkButton ID="_lnkAccept2" runat="server" Text="Accept" /></td>
    </tr>
    <tr id="_trChildOnly" runat="server">
        <td>Show child pages only</td>
        <td>
            <asp:RadioButtonList ID="_rbChildOnly" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
                <asp:ListItem Value="2" Text="Current level" />
            </asp:RadioButtonList>
            <asp:CheckBox ID="_chkShowAlsoCurrentTab" runat="server" Text="Show also the current page" />
        </td>
    </tr>
    <tr id="_property" runat="server">
        <td>Show current hierarchy</td>
        <td>
            <asp:RadioButtonList ID="_rbHierarchy" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="True" Text="Yes" />
                <asp:ListItem Value="False" Text="No" />
            </asp:RadioButtonList>
            <dnn:LabelControl ID="_plStartAtLevel" runat="server" Text="Start at level" />
            <asp:DropDownList ID="_ddlHierarchy" runat="server" />
        </td>
    </tr>
    <tr id="_trShowHideTabs" runat="server">
        <td>Show hidden pages</td>
        <td>
            <asp:RadioButtonList ID="_rbShowHideTabs" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trShowHideTabsSub" runat="server" visible="false">
        <td>Hidden pages to exclude</td>
        <td>
            <asp:GridView ID="_gvExcludeTabs" runat="server" AutoGenerateColumns="false" DataKeyNames="TabID">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate><asp:CheckBox ID="chkSelectedTab" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="TabName" HeaderText="Page" />
                </Columns>
            </asp:GridView>
        </td>
    </tr>
    <tr id="_trMultiPortal" runat="server">
        <td>All portals</td>
        <td>
            <asp:RadioButtonList ID="_rbMultiPortal" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Use page titles</td>
        <td>
            <asp:RadioButtonList ID="_rblUseTitleName" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="True" Text="Yes" />
                <asp:ListItem Value="False" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Use cache</td>
        <td><asp:CheckBox ID="_chkUseCache" runat="server" /></td>
    </tr>
    <tr>
        <td>Localization</td>
        <td>
            <asp:RadioButtonList ID="_rblLocalizationSelector" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="None" Text="None" />
                <asp:ListItem Value="Apollo" Text="Apollo" />
                <asp:ListItem Value="Ealo" Text="Ealo" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Languages</td>
        <td>
            <asp:RadioButtonList ID="_rblLocalizationExtension" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="All" Text="All" />
                <asp:ListItem Value="CurrentLang" Text="Current language" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trLocalizationExtRootTabId" runat="server" visible="false">
        <td>Language root page</td>
        <td><asp:DropDownList ID="_ddlLocalizationExtRootTabId" runat="server" /></td>
    </tr>
    <tr>
        <td>Default language</td>
        <td><asp:DropDownList ID="_ddlDefaultLanguage" runat="server" /></td>
    </tr>
</table>
<h3>Module entries</h3>
<table class="SiteMapSettings">
    <tr>
        <td>
            <asp:CheckBox ID="_chkBlogEntries" runat="server" Text="Blog" /><br />
            <asp:CheckBox ID="_chkForumEntries" runat="server" Text="Forum" /><br />
            <asp:CheckBox ID="_chkMyProfileEntries" runat="server" Text="My Profile" /><br />
            <asp:CheckBox ID="_chkUvgEntries" runat="server" Text="UVG" /><br />
            <asp:CheckBox ID="_chkNewsArticlesEntries" runat="server" Text="News Articles" /><br />
            <asp:CheckBox ID="_chkPropertyAgentEntries" runat="server" Text="Property Agent" /><br />
            <asp:CheckBox ID="_chkActiveForumsEntries" runat="server" Text="Active Forums" /><br />
            <asp:CheckBox ID="_chkNorderelEntries" runat="server" Text="Norderel" /><br />
            <asp:CheckBox ID="_chkCBEntries" runat="server" Text="CB" />
        </td>
        <td>
            <asp:CheckBox ID="_chkASEntries" runat="server" Text="Active Social" /><br />
            <asp:CheckBox ID="_chkLiveBlogEntries" runat="server" Text="Live Blog" /><br />
            <asp:CheckBox ID="_chkSunBlogEntrie" runat="server" Text="Sun Blog" /><br />
            <asp:CheckBox ID="_chkEasyNewsEntries" runat="server" Text="Easy News" /><br />
            <asp:CheckBox ID="_chkNBStoreEntries" runat="server" Text="NB Store" /><br />
            <asp:CheckBox ID="_chkIncludeOnlyActiveProducts" runat="server" Text="Only active products" />
        </td>
    </tr>
</table>
<h3>Google sitemap</h3>
<table id="_tblGoogleSiteMap" runat="server" class="SiteMapSettings">
    <tr id="_trGoogle" runat="server">
        <td>Sitemap handler</td>
        <td><asp:Button ID="_cmdEnableWebService" runat="server" Text="Enable" /></td>
    </tr>
    <tr>
        <td>Portal alias</td>
        <td><asp:DropDownList ID="_ddlAliases" runat="server" /></td>
    </tr>
    <tr>
        <td>Change frequency</td>
        <td><asp:DropDownList ID="_ddlFrequency" runat="server" /></td>
    </tr>
    <tr>
        <td>Priority</td>
        <td><asp:DropDownList ID="_ddlPriority" runat="server" /></td>
    </tr>
    <tr id="_trGoogleHideTabs" runat="server">
        <td>Include hidden pages</td>
        <td>
            <asp:RadioButtonList ID="_rbGoogleHideTabs" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
                <asp:ListItem Value="1" Text="Yes" />
                <asp:ListItem Value="0" Text="No" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr id="_trGoogleHideTabsSub" runat="server" visible="false">
        <td>Hidden pages to exclude</td>
        <td>
            <asp:GridView ID="_gvGoogleExcludeTabs" runat="server" AutoGenerateColumns="false" DataKeyNames="TabID">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate><asp:CheckBox ID="chkGoogleSelectedTab" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="TabName" HeaderText="Page" />
                </Columns>
            </asp:GridView>
        </td>
    </tr>
    <tr>
        <td>Pack sitemap files</td>
        <td><asp:CheckBox ID="_chkPackSitemapFiles" runat="server" /></td>
    </tr>
    <tr>
        <td>Store sitemap files in</td>
        <td>
            <asp:RadioButtonList ID="_rblPlaceSitemap" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="PortalRoot" Text="Portal root" />
                <asp:ListItem Value="SiteRoot" Text="Site root" />
            </asp:RadioButtonList>
        </td>
    </tr>
    <tr>
        <td>Sitemap URL</td>
        <td>
            <asp:TextBox ID="_txtSiteMapUrl" runat="server" Columns="60" />
            <asp:LinkButton ID="_lnkSubmitSiteMap" runat="server" Text="Submit" />
            <asp:Literal ID="_litSubmitSiteMapResults" runat="server" />
        </td>
    </tr>
</table>
<h3>Schedule</h3>
<table class="SiteMapSettings">
    <tr>
        <td>Time lapse</td>
        <td>
            <asp:TextBox ID="txtTimeLapseI" runat="server" Columns="5" />
            <asp:DropDownList ID="ddlTimeLapseMeasurementI" runat="server">
                <asp:ListItem Value="s" Text="Seconds" />
                <asp:ListItem Value="m" Text="Minutes" />
                <asp:ListItem Value="h" Text="Hours" />
                <asp:ListItem Value="d" Text="Days" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>Retry frequency</td>
        <td>
            <asp:TextBox ID="txtRetryTimeLapseI" runat="server" Columns="5" />
            <asp:DropDownList ID="ddlRetryTimeLapseMeasurementI" runat="server">
                <asp:ListItem Value="s" Text="Seconds" />
                <asp:ListItem Value="m" Text="Minutes" />
                <asp:ListItem Value="h" Text="Hours" />
                <asp:ListItem Value="d" Text="Days" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>Retain history</td>
        <td>
            <asp:DropDownList ID="ddlRetainHistoryNumI" runat="server">
                <asp:ListItem Value="0" Text="None" />
                <asp:ListItem Value="1" Text="1" />
                <asp:ListItem Value="5" Text="5" />
                <asp:ListItem Value="10" Text="10" />
                <asp:ListItem Value="25" Text="25" />
                <asp:ListItem Value="50" Text="50" />
                <asp:ListItem Value="100" Text="100" />
                <asp:ListItem Value="250" Text="250" />
                <asp:ListItem Value="500" Text="500" />
                <asp:ListItem Value="-1" Text="All" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td>Run on event</td>
        <td>
            <asp:DropDownList ID="ddlAttachToEventI" runat="server">
                <asp:ListItem Value="" Text="None" />
                <asp:ListItem Value="APPLICATION_START" Text="Application start" />
            </asp:DropDownList>
        </td>
    </tr>
    <tr>
        <td></td>
        <td>
            <asp:LinkButton ID="cmdAddImportToSchedule" runat="server" Text="Add to schedule" />
            <dnn:LabelControl ID="lblAddImportToScheduleError" runat="server" Visible="false" />
        </td>
    </tr>
</table>
<%-- Declared by the code-behind but not used by it. --%>
<asp:TextBox ID="_txtName" runat="server" Visible="false" />
<asp:CheckBox ID="_checkBox1" runat="server" Visible="false" />
<asp:TextBox ID="_txtTimeLapse" runat="server" Visible="false" />
<asp:DropDownList ID="_ddlTimeLapseMeasurement" runat="server" Visible="false" />
<asp:TextBox ID="_txtRetryTimeLapse" runat="server" Visible="false" />
<asp:DropDownList ID="_ddlRetryTimeLapseMeasurement" runat="server" Visible="false" />
<asp:DropDownList ID="_ddlRetainHistoryNum" runat="server" Visible="false" />
<asp:DropDownList ID="_ddlAttachToEvent" runat="server" Visible="false" />
<p>
    <asp:LinkButton ID="_lnkUpdate2" runat="server" Text="Update" />
    <asp:LinkButton ID="_lnkCancel2" runat="server" Text="Cancel" />
</p>
