<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Toolbar" %>
<div class="toolbar">
    <h1><asp:Label ID="lblTitulo" runat="server" /></h1>
    <span class="botones">
        <asp:ImageButton ID="BotonBuscar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/find.png" OnClick="Buscar_Click" />
        <asp:LinkButton ID="LinkBuscar" runat="server" Text="Buscar" OnClick="Buscar_Click" />
        <asp:ImageButton ID="BotonNuevo" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" OnClick="Nuevo_Click" />
        <asp:LinkButton ID="LinkNuevo" runat="server" Text="Nuevo" OnClick="Nuevo_Click" />
        <asp:ImageButton ID="BotonGuardar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/disk.png" OnClick="Guardar_Click" />
        <asp:LinkButton ID="LinkGuardar" runat="server" Text="Guardar" OnClick="Guardar_Click" />
        <asp:ImageButton ID="BotonEliminar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" OnClick="Eliminar_Click" />
        <asp:LinkButton ID="LinkEliminar" runat="server" Text="Eliminar" OnClick="Eliminar_Click" />
        <asp:ImageButton ID="BotonExcel" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/excel.png" OnClick="Excel_Click" />
        <asp:LinkButton ID="LinkExcel" runat="server" Text="Excel" OnClick="Excel_Click" />
        <asp:HyperLink ID="BotonReservar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/door_in.png" NavigateUrl="~/Reserva.aspx" />
        <asp:HyperLink ID="LinkReservar" runat="server" NavigateUrl="~/Reserva.aspx" Text="Reservar" />
        <asp:ImageButton ID="BotonSalir" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/door_out.png" OnClick="Salir_Click" />
        <asp:LinkButton ID="LinkSalir" runat="server" Text="Salir" OnClick="Salir_Click" />
    </span>
</div>
