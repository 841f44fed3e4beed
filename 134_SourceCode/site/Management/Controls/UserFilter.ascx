<%@ Control Language="C#" Inherits="Management_UserFilter" %>
