<%@ WebHandler Language="C#" Class="SourceCode.Forms.Expressions.AJAXCall" %>
