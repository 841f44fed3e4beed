<%@ WebHandler Language="C#" Class="SourceCode.Viewflow.SLViewer.Web.File" %>
