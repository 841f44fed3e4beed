<%@ Application Language="C#" Inherits="SmartObjectService.Web.WebApiApplication" %>
