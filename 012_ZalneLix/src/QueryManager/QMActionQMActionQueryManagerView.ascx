<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QueryManagerView" %>
<%@ Register TagPrefix="qm" TagName="Queries" Src="QMQueryView.ascx" %>
<%@ Register TagPrefix="qm" TagName="Actions" Src="QMActions/QuyeryManagerView.ascx" %>
<%@ Register TagPrefix="qm" TagName="Schedules" Src="AdvancedScheduler/ASView.ascx" %>
<%@ Register TagPrefix="qm" TagName="GlobalOptions" Src="UI/UserControls/GlobalOptions.ascx" %>
<%@ Register TagPrefix="qm" TagName="Licence" Src="UI/UILicence.ascx" %>
<asp:Literal ID="_litStyle" runat="server" />
<h2>Queries</h2>
<qm:Queries ID="_ctlQueries" runat="server" />
<h2>Defined actions</h2>
<qm:Actions ID="_ctlActions" runat="server" />
<h2>Schedules</h2>
<qm:Schedules ID="_ctlSchedules" runat="server" />
<h2>Global options</h2>
<qm:GlobalOptions ID="_ctlGlobalOptions" runat="server" />
<h2>Licence</h2>
<qm:Licence ID="_ctlSEOLicense" runat="server" />
