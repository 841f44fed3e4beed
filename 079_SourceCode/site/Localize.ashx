<%@ WebHandler Language="C#" Class="SourceCode.Viewflow.HTML5Viewer.Web.Localize" %>
