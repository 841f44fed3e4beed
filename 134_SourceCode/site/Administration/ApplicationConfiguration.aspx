<%@ Page Language="C#" Inherits="SourceCode.WorkSpace.Web.Administration_ApplicationConfiguration" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<a id="UserPreferenceLink" runat="server"></a>
<input type="text" id="txtApplicationName" runat="server" />
<textarea id="txtApplicationDescription" runat="server"></textarea>
<img id="imgShared" runat="server"></img>
<input type="text" id="txtCreatedBy" runat="server" />
<input type="text" id="txtCreateDate" runat="server" />
<input type="text" id="txtModifiedBy" runat="server" />
<input type="text" id="txtModifiedDate" runat="server" />
<input type="hidden" id="selectedApp" runat="server" />
</form>
</body>
</html>
