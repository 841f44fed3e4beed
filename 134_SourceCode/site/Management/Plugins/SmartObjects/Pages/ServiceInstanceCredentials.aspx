<%@ Page Language="C#" Inherits="Management_Plugins_SmartObjects_Pages_ServiceInstanceCredentials" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="HostServerName" value="<%= HttpUtility.HtmlAttributeEncode(HostServerName) %>" />
<input type="hidden" id="HostServerPort" value="<%= HttpUtility.HtmlAttributeEncode(HostServerPort) %>" />
<input type="hidden" id="ServiceTypeGuid" value="<%= HttpUtility.HtmlAttributeEncode(ServiceTypeGuid) %>" />
<input type="hidden" id="ServiceInstanceGuid" value="<%= HttpUtility.HtmlAttributeEncode(ServiceInstanceGuid) %>" />
<input type="text" id="SystemName" value="<%= HttpUtility.HtmlAttributeEncode(SystemName) %>" />
<input type="text" id="DisplayName" value="<%= HttpUtility.HtmlAttributeEncode(DisplayName) %>" />
<input type="text" id="Description" value="<%= HttpUtility.HtmlAttributeEncode(Description) %>" />
<input type="text" id="SecurityProvider" value="<%= HttpUtility.HtmlAttributeEncode(SecurityProvider) %>" />
<input type="text" id="UserName" value="<%= HttpUtility.HtmlAttributeEncode(UserName) %>" />
<input type="password" id="Password" value="<%= HttpUtility.HtmlAttributeEncode(Password) %>" />
<input type="text" id="Extra" value="<%= HttpUtility.HtmlAttributeEncode(Extra) %>" />
</form>
</body>
</html>
