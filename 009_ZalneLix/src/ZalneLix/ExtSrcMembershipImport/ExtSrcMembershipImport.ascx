<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.ExtSrcMembershipImport.ExtSrcMembershipImport" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="esmi" TagName="ManageTemplates" Src="Manage_Templates.ascx" %>
<asp:Panel ID="pnlMain" runat="server">
  <asp:RadioButton ID="rbDatabase" runat="server" GroupName="Source" Text="Database" Checked="true" AutoPostBack="true" />
  <asp:RadioButton ID="rbLDAP" runat="server" GroupName="Source" Text="LDAP" AutoPostBack="true" />
  <asp:Panel ID="pnlDBCOntrol" runat="server">
    <esmi:ManageTemplates ID="ManageTemplates1" runat="server" ControlNames="rbSqlSrv,rbMySql,txtConnectionString,txtSql,ddlUserN,ddlFirstN,ddlLastN,ddlEmail,ddlPass,ddlStreet,ddlUnit,ddlCity,ddlRegion,ddlCountry,ddlZip,ddlPhone,ddlCell,ddlFax,ddlWebsite,ddlIM,cboLocale,cboTimeZone,cblAdditionalRoles,cbSendNotif,cbRandomPassword,tbPassSuffix,cbAuthorizedOnOff,rbDoNotImport,rbEksportToFile,rbImportWithSuffix,txtSuffix" />
    <asp:RadioButton ID="rbSqlSrv" runat="server" GroupName="DbType" Text="SQL Server" Checked="true" />
    <asp:RadioButton ID="rbMySql" runat="server" GroupName="DbType" Text="MySQL" AutoPostBack="true" />
    <asp:TextBox ID="txtConnectionString" runat="server" Columns="80" />
    <asp:TextBox ID="txtSql" runat="server" TextMode="MultiLine" Rows="4" Columns="80" />
    <asp:LinkButton ID="lnbGetSchema" runat="server" Text="Get schema" />
    <asp:Label ID="lblSchemaError" runat="server" />
  </asp:Panel>
  <asp:Panel ID="pnlImportUsers" runat="server">
    <table>
      <tr><td>Username</td><td><asp:DropDownList ID="ddlUserN" runat="server" /></td><td>Password</td><td><asp:DropDownList ID="ddlPass" runat="server" /></td></tr>
      <tr><td>First name</td><td><asp:DropDownList ID="ddlFirstN" runat="server" /></td><td>Last name</td><td><asp:DropDownList ID="ddlLastN" runat="server" /></td></tr>
      <tr><td>Email</td><td><asp:DropDownList ID="ddlEmail" runat="server" /></td><td>Web site</td><td><asp:DropDownList ID="ddlWebsite" runat="server" /></td></tr>
      <tr><td>IM</td><td><asp:DropDownList ID="ddlIM" runat="server" /></td><td>Street</td><td><asp:DropDownList ID="ddlStreet" runat="server" /></td></tr>
      <tr><td>Unit</td><td><asp:DropDownList ID="ddlUnit" runat="server" /></td><td>City</td><td><asp:DropDownList ID="ddlCity" runat="server" /></td></tr>
      <tr><td>Region</td><td><asp:DropDownList ID="ddlRegion" runat="server" /></td><td>Country</td><td><asp:DropDownList ID="ddlCountry" runat="server" /></td></tr>
      <tr><td>Postal code</td><td><asp:DropDownList ID="ddlZip" runat="server" /></td><td>Telephone</td><td><asp:DropDownList ID="ddlPhone" runat="server" /></td></tr>
      <tr><td>Cell</td><td><asp:DropDownList ID="ddlCell" runat="server" /></td><td>Fax</td><td><asp:DropDownList ID="ddlFax" runat="server" /></td></tr>
      <tr><td>Locale</td><td><asp:DropDownList ID="cboLocale" runat="server" /></td><td>Time zone</td><td><asp:DropDownList ID="cboTimeZone" runat="server" /></td></tr>
    </table>
    <asp:CheckBoxList ID="cblAdditionalRoles" runat="server" />
    <asp:CheckBox ID="cbSendNotif" runat="server" Text="Notify" />
    <asp:CheckBox ID="cbRandomPassword" runat="server" Text="Random password" />
    <asp:TextBox ID="tbPassSuffix" runat="server" />
    <asp:CheckBox ID="cbAuthorizedOnOff" runat="server" Text="Authorized" Checked="true" />
    <asp:RadioButton ID="rbDoNotImport" runat="server" GroupName="Duplicates" Text="Do not import" Checked="true" />
    <asp:RadioButton ID="rbEksportToFile" runat="server" GroupName="Duplicates" Text="Export to file" />
    <asp:RadioButton ID="rbImportWithSuffix" runat="server" GroupName="Duplicates" Text="Import with suffix" />
    <asp:TextBox ID="txtSuffix" runat="server" />
    <asp:Label ID="lblImportError" runat="server" />
    <asp:TextBox ID="txtTimeLapseI" runat="server" />
    <asp:DropDownList ID="ddlTimeLapseMeasurementI" runat="server">
      <asp:ListItem Value="s">Seconds</asp:ListItem><asp:ListItem Value="m">Minutes</asp:ListItem><asp:ListItem Value="h">Hours</asp:ListItem><asp:ListItem Value="d">Days</asp:ListItem>
    </asp:DropDownList>
    <asp:TextBox ID="txtRetryTimeLapseI" runat="server" />
    <asp:DropDownList ID="ddlRetryTimeLapseMeasurementI" runat="server">
      <asp:ListItem Value="s">Seconds</asp:ListItem><asp:ListItem Value="m">Minutes</asp:ListItem><asp:ListItem Value="h">Hours</asp:ListItem><asp:ListItem Value="d">Days</asp:ListItem>
    </asp:DropDownList>
    <asp:DropDownList ID="ddlRetainHistoryNumI" runat="server">
      <asp:ListItem Value="0">None</asp:ListItem><asp:ListItem Value="5">5</asp:ListItem><asp:ListItem Value="10">10</asp:ListItem><asp:ListItem Value="50">50</asp:ListItem>
    </asp:DropDownList>
    <asp:DropDownList ID="ddlAttachToEventI" runat="server">
      <asp:ListItem Value="">None</asp:ListItem><asp:ListItem Value="APPLICATION_START">Application start</asp:ListItem>
    </asp:DropDownList>
    <asp:LinkButton ID="cmdAddImportToSchedule" runat="server" Text="Add import to schedule" />
    <dnn:LabelControl ID="lblAddImportToScheduleError" runat="server" Visible="false" />
  </asp:Panel>
  <asp:Panel ID="pnlImprotReport" runat="server">
    <asp:LinkButton ID="lnkReturn" runat="server" Text="Return" />
  </asp:Panel>
  <asp:Panel ID="pnlLDAPControl" runat="server" Visible="false">
    <asp:TextBox ID="tbDomain" runat="server" />
    <asp:TextBox ID="tbDomainUser" runat="server" />
    <asp:TextBox ID="tbDomainUserPass" runat="server" TextMode="Password" />
    <asp:RadioButton ID="rbPassFL" runat="server" GroupName="LDAPPass" Text="First_Last" Checked="true" />
    <asp:RadioButton ID="rbPassRnd" runat="server" GroupName="LDAPPass" Text="Random" />
    <asp:LinkButton ID="lnbLDAPImport" runat="server" Text="Import" />
    <asp:Label ID="lblLDAPError" runat="server" />
  </asp:Panel>
</asp:Panel>
