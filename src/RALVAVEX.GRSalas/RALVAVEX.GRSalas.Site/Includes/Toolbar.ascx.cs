/*
 * Toolbar control that passes its button clicks on as its own events and shows only the buttons
 * whose events the host page handles. Each action has an image button and a link button, and both
 * raise the same event with the toolbar as sender. Visibility is decided in OnPreRender, so the
 * page must subscribe before then. Guardar and Eliminar are kept in ViewState and default to true,
 * and they can also hide the Save and Delete buttons.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Barra de herramientas de las páginas de edición (ToolbarEdicion) y de búsqueda (ToolbarBusqueda): muestra el título
/// y los botones de los eventos que la página atiende.
/// </summary>
public partial class Includes_Toolbar : UserControl
{
    #region "Controles"
    protected Label lblTitulo;
    protected ImageButton BotonBuscar, BotonNuevo, BotonExcel, BotonSalir;
    protected LinkButton LinkBuscar, LinkNuevo, LinkExcel, LinkSalir;
    public ImageButton BotonGuardar, BotonEliminar;
    public LinkButton LinkGuardar, LinkEliminar;
    public HyperLink BotonReservar, LinkReservar;
    #endregion

    #region "Eventos"
    public event EventHandler SalirClick, GuardarClick, EliminarClick, BuscarClick, NuevoClick, ExcelClick;
    #endregion

    #region "Propiedades"

    public string Titulo
    {
        get { return lblTitulo.Text; }
        set { lblTitulo.Text = value; }
    }

    /// <summary>
    /// Muestra u oculta el botón Guardar.
    /// </summary>
    public bool Guardar
    {
        // An unset entry reads as null and falls back to true, so Save shows by default; ViewState
        // keeps a value that has been set across postbacks.
        get { return ViewState["Guardar"] as bool? ?? true; }
        set { ViewState["Guardar"] = value; }
    }

    /// <summary>
    /// Muestra u oculta el botón Eliminar.
    /// </summary>
    public bool Eliminar
    {
        get { return ViewState["Eliminar"] as bool? ?? true; }
        set { ViewState["Eliminar"] = value; }
    }

    #endregion

    #region "Métodos"

    /// <summary>
    /// Visibility is decided this late in the page cycle so that handlers attached in the page's
    /// Init or Load are already counted.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // A null event means no handler is attached, so the pair of buttons is hidden.
        BotonBuscar.Visible = LinkBuscar.Visible = BuscarClick != null;
        BotonNuevo.Visible = LinkNuevo.Visible = NuevoClick != null;
        BotonExcel.Visible = LinkExcel.Visible = ExcelClick != null;
        BotonSalir.Visible = LinkSalir.Visible = SalirClick != null;
        // Both conditions must hold: a handler attached and Guardar left true.
        BotonGuardar.Visible = LinkGuardar.Visible = GuardarClick != null && Guardar;
        BotonEliminar.Visible = LinkEliminar.Visible = EliminarClick != null && Eliminar;
    }

    /// <summary>
    /// The toolbar takes the button's place as sender, and with no subscriber the null-conditional
    /// call does nothing.
    /// </summary>
    protected void Salir_Click(object sender, EventArgs e) { SalirClick?.Invoke(this, e); }
    protected void Guardar_Click(object sender, EventArgs e) { GuardarClick?.Invoke(this, e); }
    protected void Eliminar_Click(object sender, EventArgs e) { EliminarClick?.Invoke(this, e); }
    protected void Buscar_Click(object sender, EventArgs e) { BuscarClick?.Invoke(this, e); }
    protected void Nuevo_Click(object sender, EventArgs e) { NuevoClick?.Invoke(this, e); }
    protected void Excel_Click(object sender, EventArgs e) { ExcelClick?.Invoke(this, e); }

    #endregion
}
