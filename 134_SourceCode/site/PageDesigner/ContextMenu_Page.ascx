<%@ Control Language="C#" Inherits="PageDesigner_ContextMenusl" %>
