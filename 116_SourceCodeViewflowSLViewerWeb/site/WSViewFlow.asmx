<%@ WebService Language="C#" Class="SourceCode.Viewflow.SLViewer.Web.WSViewFlow" %>
