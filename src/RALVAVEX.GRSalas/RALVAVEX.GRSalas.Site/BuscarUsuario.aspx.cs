/*
 * Lists users matching name, surname, email and active-flag filters in a grid, and lets the user
 * open one for editing or pick one for a parent window. Each search or sort calls USUARIO.Listar
 * and caches the query in Session["ListadoUsuario"], which paging and the Excel export reuse
 * without querying again. A selected row either runs a callback in the parent window and closes
 * its modal (when TipoBusqueda=lista), or saves the filter and redirects to Usuario.aspx. On
 * return with existeFiltro=true, the saved FiltroUsuario restores the fields, sort and page. Sort
 * state is shared through the session keys IsAscending and OrdenadoPorAnterior, or
 * OrdenadoPorAnteriorLista in lista mode.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALVAVEX.GRSalas.BC;
using System.Linq;
using System.Linq.Dynamic;
using System.Data;
using System.IO;

public partial class BuscarUsuario : PageBase, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session has lost the cached listing and the saved filter, so the user is sent to
        // the timeout page; this Redirect overload ends the request, so nothing below runs.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaUsuario();

        EstablecerApariencia();

        // Runs on every load, before the first-load block; if the custom target field is absent,
        // the null target matches no case and nothing happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            // Seeds the lista sort key because OrdenarPor calls ToString on it in lista mode
            // without a null check.
            if (Request.Params["TipoBusqueda"] != null && Request.Params["TipoBusqueda"].ToString() == "lista")
                SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");

            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");
            BuscarDatos("Descripcion");

            // existeFiltro=false discards any saved filter; any other value restores it and
            // rebinds on top of the default search above.
            if (Request.Params["existeFiltro"] != null)
            {
                if (Request.Params["existeFiltro"].ToString() == "false")
                {
                    SetSessionObject("FiltroAnterior", null);
                }
                else
                {
                    EstablecerFiltro();
                }
            }
        }
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("BusquedaUsuariosAdministradores");
        ToolbarBusqueda.Titulo = rmGlobal("BusquedaUsuariosAdministradores");
    }

    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    {
                        string idRegistroSeleccionado = eventArg;
                        SeleccionRegistro(idRegistroSeleccionado);
                        break;
                    }
            }
        }
    }
    private void SeleccionRegistro(string idFila)
    {
        // idFila is a row index within the grid's current page, matching the RowIndex written into
        // each row's onclick; the record id comes from that row's txtCodigo box.
        string id = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;
        try
        {

            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter swj = new StringWriter(sb);

                        swj.WriteLine("<script>");

                        // Only ActualizaUsuario adds a parent callback; any other value still
                        // closes the parent modal.
                        switch (Request.Params["Fnc_Actualiza_Busqueda"].ToString())
                        {
                            case "ActualizaUsuario":
                                swj.WriteLine("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');");
                                break;
                        }

                        swj.WriteLine("window.parent.$.modal.close();");
                        swj.WriteLine("</script>");

                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "ScriptActualizaTareasBusq", sb.ToString(), false);
                    }
                }
                else
                {
                    // A TipoBusqueda other than lista behaves like a normal search and opens the
                    // edit page.
                    AbrirEdicion(id);
                }
            }
            else
            {
                AbrirEdicion(id);
            }

        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }
    }

    private void AbrirEdicion(string id)
    {
        try
        {
            // The filter is saved before leaving so that Usuario.aspx can send the user back with
            // existeFiltro=true and restore the same search; Redirect with false lets the page
            // lifecycle finish.
            GuardarFiltro();
            SetSessionObject("ID", id);
            Response.Redirect("Usuario.aspx?existeFiltro=true", false);
        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }
    }
    /// <summary>
    /// OrdenadoPor goes straight to USUARIO.Listar and may carry a direction, as in "Email  desc"
    /// from EstablecerFiltro. Sort state is reset to ascending with no column, so the header shows
    /// no sort marker until OrdenarPor runs.
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {
        try
        {
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");
            IQueryable query = USUARIO.Listar(txtNombre.Text, txtApellidos.Text, txtEmail.Text, chkActivo.Checked, OrdenadoPor);
            grdBuscar.DataSource = query;
            // This cached query feeds grdBuscar_PageIndexChanging and Excel_Click.
            Session["ListadoUsuario"] = query;

            if (grdBuscar.PageCount > 0)
                grdBuscar.PageIndex = 0;

            grdBuscar.DataBind();
            lblNumRegistros.Text = string.Empty;
            // With zero results the count label is left empty.
            if (query.Count() > 0)
            {
                lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + query.Count().ToString() + "  " + Resources.Resource.Registros + "]";
            }
        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }
    }


    protected void Salir_Click(object sender, EventArgs e)
    {
        // With any TipoBusqueda the page is running inside a parent modal, so it only closes it;
        // otherwise the cached listing is dropped before going home.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter swj = new StringWriter(sb);

            swj.WriteLine("<script>");
            swj.WriteLine("window.parent.$.modal.close();");
            swj.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "ScriptActualizaTareas", sb.ToString(), false);
        }
        else
        {
            Session.Remove("ListadoUsuario");
            Response.Redirect("Default.aspx");
        }

    }
    protected void Buscar_Click(object sender, EventArgs e)
    {
        BuscarDatos("Descripcion");
    }
    protected void Nuevo_Click(object sender, EventArgs e)
    {
        GuardarFiltro();
        Response.Redirect("Usuario.aspx?existeFiltro=true");
    }
    protected void Excel_Click(object sender, EventArgs e)
    {
        // Export needs a previous search in this session; the listing is handed to
        // ExcelReport.aspx through the __dataToExportToExcel__ session key.
        if (GetSessionObject("ListadoUsuario") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            return;
        }

        Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoUsuario"));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);

        sw.WriteLine("<script>");
        // Centres the 900x650 window; on an available 1920x1080 screen, Left = (1920-900)/2 = 510
        // and Top = (1080-650)/2 = 215.
        sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
        sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");
        sw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
        sw.WriteLine("</script>");

        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ScriptExcel", sb.ToString(), false);
    }

    /// <summary>
    /// Snapshots the search fields, sort column, sort direction and current page into
    /// FiltroUsuario, which EstablecerFiltro reads once and then clears.
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {
            FiltroUsuario filter = new FiltroUsuario();

            filter.NOMBRE = txtNombre.Text;
            filter.APELLIDOS = txtApellidos.Text;
            filter.EMAIL = txtEmail.Text;
            filter.ACTIVO = chkActivo.Checked;

            if (GetSessionObject("OrdenadoPorAnterior") != null)
                filter.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();
            else
                filter.OrderColumn = "";

            if (GetSessionObject("IsAscending") != null)
            {
                // Any stored direction other than exactly " asc" is saved as " desc"; the leading
                // space is kept because callers append the direction directly to a column name.
                if (GetSessionObject("IsAscending").ToString() == " asc")
                    filter.OrderDirection = " asc";
                else
                    filter.OrderDirection = " desc";
            }
            else
                filter.OrderDirection = " asc";

            filter.PageIndex = grdBuscar.PageIndex;

            SetSessionObject("FiltroAnterior", filter);
        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }

    }

    private void EstablecerFiltro()
    {
        try
        {
            if (GetSessionObject("FiltroAnterior") != null)
            {
                FiltroUsuario filter = (FiltroUsuario)GetSessionObject("FiltroAnterior");

                // Restores the search fields so that BuscarDatos and later sorts query with the
                // same criteria.
                txtNombre.Text = filter.NOMBRE.ToString();
                txtApellidos.Text = filter.APELLIDOS.ToString();
                txtEmail.Text = filter.EMAIL.ToString();
                chkActivo.Checked = (bool)filter.ACTIVO;

                string OrderBy = "Descripcion";
                string OrderDirection = " asc";

                // An empty saved column or direction falls back to Descripcion ascending; for
                // column Email and direction " desc", the order string becomes "Email  desc".
                if (filter.OrderColumn != string.Empty)
                    OrderBy = filter.OrderColumn;

                if (filter.OrderDirection != string.Empty)
                    OrderDirection = filter.OrderDirection;

                OrderBy = OrderBy + " " + OrderDirection;

                BuscarDatos(OrderBy);

                // BuscarDatos vuelve a la primera página y a la ordenación por defecto: se restablecen las del filtro
                SetSessionObject("OrdenadoPorAnterior", filter.OrderColumn);
                // Stored with its leading space, the format that OrdenarPor's StartsWith(" desc")
                // test expects.
                SetSessionObject("IsAscending", OrderDirection);
                // DataSource is still the query set by BuscarDatos, so rebinding only moves to the
                // saved page.
                grdBuscar.PageIndex = filter.PageIndex;
                grdBuscar.DataBind();

                SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }
    }
    /// <summary>
    /// Clicking the column that is already sorted flips its direction; clicking a different column
    /// restarts at ascending. For example, after sorting Nombre " asc", a click on Nombre gives
    /// "Nombre desc" and a click on Email gives "Email asc". The column name is compared
    /// case-insensitively.
    /// </summary>
    public void OrdenarPor(Object sender, EventArgs e)
    {

        string sentidoOrdenacion = " asc";
        if (GetSessionObject("IsAscending") != null)
            sentidoOrdenacion = GetSessionObject("IsAscending").ToString();

        string OrdenacionAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                OrdenacionAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            else
                OrdenacionAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
        }
        else
        {
            if (GetSessionObject("OrdenadoPorAnterior") != null)
                OrdenacionAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
        }

        string criterioOrdenacion = ((LinkButton)sender).CommandName.ToString();

        // Any value not starting with " desc" counts as ascending and is flipped to descending.
        if (sentidoOrdenacion.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            sentidoOrdenacion = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            sentidoOrdenacion = " desc";
        }

        if (criterioOrdenacion.ToLower() != OrdenacionAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            sentidoOrdenacion = " asc";
        }

        string Expresion = ((LinkButton)sender).CommandName.ToString() + sentidoOrdenacion;

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                SetSessionObject("OrdenadoPorAnteriorLista", criterioOrdenacion);
            else
                SetSessionObject("OrdenadoPorAnterior", criterioOrdenacion);
        }
        else
        {
            SetSessionObject("OrdenadoPorAnterior", criterioOrdenacion);
        }

        // Re-queries with the current text boxes but leaves PageIndex unchanged, so the grid stays
        // on the same page number.
        IQueryable query = USUARIO.Listar(txtNombre.Text, txtApellidos.Text, txtEmail.Text, chkActivo.Checked, Expresion);
        grdBuscar.DataSource = query;
        Session["ListadoUsuario"] = query;
        grdBuscar.DataBind();
    }

    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // Marks the sorted column's header cell with the asc or desc CSS class; each
                    // header cell must have a LinkButton at Controls[1] or the cast throws.
                    if (GetSessionObject("OrdenadoPorAnterior") != null && GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            string columnName = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;

                            // Contains is used rather than equality, so a stored column name also
                            // matches any CommandName that includes it.
                            if (columnName.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
                            {
                                // Trim and ToLower let the stored " asc" compare equal to "asc".
                                if (GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
                                    e.Row.Cells[i].CssClass = "asc";
                                else
                                    e.Row.Cells[i].CssClass = "desc";
                            }
                        }
                    }
                    break;
                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    // Passes the row's index within the current page, which SeleccionRegistro uses
                    // to look up grdBuscar.Rows.
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");
                    break;
            }
        }
        catch (Exception f)
        {
            throw new Exception(f.Message);
        }
    }
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdBuscar.PageIndex = e.NewPageIndex;

        // Leaves edit mode before switching pages.
        if (grdBuscar.EditIndex != -1)
        {
            grdBuscar.EditIndex = -1;
        }

        // Rebinds from the cached query rather than calling Listar, so paging keeps the filters
        // and sort of the last search even if the text boxes have since changed.
        grdBuscar.DataSource = Session["ListadoUsuario"];
        grdBuscar.DataBind();
    }
}
