<%@ Control Language="C#" Inherits="Obnelio.IdentityModel.DumpIdentity" %>
<asp:Label ID="Label1" runat="server" Text='<%# Identity.Name %>' />
<asp:Repeater ID="IdentityRepeater" runat="server" DataSource='<%# Identity.Claims %>'>
    <ItemTemplate><div><%# Eval("ClaimType") %>: <%# Eval("Value") %></div></ItemTemplate>
</asp:Repeater>
