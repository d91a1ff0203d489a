<%@ Application Language="C#" Inherits="IxvoTec.Global" %>
