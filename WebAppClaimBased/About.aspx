<%@ Page Title="About" Language="C#" MasterPageFile="~/Site.Master" Inherits="WebAppClaimBased.About" %>
<%@ Register Src="~/Controls/DumpIdentity.ascx" TagPrefix="obnelio" TagName="DumpIdentity" %>
<%@ Register Src="~/Controls/DumpPrincipal.ascx" TagPrefix="obnelio" TagName="DumpPrincipal" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><%# IdentityInfo %></h2>
    <asp:Repeater runat="server" DataSource='<%# Claims %>'>
        <ItemTemplate><div><%# Eval("ClaimType") %>: <%# Eval("Value") %></div></ItemTemplate>
    </asp:Repeater>
    <obnelio:DumpIdentity runat="server" />
    <obnelio:DumpPrincipal runat="server" />
</asp:Content>
