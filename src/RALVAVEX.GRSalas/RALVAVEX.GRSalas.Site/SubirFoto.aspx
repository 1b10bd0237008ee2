<%@ Page Language="C#" AutoEventWireup="true" Inherits="SubirFoto" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas - Foto de la sala</title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <div class="contenido">
            <asp:FileUpload ID="fupFoto" runat="server" accept="image/*" />
            <asp:Button ID="btnSubir" runat="server" Text="Subir" OnClick="btnSubir_Click" />
            <input type="button" value="Cerrar" onclick="window.parent.$.modal.close();" />
        </div>
    </form>
</body>
</html>
