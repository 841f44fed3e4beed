<%@ Page Language="C#" Inherits="Management_Plugins_EnvironmentLibrary_Pages_PageAJAX" %>
