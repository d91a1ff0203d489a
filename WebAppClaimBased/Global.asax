<%@ Application Language="C#" Inherits="WebAppClaimBased.Global" %>
