<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.ExtSrcMembershipImport.ManageTemplatesESMDI" %>
<asp:Panel ID="pnlTemplateControl" runat="server">
  <asp:DropDownList ID="cmbTemplateList" runat="server" AutoPostBack="true" />
  <asp:LinkButton ID="cmdManageTemplates" runat="server" Text="Manage templates" />
</asp:Panel>
<asp:Panel ID="pnlTemplateList" runat="server" Visible="false">
  <asp:DataGrid ID="grdTemplateFiles" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateColumn HeaderText="Template">
        <ItemTemplate>
          <asp:Label ID="lblFileName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "FileName") %>' />
          <asp:Label ID="lblFilePath" runat="server" Visible="false" Text='<%# DataBinder.Eval(Container.DataItem, "FilePath") %>' />
        </ItemTemplate>
        <EditItemTemplate>
          <asp:TextBox ID="txtTemplateFileName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "FileName") %>' />
          <asp:Label ID="lblFilePath" runat="server" Visible="false" Text='<%# DataBinder.Eval(Container.DataItem, "FilePath") %>' />
        </EditItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn>
        <ItemTemplate>
          <asp:LinkButton runat="server" CommandName="Restore" Text="Load" />
          <asp:LinkButton runat="server" CommandName="Store" Text="Save" />
          <asp:LinkButton runat="server" CommandName="Edit" Text="Rename" />
          <asp:LinkButton runat="server" CommandName="Delete" Text="Delete" />
        </ItemTemplate>
        <EditItemTemplate>
          <asp:LinkButton runat="server" CommandName="Update" Text="Update" />
          <asp:LinkButton runat="server" CommandName="Cancel" Text="Cancel" />
        </EditItemTemplate>
      </asp:TemplateColumn>
    </Columns>
  </asp:DataGrid>
  <asp:LinkButton ID="cmdTemplateMinimal" runat="server" Text="Close" />
</asp:Panel>
<asp:Panel ID="pnlAddTemplate" runat="server">
  <asp:TextBox ID="txtNewTemplate" runat="server" />
  <asp:LinkButton ID="cmdAddNewTemplate" runat="server" Text="Save as template" />
</asp:Panel>
