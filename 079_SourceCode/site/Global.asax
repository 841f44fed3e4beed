<%@ Application Language="C#" Inherits="SourceCode.Viewflow.HTML5Viewer.Web.Global" %>
