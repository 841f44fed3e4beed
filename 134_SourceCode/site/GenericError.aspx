<%@ Page Language="C#" Inherits="GenericError" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<h1 id="errorHeading"></h1>
<p id="errorMessage"></p>
<script type="text/javascript">
document.getElementById('errorHeading').innerHTML = '<%= HeaderMessage %>';
document.getElementById('errorMessage').innerHTML = '<%= ErrorMessage %>';
</script>
</form>
</body>
</html>
