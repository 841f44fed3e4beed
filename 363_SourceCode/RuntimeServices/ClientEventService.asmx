<%@ WebService Language="C#" Class="SourceCode.Workflow.RuntimeServices.ClientEventService, SourceCode.Workflow.RuntimeServices" %>
