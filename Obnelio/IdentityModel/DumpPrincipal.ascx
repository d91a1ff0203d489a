<%@ Control Language="C#" Inherits="Obnelio.IdentityModel.DumpPrincipal" %>
<%@ Register Src="DumpIdentity.ascx" TagPrefix="obnelio" TagName="DumpIdentity" %>
<asp:Repeater ID="PrincipalRepeater" runat="server" DataSource='<%# OtherIdentities %>'>
    <ItemTemplate><obnelio:DumpIdentity runat="server" DataSource='<%# Container.DataItem %>' /></ItemTemplate>
</asp:Repeater>
