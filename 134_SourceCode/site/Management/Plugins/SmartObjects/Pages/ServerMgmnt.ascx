<%@ Control Language="C#" Inherits="Management_Plugins_SmartObjects_Pages_ServerMgmnt_Control" %>
