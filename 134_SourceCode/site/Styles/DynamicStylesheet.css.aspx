<%@ Page Language="C#" Inherits="Styles_DynamicStylesheet" ContentType="text/css" %>
