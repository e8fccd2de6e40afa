<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Globals" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<div>
    <asp:Button ID="_cmdEnableDisableProvider" runat="server" CausesValidation="false" />
    <asp:Button ID="_btnRunAllManagedModulesForAllRequests" runat="server" CausesValidation="false" />
</div>
<table>
    <tr>
        <td>Cache timeout (minutes)</td>
        <td>
            <asp:TextBox ID="_txtCacheTimeout" runat="server" Columns="6" />
            <asp:CompareValidator ID="_cmpCacheTimeout" runat="server" ControlToValidate="_txtCacheTimeout" Operator="DataTypeCheck" Type="Integer" Display="Dynamic" EnableClientScript="false" />
        </td>
    </tr>
    <tr>
        <td>Keep-alive request (minutes)</td>
        <td>
            <asp:TextBox ID="_txtKeepAliveRequestMinutes" runat="server" Columns="6" />
            <asp:CompareValidator ID="_cmpKeepAliveRequestMinutes" runat="server" ControlToValidate="_txtKeepAliveRequestMinutes" Operator="DataTypeCheck" Type="Integer" Display="Dynamic" EnableClientScript="false" />
        </td>
    </tr>
    <tr>
        <td>Excluded file extensions</td>
        <td><asp:TextBox ID="_txtExcludeFileExt" runat="server" Columns="50" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chbCapitalsURLToSmallLetters" runat="server" Text="Capital letters in URLs to small letters" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkGenerate301RulesAllPagesWithCapitals" runat="server" Text="301 rules for all pages with capitals" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkLoggingOnOff" runat="server" Text="Logging" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkWebconfigBackup" runat="server" Text="Back up web.config before changing it" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkAutoCacheRebuild" runat="server" Text="Rebuild cache automatically" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkEncodeNationalChars" runat="server" Text="Encode national characters" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkRobotsReplaceEnabled" runat="server" Text="Replace robots.txt" /></td>
    </tr>
    <tr>
        <td colspan="2"><asp:CheckBox ID="_chkAbsoluteRulesMatch" runat="server" Text="Absolute rules match" /></td>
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
</table>
<dnn:SectionHeadControl ID="_dshRegexFilters" runat="server" Section="_tblRegexFilters" Text="Do not rewrite (regular expressions)" IsExpanded="true" />
<%-- A plain table: inside a server table Mono indents the text area's text, and the tabs would be saved into the expressions. --%>
<table id="_tblRegexFilters">
    <tr>
        <td><asp:TextBox ID="_txtRegexFilters" runat="server" TextMode="MultiLine" Rows="6" Columns="60" /></td>
    </tr>
</table>
<div>
    <asp:LinkButton ID="_cmdSave" runat="server" />
</div>
<table>
    <tr>
        <td><asp:Button ID="_cmdRebuildCache" runat="server" CausesValidation="false" /></td>
    </tr>
    <tr>
        <td>
            <asp:RadioButtonList ID="_rblDeleteRules" runat="server" RepeatDirection="Horizontal">
                <asp:ListItem Value="All" Text="All rules" />
                <asp:ListItem Value="Automatic" Text="Automatic rules" />
            </asp:RadioButtonList>
            <asp:Button ID="_cmdDeleteRules" runat="server" CausesValidation="false" />
        </td>
    </tr>
    <tr>
        <td><asp:Button ID="_cmdCreate404Pages" runat="server" CausesValidation="false" /></td>
    </tr>
</table>
