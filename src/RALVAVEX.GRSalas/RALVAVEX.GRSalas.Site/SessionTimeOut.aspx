<%@ Page Language="C#" AutoEventWireup="true" Inherits="SessionTimeOut" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas - Sesión caducada</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <h1>La sesión ha caducado</h1>
            <p>Su sesión ha caducado o no se ha iniciado. Vuelva a conectarse para continuar.</p>
            <asp:Button ID="btnConectar" runat="server" Text="Conectar" OnClick="btnConectar_Click" />
        </div>
    </form>
</body>
</html>
