<%@ WebHandler Language="C#" Class="SourceCode.Forms.Runtime.AJAXCall" %>
