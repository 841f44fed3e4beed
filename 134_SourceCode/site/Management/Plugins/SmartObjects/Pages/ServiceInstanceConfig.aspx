<%@ Page Language="C#" Inherits="Management_Plugins_SmartObjects_Pages_ServiceInstanceConfig" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="HostServerName" value="<%= HttpUtility.HtmlAttributeEncode(HostServerName) %>" />
<input type="hidden" id="HostServerPort" value="<%= HttpUtility.HtmlAttributeEncode(HostServerPort) %>" />
<input type="hidden" id="ServiceTypeGuid" value="<%= HttpUtility.HtmlAttributeEncode(ServiceTypeGuid) %>" />
<input type="hidden" id="ServiceInstanceGuid" value="<%= HttpUtility.HtmlAttributeEncode(ServiceInstanceGuid) %>" />
<input type="hidden" id="Update" value="<%= Update %>" />
<input type="text" id="SystemName" value="<%= HttpUtility.HtmlAttributeEncode(SystemName) %>" />
<input type="text" id="DisplayName" value="<%= HttpUtility.HtmlAttributeEncode(DisplayName) %>" />
<input type="text" id="Description" value="<%= HttpUtility.HtmlAttributeEncode(Description) %>" />
<select id="selAuthMode" runat="server"></select>
<input type="text" id="SecurityProvider" value="<%= HttpUtility.HtmlAttributeEncode(SecurityProvider) %>" <%= Disabled %> />
<img src="<%= ReqImage %>" style="<%= ReqImageVisible %>" alt="" />
<input type="text" id="UserName" value="<%= HttpUtility.HtmlAttributeEncode(UserName) %>" />
<input type="password" id="Password" value="<%= HttpUtility.HtmlAttributeEncode(Password) %>" />
<input type="text" id="Extra" value="<%= HttpUtility.HtmlAttributeEncode(Extra) %>" />
<input type="checkbox" id="Impersonate" <%= Impersonate %> <%= Disabled %> />
<input type="checkbox" id="EnforceImpersonation" <%= EnforceImpersonation %> <%= Disabled %> />
<input type="hidden" id="UseAuth" value="<%= UseAuth %>" />
<select id="selAuthRes" runat="server"></select>
<input type="hidden" id="AuthResource" value="<%= HttpUtility.HtmlAttributeEncode(AuthResource) %>" />
<input type="text" id="AuthResourceAudience" value="<%= HttpUtility.HtmlAttributeEncode(AuthResourceAudience) %>" />
<input type="hidden" id="ConfigSettings" value="<%= HttpUtility.HtmlAttributeEncode(ConfigSettings) %>" />
</form>
</body>
</html>
