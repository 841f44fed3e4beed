<%@ Control Language="C#" Inherits="Category_WebControl_CategoryPrivateTree" %>
