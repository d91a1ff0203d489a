<%@ Page Title="IxvoTec" Language="C#" MasterPageFile="~/Site.Master" Inherits="IxvoTec._Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>IxvoTec signs its users in to its relying parties at Federation.ashx.</p>
</asp:Content>
