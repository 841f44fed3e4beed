<%@ Control Language="C#" Inherits="PageDesigner_CategoryTree" %>
