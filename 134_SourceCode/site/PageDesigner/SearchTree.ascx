<%@ Control Language="C#" Inherits="PageDesigner_SearchTree" %>
