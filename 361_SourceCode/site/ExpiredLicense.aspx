<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.ExpiredLicense" %>
<!DOCTYPE html>
<html>
<head><title><%= GetResource("ExpLicenseTitle") %></title></head>
<body>
    <form id="form1" runat="server">
        <h1><%= GetResource("ExpLicenseTitle") %></h1>
        <p><%= GetResource("ExpLicenseTxtLine1") %></p>
        <p><%= GetResource("ExpLicenseTxtLine2") %></p>
        <p><%= GetResource("ExpLicenseSupportLink") %></p>
    </form>
</body>
</html>
