<%@ Page Language="C#" Inherits="Management_Plugins_SmartObjects_Pages_PageAJAX" %>
