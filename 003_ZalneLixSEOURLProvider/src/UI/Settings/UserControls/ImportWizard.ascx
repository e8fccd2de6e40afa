<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.ImportWizard" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<%-- The field labels are typed UserControl (DNN's ~/controls/LabelControl.ascx), so plain user controls stand for them. --%>
<h3>Import redirect rules</h3>
<div><asp:Label ID="_lblWarning" runat="server" /></div>
<asp:Panel ID="_pnlStep1" runat="server">
    <p><asp:Label ID="lblStep1Info" runat="server" Text="Step 1 of 3: choose the worksheet that holds the addresses." /></p>
    <table>
        <tr>
            <td><ui:UserControl ID="lblWorksheets" runat="server" />Worksheet</td>
            <td><asp:DropDownList ID="_ddlWorksheets" runat="server" /></td>
        </tr>
    </table>
</asp:Panel>
<asp:Panel ID="_pnlStep2" runat="server" Visible="false">
    <p><asp:Label ID="lblStep2Info" runat="server" Text="Step 2 of 3: choose the columns of the old and the new addresses." /></p>
    <table>
        <tr>
            <td><ui:UserControl ID="lblSearchTab" runat="server" />New address column</td>
            <td><asp:DropDownList ID="_ddlSearchTab" runat="server" /></td>
        </tr>
        <tr>
            <td><ui:UserControl ID="lblRedirectUrl" runat="server" />Old address column</td>
            <td><asp:DropDownList ID="_ddlRedirectUrl" runat="server" /></td>
        </tr>
    </table>
</asp:Panel>
<asp:Panel ID="_pnlStep3" runat="server" Visible="false">
    <p><asp:Label ID="lblStep3Info" runat="server" Text="Step 3 of 3: check the rules and their pages; rules without a page are not imported." /></p>
    <ca:Grid ID="_gridRules" runat="server" RunningMode="Server" AllowPaging="true" PageSize="20" ShowFooter="true"
        EmptyGridText="No rules" LoadingPanelClientTemplateId="LoadingFeedbackTemplate">
        <Levels>
            <ca:GridLevel DataKeyField="RULE_ID" EditCommandClientTemplateId="EditCommandTemplate" InsertCommandClientTemplateId="InsertCommandTemplate">
                <Columns>
                    <ca:GridColumn DataField="RULE_ID" Visible="false" />
                    <ca:GridColumn DataField="SEARCH_URL_TAB" HeadingText="New address" />
                    <ca:GridColumn DataField="REDIRECT_URL_TAB" HeadingText="Old address" />
                    <ca:GridColumn DataField="TAB" HeadingText="Page" DataCellServerTemplateId="TabEditTemplate" />
                </Columns>
            </ca:GridLevel>
        </Levels>
        <ClientTemplates>
            <ca:ClientTemplate ID="EditTemplate">Edit</ca:ClientTemplate>
            <ca:ClientTemplate ID="EditCommandTemplate">Update</ca:ClientTemplate>
            <ca:ClientTemplate ID="InsertCommandTemplate">Insert</ca:ClientTemplate>
            <ca:ClientTemplate ID="LoadingFeedbackTemplate">Loading...</ca:ClientTemplate>
        </ClientTemplates>
        <ServerTemplates>
            <ca:GridServerTemplate ID="TabEditTemplate">
                <Template>
                    <asp:DropDownList ID="_ddlTabs" runat="server" Enabled="false" SelectedValue='<%# Container.DataItem["TAB"] %>' />
                </Template>
            </ca:GridServerTemplate>
        </ServerTemplates>
    </ca:Grid>
</asp:Panel>
<asp:Panel ID="_pnlStep4" runat="server" Visible="false">
    <p><asp:Label ID="_lblImportFinishedInfo" runat="server" /></p>
</asp:Panel>
<div>
    <asp:LinkButton ID="_lnkPrev" runat="server" />
    <asp:LinkButton ID="_lnkNext" runat="server" />
</div>
