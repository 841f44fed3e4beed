<%@ Control Language="C#" Inherits="Management_Controls_TopButtonBar" %>
