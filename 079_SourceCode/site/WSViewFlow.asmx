<%@ WebService Language="C#" Class="SourceCode.Viewflow.HTML5Viewer.Web.WSViewFlow" %>
