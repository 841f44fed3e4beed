<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SP15.Artifacts.ArtifactPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><%= SetDetailsHeader() %></h1>
        <div id="CategoryName"><%= SetCatName() %></div>
        <input type="hidden" id="ArtifactMessage" value="<%= SetMessage() %>" />
    </form>
</body>
</html>
