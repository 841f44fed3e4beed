<%@ WebService Language="C#" Class="FrameworkInterop" %>
