<%@ Page Language="C#" AutoEventWireup="true" Inherits="TipoRecurso" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <script type="text/javascript">
        // El tipo de recurso está en uso: se ofrece darlo de baja en lugar de borrarlo.
        function ConfirmarBaja() {
            if (confirm('El tipo de recurso está en uso. ¿Desea darlo de baja?')) {
                EjecutarEvento('darBaja', '');
            }
        }
    </script>
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <table class="formulario">
        <tr><td>Código</td><td><uc:Texto ID="txtCodigo" runat="server" /></td></tr>
        <tr><td>De baja</td><td><asp:CheckBox ID="chkBaja" runat="server" /></td></tr>
    </table>
    <%-- Una descripción por idioma; descIdioma lleva la clave de recurso del nombre del idioma.
         No hay imágenes de banderas en el repositorio: BanderasImageButton (su ToolTip lo pone el código) queda oculta. --%>
    <asp:GridView ID="grdDescripcion" runat="server" CssClass="rejilla" AutoGenerateColumns="false" GridLines="None" OnRowDataBound="grdDescripcion_RowDataBound">
        <Columns>
            <asp:TemplateField HeaderText="Idioma">
                <ItemTemplate>
                    <asp:Image ID="BanderasImageButton" runat="server" CssClass="oculto" AlternateText='<%# Eval("IDIOMA.COD_IDIOMA") %>' />
                    <asp:Label ID="lblDescIdioma" runat="server" />
                    <asp:HiddenField ID="descIdioma" runat="server" Value='<%# Eval("IDIOMA.DESC_IDIOMA") %>' />
                    <asp:TextBox ID="txtID_IDIOMA" runat="server" CssClass="oculto" Text='<%# Eval("ID_IDIOMA") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Descripción">
                <ItemTemplate><asp:TextBox ID="txtDescripcion" runat="server" Width="300" Text='<%# Eval("DESC_TIPO_RECURSO") %>' /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
