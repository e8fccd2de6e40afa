<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.Plugins" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<dnn:SectionHeadControl ID="_dshPlugins" runat="server" Section="divPlugins" Text="Plugins" IsExpanded="true" />
<div id="divPlugins">
    <asp:GridView ID="_grdPlugins" runat="server" AutoGenerateColumns="false" EmptyDataText="No plugins">
        <Columns>
            <asp:BoundField DataField="PluginName" HeaderText="Plugin" />
            <asp:BoundField DataField="PluginDesc" HeaderText="Description" />
            <asp:CheckBoxField DataField="IsEnabled" HeaderText="Enabled" ReadOnly="true" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton ID="_lnkEditPlugin" runat="server" Text="Settings" CommandName="EditPlugin" CommandArgument='<%# Eval("PluginID") %>'
                        Visible='<%# !string.IsNullOrEmpty(Convert.ToString(Eval("ControlName"))) %>' />
                    <asp:LinkButton ID="_lnkEnablePlugin" runat="server" Text="Enable" CommandName="EnablePlugin" CommandArgument='<%# Eval("PluginID") %>'
                        Visible='<%# !(bool)Eval("IsEnabled") %>' />
                    <asp:LinkButton ID="_lnkDisablePlugin" runat="server" Text="Disable" CommandName="DisablePlugin" CommandArgument='<%# Eval("PluginID") %>'
                        Visible='<%# (bool)Eval("IsEnabled") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:PlaceHolder ID="_plhControls" runat="server" />
    <div>
        <asp:CheckBox ID="_chkDisablePluginAutomatically" runat="server" Text="Disable a plugin automatically when it fails" />
    </div>
    <asp:LinkButton ID="_lnkSave" runat="server" Text="Save" />
</div>
