/*
 * Shows a filterable, sortable and paged grid of buildings. A clicked row goes either to the edit
 * page or, when the page runs as a modal list picker, back to the parent window through a script.
 * The filter, sort column, sort direction and grid page live in session values ("IsAscending",
 * "OrdenadoPorAnterior", "OrdenadoPorAnteriorLista", "FiltroAnterior", "ListadoEdificio"), which
 * the handlers read and rewrite in turn. GuardarFiltro stores the current filter before leaving
 * for Edificio.aspx. When the user comes back with existeFiltro set to anything other than
 * "false", EstablecerFiltro restores that filter, searches again and puts back the saved page and
 * sort. The last result list stays in session, so paging and the Excel export reuse it without a
 * new query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using RALVAVEX.GRSalas.BC;
using System.Linq.Dynamic;

public partial class BuscarEdificio : PageBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session has lost the session-held country list and the saved filter, so the user
        // is sent to the timeout page.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaUsuario();

        EstablecerApariencia();
        // Row clicks arrive through the custom fields __EVENTTARGET_FNC and __EVENTARGUMENT_FNC
        // rather than the standard postback fields, and they are dispatched on every request,
        // postbacks included.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            if (Request.Params["TipoBusqueda"] != null && Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // In list-picker mode a separate sort key starts as "descripcion"; OrdenarPor
                // compares against it to decide whether to flip the direction.
                PageBase.SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
            }

            InicializarCampos();
            // The first search sorts by description and runs before any filter restore, which then
            // searches again with the saved values.
            BuscarDatos("Descripcion");

            if (Request.Params["existeFiltro"] != null)
            {
                // The value "false" discards any saved filter; any other value restores it.
                if (Request.Params["existeFiltro"].ToString() == "false")
                {
                    PageBase.SetSessionObject("FiltroAnterior", null);
                }
                else
                {
                    EstablecerFiltro();
                }
            }
        }
    }

    /// <summary>
    /// Fills the time-zone and country drop-downs and resets the sort state to ascending with no
    /// previous column; it must run before BuscarDatos and EstablecerFiltro, which read the
    /// selected values.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            cboZonaHoraria.DataSource = TIME_ZONE.Listar();
            cboZonaHoraria.DataValueField = "Codigo";
            cboZonaHoraria.DataTextField = "Descripcion";
            cboZonaHoraria.DataBind();
            // The first item has an empty value, meaning "all"; BuscarDatos and GuardarFiltro
            // treat an empty selected value as no filter on that field.
            cboZonaHoraria.Items.Insert(0 , new ListItem(Resources.Resource.Todas.ToString() , ""));

            DatoPais[] DatosPais = (DatoPais[])PageBase.GetSessionObject("PAISES_SESION");
            if (DatosPais != null)
            {
                cboPais.Items.Clear();
                // Countries whose description is blank or only spaces are left out of the list.
                cboPais.DataSource = DatosPais.Where(R => R.DESC_PAIS.Trim() != string.Empty);
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0 ,new ListItem(Resources.Resource.Todos, ""));
            }
            else
            {
                cboPais.Items.Clear();
                // Without the session country list the only item has value "-1", which is not
                // empty, so a search parses it and filters by country -1.
                cboPais.Items.Insert(0 , new ListItem(Resources.Resource.Todos , "-1"));
            }

            PageBase.SetSessionObject("IsAscending", " asc");
            PageBase.SetSessionObject("OrdenadoPorAnterior", "");
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("BusquedaEdificios");
        ToolbarBusqueda.Titulo = rmGlobal("BusquedaEdificios");
    }

    /// <summary>
    /// Only "filaSeleccionada" is handled, and its argument is the row index written into each
    /// row's onclick by grdBuscar_RowDataBound; any other target, null included, matches no case
    /// and does nothing.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    string Codigo = eventArg;
                    SeleccionRegistro(Codigo);
                    break;
            }
        }
    }

    private void SeleccionRegistro(string idFila)
    {
        // The argument is a row index within the current grid page, and the building code is read
        // from that row's txtCodigo box; int.Parse throws on a non-numeric argument.
        string id = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                // In list mode the chosen id goes to the parent window and the modal is closed,
                // with no redirect; any other TipoBusqueda opens the edit page.
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter sw = new StringWriter(sb);
                        sw.WriteLine("<script>");

                        switch (Request.Params["Fnc_Actualiza_Busqueda"].ToString())
                        {
                            // Only "ActualizaUsuario" adds a call into the parent window; with any
                            // other value the script just closes the modal.
                            case "ActualizaUsuario":
                                sw.WriteLine("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');");
                                break;
                        }

                        sw.WriteLine("window.parent.$.modal.close();");
                        sw.WriteLine("</script>");

                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                            System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "ScriptActualizaTareasBusq", sw.ToString(), false);
                    }
                }
                else
                    AbrirEdicion(id);
            }
            else
                AbrirEdicion(id);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Saves the filter so the search page can restore it, then leaves the id in session "ID",
    /// where Edificio.aspx reads and removes it on its first load.
    /// </summary>
    private void AbrirEdicion(string id)
    {
        try
        {
            GuardarFiltro();
            PageBase.SetSessionObject("ID", id);
            // Passing false lets the request finish instead of ending it, so the catch below is
            // not triggered by the redirect.
            Response.Redirect("Edificio.aspx?existeFiltro=true", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Queries with the filter controls and an order expression, which is either a bare column or a
    /// column followed by " asc"/" desc" as EstablecerFiltro builds it. It binds the first page,
    /// caches the result for paging and Excel, and writes the count label.
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {
        try
        {
            // With no country selected the value passed is 0 rather than null.
            int? idPais = 0;
            if (cboPais.SelectedValue != string.Empty)
            {
                idPais = int.Parse(cboPais.SelectedValue);
            }

            int? idTimeZone = null;
            if (cboZonaHoraria.SelectedValue != string.Empty)
            {
                idTimeZone = int.Parse(cboZonaHoraria.SelectedValue);
            }

            // Resets the sort state to ascending with no column, which is why EstablecerFiltro
            // writes its saved values back after calling this.
            PageBase.SetSessionObject("IsAscending", " asc");
            PageBase.SetSessionObject("OrdenadoPorAnterior", "");
            var results = EDIFICIO.Listar(txtNombre.Text, chkBaja.Checked, idPais, idTimeZone, OrdenadoPor);

            grdBuscar.DataSource = results;
            Session["ListadoEdificio"] = results;
            if (grdBuscar.PageCount > 0)
            {
                grdBuscar.PageIndex = 0;
            }
            grdBuscar.DataBind();

            lblNumRegistros.Text = string.Empty;
            // Zero results leave the label empty; 12 results give the "ResultadoBusqueda [12
            // Registros]" text built from the resource strings.
            if (results.Count() > 0)
            {
                lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + results.Count().ToString() + "  " + Resources.Resource.Registros + "]";
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    protected void Salir_Click(object sender, EventArgs e)
    {
        // When any TipoBusqueda is present the page sits in a modal, so exiting closes the
        // parent's modal; otherwise the cached list is dropped and the user goes home.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "ScriptActualizaTareas", sw.ToString(), false);
        }
        else
        {
            Session.Remove("ListadoEdificio");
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
        Response.Redirect("Edificio.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Exports the cached result list, not a fresh query, so the file reflects the last search or
    /// sort.
    /// </summary>
    protected void Excel_Click(object sender, EventArgs e)
    {
        if (PageBase.GetSessionObject("ListadoEdificio") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
        }
        else
        {
            // The list is placed under the __dataToExportToExcel__ session key before the report
            // window is opened.
            Session.Add("__dataToExportToExcel__", PageBase.GetSessionObject("ListadoEdificio"));
                                    
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            // Centres a 900x650 window; for example, an available height of 1050 gives Top = (1050
            // - 650) / 2 = 200.
            sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
            sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");                                    
            sw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
                System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ScriptExcel", sw.ToString(), false);
        }
    }

    /// <summary>
    /// Captures the filter controls, sort column, sort direction and grid page in a FiltroEdificio
    /// under "FiltroAnterior", so EstablecerFiltro can rebuild the same view later.
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {
            FiltroEdificio objFiltroEdificio = new FiltroEdificio();

            objFiltroEdificio.NOMBRE = txtNombre.Text;
            objFiltroEdificio.BAJA = chkBaja.Checked;

            objFiltroEdificio.ID_PAIS = null;
            if (cboPais.SelectedValue != string.Empty)
            {
                objFiltroEdificio.ID_PAIS = int.Parse(cboPais.SelectedValue);
            }

            objFiltroEdificio.ID_ZONA_HORARIA = null;
            if (cboZonaHoraria.SelectedValue != string.Empty)
            {
                objFiltroEdificio.ID_ZONA_HORARIA = int.Parse(cboZonaHoraria.SelectedValue);
            }

            if (PageBase.GetSessionObject("OrdenadoPorAnterior") != null)
            {
                objFiltroEdificio.OrderColumn = PageBase.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
            else
            {
                objFiltroEdificio.OrderColumn = "";
            }

            if (PageBase.GetSessionObject("IsAscending") != null)
            {
                // Any stored direction other than exactly " asc" is saved as " desc"; a missing
                // value is saved as " asc".
                if (PageBase.GetSessionObject("IsAscending").ToString() == " asc")
                {
                    objFiltroEdificio.OrderDirection = " asc";
                }
                else
                {
                    objFiltroEdificio.OrderDirection = " desc";
                }
            }
            else
            {
                objFiltroEdificio.OrderDirection = " asc";
            }

            objFiltroEdificio.PageIndex = grdBuscar.PageIndex;
            PageBase.SetSessionObject("FiltroAnterior", objFiltroEdificio);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Restores a saved filter once. It sets the controls, re-runs the search with the saved order,
    /// and then reapplies the saved page and sort state that BuscarDatos resets.
    /// </summary>
    private void EstablecerFiltro()
    {
        try
        {
            if (PageBase.GetSessionObject("FiltroAnterior") != null)
            {
                FiltroEdificio objFiltroEdificio = (FiltroEdificio)PageBase.GetSessionObject("FiltroAnterior");

                txtNombre.Text = objFiltroEdificio.NOMBRE.ToString();
                // BAJA is read through .Value, so a saved filter must carry a value for it.
                chkBaja.Checked = objFiltroEdificio.BAJA.Value;

                if (objFiltroEdificio.ID_PAIS.HasValue)
                {
                    cboPais.SelectedValue = objFiltroEdificio.ID_PAIS.Value.ToString();
                }
                else
                {
                    cboPais.SelectedValue = string.Empty;
                }

                if (objFiltroEdificio.ID_ZONA_HORARIA.HasValue)
                {
                    cboZonaHoraria.SelectedValue = objFiltroEdificio.ID_ZONA_HORARIA.Value.ToString();
                }
                else
                {
                    cboZonaHoraria.SelectedValue = string.Empty;
                }

                // An empty saved column falls back to "Descripcion" and an empty direction to "
                // asc". Because the direction starts with a space, "Descripcion" with " desc"
                // becomes "Descripcion  desc".
                string StrOrden = "Descripcion";
                if (objFiltroEdificio.OrderColumn != string.Empty)
                {
                    StrOrden = objFiltroEdificio.OrderColumn;
                }
                string StrOrdenSentido = " asc";
                if (objFiltroEdificio.OrderDirection != string.Empty)
                {
                    StrOrdenSentido = objFiltroEdificio.OrderDirection;
                }
                StrOrden = StrOrden + " " + StrOrdenSentido;

                BuscarDatos(StrOrden);

                // BuscarDatos vuelve a la primera página y a la ordenación por defecto: se restablecen las del filtro
                PageBase.SetSessionObject("OrdenadoPorAnterior", objFiltroEdificio.OrderColumn);
                PageBase.SetSessionObject("IsAscending", StrOrdenSentido);
                // The grid's DataSource still holds the results from BuscarDatos, so rebinding
                // here shows the saved page instead of page 0.
                grdBuscar.PageIndex = objFiltroEdificio.PageIndex;
                grdBuscar.DataBind();
                // Cleared so the filter is applied only once.
                PageBase.SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Handles a header click. Clicking the same column as last time flips the direction, and
    /// clicking a different column starts ascending. For example, after "Descripcion asc", a second
    /// click on Descripcion sorts descending, while a click on another column sorts that column
    /// ascending.
    /// </summary>
    public void OrdenarPor(object sender, EventArgs e)
    {
        string isAsc = " asc";
        if (PageBase.GetSessionObject("IsAscending") != null)
        {
            isAsc = PageBase.GetSessionObject("IsAscending").ToString();
        }

        string ordenadoPorAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // In list mode the list sort key is read without a null check; Page_Load sets it
                // on the first load of list mode.
                ordenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                ordenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else
        {
            if (PageBase.GetSessionObject("OrdenadoPorAnterior") != null)
            {
                ordenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }

        string ordenadoPorParametro = ((LinkButton)sender).CommandName.ToString();

        // Only a stored direction starting with " desc" flips to ascending; anything else flips to
        // descending.
        if (isAsc.StartsWith(" desc"))
        {
            PageBase.SetSessionObject("IsAscending", " asc");
            isAsc = " asc";
        }
        else
        {
            PageBase.SetSessionObject("IsAscending", " desc");
            isAsc = " desc";
        }
        // The column comparison ignores case, so "descripcion" set on first load matches a
        // "Descripcion" command name.
        if (ordenadoPorParametro.ToLower() != ordenadoPorAnterior.ToLower())
        {
            PageBase.SetSessionObject("IsAscending", " asc");
            isAsc = " asc";
        }
        // The command name plus direction, for example "Descripcion" + " desc", forms the order
        // expression passed to EDIFICIO.Listar.
        string ordenarSentido = ((LinkButton)(sender)).CommandName.ToString() + isAsc;

        int? idPais = null;
        if (cboPais.SelectedValue != string.Empty)
        {
            idPais = int.Parse(cboPais.SelectedValue);
        }

        int? idTimeZone = null;
        if (cboZonaHoraria.SelectedValue != string.Empty)
        {
            idTimeZone = int.Parse(cboZonaHoraria.SelectedValue);
        }

        // Unlike BuscarDatos, this neither resets PageIndex nor the count label.
        var results = EDIFICIO.Listar(txtNombre.Text, chkBaja.Checked, idPais, idTimeZone, ordenarSentido);

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                PageBase.SetSessionObject("OrdenadoPorAnteriorLista", ordenadoPorParametro);
            }
            else
            {
                PageBase.SetSessionObject("OrdenadoPorAnterior", ordenadoPorParametro);
            }
        }
        else
        {
            PageBase.SetSessionObject("OrdenadoPorAnterior", ordenadoPorParametro);
        }
        grdBuscar.DataSource = results;
        Session["ListadoEdificio"] = results;
        grdBuscar.DataBind();
    }

    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // The header highlight uses only "OrdenadoPorAnterior", not the list-mode key.
                    if (PageBase.GetSessionObject("OrdenadoPorAnterior") != null &&
                        PageBase.GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            // Each header cell must hold a LinkButton as its second control, or
                            // the cast throws; the match is by substring of the command name.
                            string strExpresionOrdenada = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;
                            if (strExpresionOrdenada.Contains(PageBase.GetSessionObject("OrdenadoPorAnterior").ToString()))
                            {
                                if (PageBase.GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
                                {
                                    e.Row.Cells[i].CssClass = "asc";
                                }
                                else
                                {
                                    e.Row.Cells[i].CssClass = "desc";
                                }
                            }
                        }
                    }
                    break;

                case DataControlRowType.DataRow:
                    // Data rows get a hover colour and an onclick that sends the row index back
                    // through FilaSeleccionada, which ExecuteEvent reads as "filaSeleccionada".
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");

                    string idPais = ((TextBox)e.Row.FindControl("txtIdPais")).Text;
                    if (idPais != string.Empty)
                    {
                        DatoPais[] DatosPais = (DatoPais[])PageBase.GetSessionObject("PAISES_SESION");
                        // When the session country list is missing or has no match, DESC_PAIS is
                        // null, so id "5" shows as "[5]  " and a match shows as "[5]  name".
                        string DESC_PAIS = (DatosPais ?? new DatoPais[0]).Where(R => R.ID_PAIS == int.Parse(idPais)).Select(R => R.DESC_PAIS).FirstOrDefault();

                        ((TextBox)e.Row.FindControl("txtDescPais")).Text = "[" + idPais + "]  " + DESC_PAIS;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Paging rebinds from the cached list instead of querying again, and leaves any row edit mode
    /// first.
    /// </summary>
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdBuscar.PageIndex = e.NewPageIndex;
        if (grdBuscar.EditIndex != -1)
        {
            grdBuscar.EditIndex = -1;
        }

        grdBuscar.DataSource = Session["ListadoEdificio"];
        grdBuscar.DataBind();
    }
}
