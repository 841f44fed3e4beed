<%@ WebHandler Language="C#" Class="SourceCode.Forms.Categories.AJAXCall" %>
