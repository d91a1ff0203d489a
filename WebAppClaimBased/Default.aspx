<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site.Master" Inherits="WebAppClaimBased._Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>Signed in through IxvoTec: About shows the claims it issued.</p>
</asp:Content>
