<%@ WebHandler Language="C#" Class="SourceCode.Forms.Rules.AJAXCall" %>
