<%@ Control Language="C#" Inherits="Management_Users" %>
