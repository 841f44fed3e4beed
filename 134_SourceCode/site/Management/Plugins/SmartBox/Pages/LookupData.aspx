<%@ Page Language="C#" Inherits="Management_Plugins_SmartBox_Pages_LookupData" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<!-- wizardControls.wizardButton btnOK -->
<!-- wizardControls.wizardButton btnClose -->
</form>
</body>
</html>
