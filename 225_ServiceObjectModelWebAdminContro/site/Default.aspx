<%@ Page Language="C#" %>
<html>
<head><title>CALRELIO connect Web Administration</title></head>
<body>
  <form id="form1" runat="server">
    <som:CustomPanel id="ServerPanel" runat="server" Title="CALRELIO connect Server" Width="400px">
      CALRELIO connect Server Service provides remoting connection to Backend Systems.
    </som:CustomPanel>
  </form>
</body>
</html>
