<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Runtime.File" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body>
    <form id="form1" runat="server">
        <input type="hidden" id="FileLoadHidden" runat="server" />
    </form>
</body>
</html>
