<%@ Page Language="C#" AutoEventWireup="true" Inherits="Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas - Inicio de sesión</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <h1>GRSalas</h1>
            <p>Correo electrónico: <asp:TextBox ID="txtEmail" runat="server" Width="250" />
                <asp:Button ID="btnEntrar" runat="server" Text="Entrar" OnClick="btnEntrar_Click" /></p>
            <p><asp:Label ID="lblMensaje" runat="server" CssClass="mensaje-error" /></p>
        </div>
    </form>
</body>
</html>
