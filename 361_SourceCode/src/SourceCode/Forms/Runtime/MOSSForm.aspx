<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MOSSForm.aspx.cs" Inherits="SourceCode.Forms.Runtime.MOSSForm" %>

<!DOCTYPE html>
<html dir="<%: this.HtmlDirectionality() %>">
<head>
    <title></title>
</head>
<body scroll="no">
    <form id="form1" runat="server">
        <div>
            <iframe src="" runat="server" id="iframeRuntimeForm" width="100%" height="100%" ></iframe>
        </div>
    </form>
</body>
</html>
