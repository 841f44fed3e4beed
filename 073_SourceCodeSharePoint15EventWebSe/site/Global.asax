<%@ Application Language="C#" Inherits="SourceCode.SharePoint15.Event.WebService.Global" %>
