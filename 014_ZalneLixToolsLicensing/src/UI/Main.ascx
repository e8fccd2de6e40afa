<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.Tools.Licensing.UI.Main" %>
<div>
    <asp:LinkButton ID="_lnkLog" runat="server" Text="Log" CssClass="activelink" />
    <asp:LinkButton ID="_lnkRules" runat="server" Text="Rules" CssClass="inactivelink" />
    <asp:LinkButton ID="_lnkAddRule" runat="server" Text="Add rule" CssClass="inactivelink" />
</div>
<asp:Panel ID="_pnlLog" runat="server">
    <asp:GridView ID="_grdLogs" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
        <Columns>
            <asp:BoundField DataField="RuleName" HeaderText="Rule" />
            <asp:BoundField DataField="AppGuID" HeaderText="Installation" />
            <asp:BoundField DataField="DomainName" HeaderText="Domain" />
            <asp:BoundField DataField="ExpireDate" HeaderText="Expires" />
        </Columns>
    </asp:GridView>
</asp:Panel>
<asp:Panel ID="_pnlRules" runat="server" Visible="false">
    <asp:GridView ID="_grdRules" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
        <Columns>
            <asp:BoundField DataField="RuleName" HeaderText="Rule" />
            <asp:BoundField DataField="GuID" HeaderText="GuID" />
            <asp:BoundField DataField="ExpireTime" HeaderText="Time" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton ID="_lnkEdit" runat="server" Text="Edit" CommandName="Edit" CommandArgument='<%# Eval("RuleID") %>' />
                    <asp:LinkButton ID="_lnkDelete" runat="server" Text="Delete" CommandName="Delete" CommandArgument='<%# Eval("RuleID") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Panel>
<asp:Panel ID="_pnlNewRule" runat="server" Visible="false">
    <asp:HiddenField ID="_hfRuleID" runat="server" />
    <asp:Label runat="server" AssociatedControlID="_txbRuleName" Text="Name" />
    <asp:TextBox ID="_txbRuleName" runat="server" />
    <asp:Label runat="server" AssociatedControlID="_txbTime" Text="Time" />
    <asp:TextBox ID="_txbTime" runat="server" />
    <asp:DropDownList ID="_ddlTimeType" runat="server">
        <asp:ListItem Value="h" Text="Hours" />
        <asp:ListItem Value="d" Text="Days" />
        <asp:ListItem Value="m" Text="Months" />
        <asp:ListItem Value="i" Text="Years" />
    </asp:DropDownList>
    <asp:LinkButton ID="_lnkSave" runat="server" Text="Save" />
</asp:Panel>
