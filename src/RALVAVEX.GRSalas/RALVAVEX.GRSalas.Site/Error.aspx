<%@ Page Language="C#" AutoEventWireup="true" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas - Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <h1>Se ha producido un error</h1>
            <p><asp:Label ID="lblDescError" runat="server" /></p>
            <p><a href="Default.aspx">Volver al inicio</a></p>
        </div>
    </form>
</body>
</html>
