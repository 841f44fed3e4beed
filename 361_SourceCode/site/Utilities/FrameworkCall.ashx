<%@ WebHandler Language="C#" Class="SourceCode.Forms.Utilities.FrameworkCall" %>
