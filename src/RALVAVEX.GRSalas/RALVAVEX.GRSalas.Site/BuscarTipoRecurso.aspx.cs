/*
 * Lists resource types in a sortable, paged grid, filtered by description, a checkbox and the
 * session language. From the grid the user can open a resource type for editing, create one, or
 * export the list to Excel. When the page is shown inside a parent window's modal, it can instead
 * send the chosen code back to that parent. Every search stores its IQueryable in
 * Session["ListadoTipoRecurso"], and paging and export reuse it instead of querying again. Sort
 * state lives in session under IsAscending (" asc" or " desc", with the leading space) and
 * OrdenadoPorAnterior, or OrdenadoPorAnteriorLista in list mode. Before leaving for
 * TipoRecurso.aspx, the filter, sort and page are saved as FiltroAnterior, and Page_Load restores
 * them once when existeFiltro is not "false".
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.Security;
using RALVAVEX.GRSalas.BC;


public partial class BuscarTipoRecurso : PageBase
{
    protected Includes_Toolbar ToolbarBusqueda;
    protected Includes_Controles_RalsaraTexto txtDescripcion;
    /// <summary>
    /// Checked is both the second argument to TIPO_RECURSO.Listar and the value GuardarFiltro saves
    /// as ACTIVO, so a restored search uses the same flag.
    /// </summary>
    protected CheckBox chkBaja;
    protected Label lblNumRegistros;
    protected GridView grdBuscar;

    #region Eventos de página

    protected void Page_Load(object sender, EventArgs e)
    {

        // A new session holds none of the IDIOMA or sort entries read later, so the request goes
        // to the timeout page before any of them is used.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaUsuario();

        EstablecerApariencia();

        // This runs on every request, before the first-load block, so a row click is handled
        // before any new search. When the request lacks these fields, the target is null, matches
        // no case and nothing happens.
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {

            // In list mode the sort column is tracked under its own key. It is seeded here with
            // "descripcion" so that OrdenarPor has a value to compare against on the first header
            // click.
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
                }

            }

            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");

            // The default search runs even when a filter is restored below; EstablecerFiltro then
            // searches again with the saved values.
            this.BuscarDatos("Descripcion");

            // Only the exact string "false" discards a saved filter, and any other value restores
            // it. With no parameter at all, the saved filter stays in session untouched.
            if (Request.Params["existeFiltro"] != null)
            {
                if (Request.Params["existeFiltro"].ToString() == "false")
                {
                    SetSessionObject("FiltroAnterior", null);
                }
                else
                {
                    this.EstablecerFiltro();
                }
            }
        }
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("BusquedaRecursoSala");
        ToolbarBusqueda.Titulo = rmGlobal("BusquedaRecursoSala");

    }

    /// <summary>
    /// Dispatches the custom postback. "filaSeleccionada" is the only handled target, and its
    /// argument is the clicked row's index on the grid page now shown.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {

        if (eventTarget != string.Empty)
        {

            switch (eventTarget)
            {

                case "filaSeleccionada":

                    string idFila = eventArg;
                    this.SeleccionRegistro(idFila);

                    break;
            }

        }

    }


    private void SeleccionRegistro(string idFila)
    {
        // The index counts rows on the current page only, matching RowIndex as written by
        // grdBuscar_RowDataBound, and the code read is the text of that row's txtCodigo box. A
        // non-numeric or out-of-range index throws here, outside the try block.
        string valor = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;
        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                // In list mode the page only reports back to its parent when
                // Fnc_Actualiza_Busqueda is given, and without it a click does nothing. Any other
                // TipoBusqueda value, or none, opens the edit page.
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {

                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter sw = new StringWriter(sb);
                        sw.WriteLine("<script>");
                        String accion = Request.Params["Fnc_Actualiza_Busqueda"].ToString();

                        switch (accion)
                        {
                            case "Actualiza":
                                long codigo;
                                string argumento;
                                // A code that parses as a long is written as a bare
                                // invariant-culture number, so 42 gives
                                // window.parent.Actualiza(42,'Actualiza'). Anything else becomes a
                                // quoted JavaScript string with its quotes and control characters
                                // escaped.
                                if (long.TryParse(valor, out codigo))
                                {
                                    argumento = codigo.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    argumento = HttpUtility.JavaScriptStringEncode(valor, true);
                                }
                                sw.WriteLine("window.parent.Actualiza(" + argumento + ",'" + "Actualiza" + "');");
                                break;
                        }

                        // The modal is closed for every accion value, including one that matches
                        // no case and so sends nothing to the parent.
                        sw.WriteLine("window.parent.$.modal.close();");
                        sw.WriteLine("</script>");

                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                        {
                            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), ClientID + "ScriptActualizaTareasBusq", sw.ToString(), false);
                        }

                    }
                }
                else
                {
                    this.AbrirEdicion(valor);
                }
            }
            else
            {
                this.AbrirEdicion(valor);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

    }


    /// <summary>
    /// Saves the current filter, puts the chosen code in session under "ID" and redirects to the
    /// edit page. Passing false to Redirect does not end the response, so the rest of the current
    /// request still runs.
    /// </summary>
    private void AbrirEdicion(string id)
    {
        try
        {
            this.GuardarFiltro();
            SetSessionObject("ID", id);
            Response.Redirect("TipoRecurso.aspx?existeFiltro=true", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }


    /// <summary>
    /// OrdenadoPor goes unchanged to TIPO_RECURSO.Listar as the order expression. It is either a
    /// bare column such as "Descripcion" or a column plus direction as built by EstablecerFiltro.
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {

        try
        {

            string idIdioma = GetSessionObject("IDIOMA").ToString();
            int id_idioma = 0;
            IDIOMA obj = new IDIOMA(idIdioma);
            if (obj != null)
            {
                id_idioma = obj.ID_IDIOMA;
            }

            // Every new search resets the sort state to ascending with no previous column, so the
            // header shows no sort mark and the next header click starts ascending.
            // EstablecerFiltro puts its saved values back afterwards.
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");


            IQueryable queryResult = TIPO_RECURSO.Listar(txtDescripcion.Text, chkBaja.Checked, id_idioma, OrdenadoPor);


            grdBuscar.DataSource = queryResult;
            // The cached value is the query object itself, which grdBuscar_PageIndexChanging binds
            // again and Excel_Click hands on for export.
            Session["ListadoTipoRecurso"] = queryResult;
            // Moving to the first page whenever pages exist keeps a new search from opening on a
            // page index left over from earlier paging.
            if (grdBuscar.PageCount > 0)
            {
                grdBuscar.PageIndex = 0;
            }

            grdBuscar.DataBind();

            lblNumRegistros.Text = string.Empty;

            if (queryResult.Count() > 0)
            {
                // For 7 rows the label reads the ResultadoBusqueda text, then " [7  ", the
                // Registros text and "]". With no rows it stays empty.
                lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " ["
                           + queryResult.Count().ToString()
                           + "  " + Resources.Resource.Registros + "]";
            }


        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }




    #endregion

    #region Eventos de Control

    protected void Salir_Click(object sender, EventArgs e)
    {
        // TipoBusqueda marks the page as opened inside a parent modal, so leaving just closes that
        // modal. Otherwise the cached list is dropped and the user goes to Default.aspx.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {
                ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), ClientID + "ScriptActualizaTareas", sw.ToString(), false);
            }

        }
        else
        {
            Session.Remove("ListadoTipoRecurso");
            Response.Redirect("Default.aspx");
        }
    }


    /// <summary>
    /// Searches again ordered by Descripcion, and BuscarDatos clears any header sort chosen
    /// earlier.
    /// </summary>
    protected void Buscar_Click(object sender, EventArgs e)
    {
        BuscarDatos("Descripcion");
    }

    protected void Nuevo_Click(object sender, EventArgs e)
    {
        // The filter is saved so that returning with existeFiltro=true restores the same search,
        // sort and page.
        this.GuardarFiltro();
        Response.Redirect("TipoRecurso.aspx?existeFiltro=true");
    }

    protected void Excel_Click(object sender, EventArgs e)
    {

        // Export needs the result of an earlier search or sort in this session, and this message
        // shows when none is cached.
        if (GetSessionObject("ListadoTipoRecurso") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            return;
        }

        // The cached query is copied to the "__dataToExportToExcel__" session key before the
        // script opens Includes/ExcelReport.aspx in a new window.
        Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoTipoRecurso"));

        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        sw.WriteLine("<script>");
        // Centers a 900 by 650 window. With an available area of 1600 by 1050, Top is (1050 - 650)
        // / 2 = 200 and Left is (1600 - 900) / 2 = 350.
        sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
        sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");
        sw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
        sw.WriteLine("</script>");
        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
        {
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "ScriptExcel", sw.ToString(), false);
        }
    }

    #endregion

    #region Eventos de grid


    /// <summary>
    /// Snapshots the description, checkbox, sort column, direction and grid page into
    /// FiltroAnterior, the entry EstablecerFiltro reads back. The sort column always comes from
    /// OrdenadoPorAnterior, even in list mode.
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {

            FiltroTipoRecurso filtro = new FiltroTipoRecurso();
            filtro.DESCRIPCION = txtDescripcion.Text;
            filtro.ACTIVO = chkBaja.Checked;

            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                filtro.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();

            }
            else
            {
                filtro.OrderColumn = "";
            }

            // The direction is normalized: a missing value or exactly " asc" gives " asc", and any
            // other stored value gives " desc".
            if (GetSessionObject("IsAscending") != null)
            {
                if (GetSessionObject("IsAscending").ToString() == " asc")
                {
                    filtro.OrderDirection = " asc";
                }
                else
                {
                    filtro.OrderDirection = " desc";
                }

            }
            else
            {
                filtro.OrderDirection = " asc";
            }


            filtro.PageIndex = grdBuscar.PageIndex;


            SetSessionObject("FiltroAnterior", filtro);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }


    /// <summary>
    /// Refills the text box and checkbox from FiltroAnterior, searches with the saved order, then
    /// puts back the saved sort state and page.
    /// </summary>
    private void EstablecerFiltro()
    {
        try
        {
            if (GetSessionObject("FiltroAnterior") != null)
            {
                FiltroTipoRecurso filtro = (FiltroTipoRecurso)GetSessionObject("FiltroAnterior");

                txtDescripcion.Text = filtro.DESCRIPCION.ToString();
                chkBaja.Checked = filtro.ACTIVO.Value;

                // Empty saved values fall back to Descripcion ascending. Column and direction are
                // joined with a space, so "Codigo" and " desc" give "Codigo  desc", with two
                // spaces.
                string ordercolumn = "Descripcion";
                if (filtro.OrderColumn != string.Empty)
                {
                    ordercolumn = filtro.OrderColumn;
                }

                string orderdirection = " asc";
                if (filtro.OrderDirection != string.Empty)
                {
                    orderdirection = filtro.OrderDirection;
                }

                string orderType = ordercolumn + " " + orderdirection;

                this.BuscarDatos(orderType);

                // BuscarDatos vuelve a la primera página y a la ordenación por defecto: se restablecen las del filtro
                SetSessionObject("OrdenadoPorAnterior", filtro.OrderColumn);
                SetSessionObject("IsAscending", orderdirection);
                grdBuscar.PageIndex = filtro.PageIndex;
                grdBuscar.DataBind();
                // Clearing the entry makes the restore happen once; a later load with existeFiltro
                // set but nothing saved keeps the default search.
                SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }


    /// <summary>
    /// Handles clicks on the header LinkButtons, whose CommandName is the column to sort by. The
    /// grid keeps its current page index, and the cached query is replaced by the newly ordered
    /// one.
    /// </summary>
    public void OrdenarPor(Object sender, EventArgs e)
    {

        string orden = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            orden = GetSessionObject("IsAscending").ToString();

        }

        string lastOrderBy = "";

        // The previous column is read from OrdenadoPorAnteriorLista in list mode and from
        // OrdenadoPorAnterior otherwise, which is the same key this method writes below.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                lastOrderBy = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                lastOrderBy = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else if (GetSessionObject("OrdenadoPorAnterior") != null)
        {
            lastOrderBy = GetSessionObject("OrdenadoPorAnterior").ToString();
        }

        string valor = ((LinkButton)sender).CommandName.ToString();


        // Clicking the same column again flips the direction, while a different column, compared
        // without case, always starts ascending. After "Descripcion asc", a click on Descripcion
        // gives "Descripcion desc", and a click on Codigo then gives "Codigo asc".
        if (orden.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            orden = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            orden = " desc";
        }


        if ((valor.ToLower() != lastOrderBy.ToLower()))
        {
            SetSessionObject("IsAscending", " asc");
            orden = " asc";

        }



        string ordenado = ((LinkButton)sender).CommandName.ToString() + orden;

        string idIdioma = GetSessionObject("IDIOMA").ToString();
        int id_idioma = 0;
        IDIOMA obj = new IDIOMA(idIdioma);
        if (obj != null)
        {
            id_idioma = obj.ID_IDIOMA;
        }

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                SetSessionObject("OrdenadoPorAnteriorLista", valor);
            }
            else
            {
                SetSessionObject("OrdenadoPorAnterior", valor);
            }
        }
        else
        {
            SetSessionObject("OrdenadoPorAnterior", valor);
        }


        var queryResult = TIPO_RECURSO.Listar(txtDescripcion.Text, chkBaja.Checked, id_idioma, ordenado);

        grdBuscar.DataSource = queryResult;
        Session["ListadoTipoRecurso"] = queryResult;
        grdBuscar.DataBind();
    }

    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {

                case DataControlRowType.Header:


                    // Only OrdenadoPorAnterior is read to mark the sorted header, not the
                    // list-mode key.
                    if (GetSessionObject("OrdenadoPorAnterior") != null)
                    {
                        if (GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                        {
                            for (int ncol = 0; ncol <= e.Row.Cells.Count - 1; ncol++)
                            {

                                // Each header cell must hold its sort LinkButton as its second
                                // control, or the cast fails and the exception is rethrown. The
                                // match is by substring, so a stored "Descripcion" also marks any
                                // column whose CommandName contains it.
                                string DataFieldName = ((LinkButton)e.Row.Cells[ncol].Controls[1]).CommandName;

                                if (DataFieldName.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
                                {
                                    if (GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
                                    {
                                        e.Row.Cells[ncol].CssClass = "asc";

                                    }
                                    else
                                    {
                                        e.Row.Cells[ncol].CssClass = "desc";

                                    }
                                }
                            }
                        }
                    }

                    break;

                case DataControlRowType.DataRow:

                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    // The page-relative RowIndex passed to FilaSeleccionada is the value
                    // ExecuteEvent expects as the filaSeleccionada argument and SeleccionRegistro
                    // uses to index grdBuscar.Rows.
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }


    protected void grdBuscar_PageIndexChanging(Object sender, GridViewPageEventArgs e)
    {
        //Establecemos el nuevo indce de pagina para mostrar
        grdBuscar.PageIndex = e.NewPageIndex;

        //Verificamos que la propiedad EditIndex no sea -1
        //lo cual indica que se esta editando un registro
        if (grdBuscar.EditIndex != -1)
        {
            //Cancelamos la edicion a traves de esta instruccion
            grdBuscar.EditIndex = -1;
        }


        // Rebinding from the cached query keeps the filter and order of the last search or sort,
        // without reading the text box or checkbox again.
        grdBuscar.DataSource = Session["ListadoTipoRecurso"];
        grdBuscar.DataBind();


    }

    #endregion


}
