<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.UDM_SearchResult" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<asp:Literal ID="_litStyle" runat="server" />
<asp:Panel ID="maindiv" runat="server">
    <ca:Grid ID="grdMD" runat="server" RunningMode="Callback" ManualPaging="true" PreBindServerTemplates="true">
        <Levels>
            <ca:GridLevel DataKeyField="id" />
        </Levels>
        <ServerTemplates>
            <ca:GridServerTemplate ID="edittemplate" runat="server"><Template><a href="<%# GetUserProfileLink(Container.DataItem["id"].ToString()) %>"><%# GetIco(Container.DataItem["id"].ToString()) %></Template></ca:GridServerTemplate>
            <ca:GridServerTemplate ID="detailtemplate" runat="server"><Template><%# GetDetailLink(Container.DataItem["id"].ToString()) %></Template></ca:GridServerTemplate>
            <ca:GridServerTemplate ID="DNNFusionLink" runat="server"><Template><%# GetMyProfileLink(Container.DataItem["id"].ToString()) %></Template></ca:GridServerTemplate>
            <ca:GridServerTemplate ID="photo" runat="server"><Template><img src="<%# GetPhotoLink(Container.DataItem["id"].ToString()) %>" /></Template></ca:GridServerTemplate>
            <ca:GridServerTemplate ID="video" runat="server"><Template><%# GetVideoLinks(Container.DataItem["id"].ToString()) %></Template></ca:GridServerTemplate>
            <ca:GridServerTemplate ID="myemail" runat="server"><Template><%# Container.DataItem["Email"] %></Template></ca:GridServerTemplate>
        </ServerTemplates>
    </ca:Grid>
</asp:Panel>
<asp:LinkButton ID="lnkExport" runat="server" Text="Excel" />
