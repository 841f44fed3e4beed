<%@ Page Language="C#" Inherits="Administration_UploadToDB" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:FileUpload ID="filImage" runat="server" />
<asp:Button ID="cmdUpload" runat="server" OnClick="cmdUpload_Click" />
<input type="button" id="closeButton" runat="server" />
</form>
</body>
</html>
