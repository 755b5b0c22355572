<%@ Application Inherits="MIROLIX.SGR.Web.WebSite.MvcApplication" Language="C#" %>
