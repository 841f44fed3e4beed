<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.ErrorPages.PageNotFound" %>
<!DOCTYPE html>
<html>
<head><title>Page not found</title></head>
<body><p>The page you requested could not be found.</p></body>
</html>
