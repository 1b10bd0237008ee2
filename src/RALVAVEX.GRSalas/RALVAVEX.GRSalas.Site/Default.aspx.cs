/*
 * Serves the logged-in user's start page with three GridViews, all queried by the user's email:
 * the user's own bookings (RESERVA.Listar_MisReservas), bookings from
 * RESERVA.Listar_ReservasSalaResponsable and resource bookings from
 * RESERVA.Listar_ReservasSalaRecursosResponsable. Page_Load sends visitors without USUARIO_SESION
 * to Login.aspx and dispatches client actions posted in __EVENTTARGET_FNC. On the first request it
 * queries the three lists and may fill PERSONAS_SESION through the service type named in
 * AppSettings["Servicio"]. Each query result is kept in session so paging rebinds without querying
 * again, and each grid's sort handler toggles the direction in its own session keys and then
 * re-queries. Selecting a row stores ID and ID_REPETICION in session and redirects to
 * Reserva.aspx; when the booking has more than one repetition, the user is first asked through
 * divAbrirSerie.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.Servicios;
using System.Web.Profile;

public partial class _Default : PageBase
{
    #region "Métodos"

    /// <summary>
    /// Page_Load
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Verificamos si hay un mensaje guardado de modificar/añadir con éxito una reserva
        if (PageBase.GetSessionObject("MENSAJE_RESERVA") != null)
        {
            string avisoPadre = PageBase.GetSessionObject("MENSAJE_RESERVA").ToString();
            base.MostrarAviso(avisoPadre);
            // Removing the key right after showing it makes the notice appear on this load only,
            // so a refresh or later postback does not repeat it.
            HttpContext.Current.Session.Remove("MENSAJE_RESERVA");
        }

        // This runs before the login check, so pending mail errors are reported on any load of the
        // page, including the first one after a redirect from another page.
        controlErroresCorreo();

        if (PageBase.GetSessionObject("USUARIO_SESION") == null)
        {
            // Response.Redirect with a single argument ends the response, so nothing below runs
            // for a request without USUARIO_SESION. Everything after this point can therefore
            // assume a USUARIO is in session, which the Buscar methods rely on without checking.
            Response.Redirect("Login.aspx");
        }

        base.GetCookies(true);

        // ExecuteEvent runs on every request, postback or not, and before any rebinding, so
        // approval and selection read the checkbox states and row texts restored from view state.
        // When the hidden field is absent, Request returns null, which is not string.Empty, but
        // the switch then matches no case and nothing happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        // EstablecerApariencia has to follow BuscarDatos because it reads the li visibilities that
        // the three Buscar methods set. On postbacks the grids are not rebound here; the handlers
        // that change data call BuscarDatos or their own Buscar method themselves.
        if (!Page.IsPostBack)
        {
            BuscarDatos();
            EstablecerApariencia();
            RellenaUsuarios();
        }

        // The caption is set on every request, postbacks included, so it always comes from the
        // resource file for the current culture.
        this.btnNuevo.Text = Resources.Resource.NuevaReserva; ;
    }

    /// <summary>
    /// btnNuevo_Click
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    protected void btnNuevo_Click(object sender, EventArgs e)
    {
        // Clears the booking keys that row selection and editing leave behind, so Reserva.aspx
        // does not receive the ids of a booking opened earlier in the session.
        PageBase.SetSessionObject("ID", null);
        PageBase.SetSessionObject("RESERVA", null);
        PageBase.SetSessionObject("RESERVA_REPETICION", null);
        // RedirectPermanent answers with a 301 status and ends the response.
        Response.RedirectPermanent("~/Reserva.aspx");
    }



    /// <summary>
    /// Comprueba si existen errores al enviar correos
    /// </summary>
    private void controlErroresCorreo() {
        // The value under listadoErrores is expected to be a List<string>; any other type makes
        // the cast throw.
        if (HttpContext.Current.Session["listadoErrores"] != null)
        {
            List<string> listadoErrores = (List<string>)HttpContext.Current.Session["listadoErrores"];

            // Each message and the resource title are passed through JavaScriptStringEncode, and
            // the lines are joined with the two-character escape \n inside the JavaScript literal.
            // For example, errors "x" and "y" produce alert('Title:\nx\ny'), which shows each
            // error on its own line.
            if (listadoErrores.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "ErrorEnCorreos", "alert ('" + HttpUtility.JavaScriptStringEncode(rmGlobal("ErrorEnvioCorreos")) + ":\\n" + string.Join("\\n", listadoErrores.Select(error => HttpUtility.JavaScriptStringEncode(error)).ToArray()) + "');", true);

                // The list is cleared only after the script is registered, so the alert appears
                // once. An empty list is left in session untouched and produces no alert.
                HttpContext.Current.Session["listadoErrores"] = null;
            }
        }
    }
    #endregion

    #region "Eventos"

    /// <summary>
    /// Routes the client-side action named in eventTarget. Approval and rejection of bookings act
    /// on the rows of grdMisSalas, resource approval acts on grdMisRecursos, and the two
    /// row-selection targets receive a row index in eventArg.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "AprobarMisReservasSalas":
                    AprobarReservas(grdMisSalas);
                    break;
                case "RechazarMisReservasSalas":
                    RechazarReservas(grdMisSalas);
                    break;
                case "AprobarMisReservasRecursos":
                    AprobarRecursos();
                    break;
                case "filaSeleccionadaMisReservas":
                    {
                        // eventArg is parsed with int.Parse by SeleccionRegistroMisReservas and
                        // used as an index into the current page's Rows. This matches the RowIndex
                        // that grdMisReservas_RowDataBound writes into each row's onclick call.
                        string sIdFilaGrd = eventArg;
                        SeleccionRegistroMisReservas(sIdFilaGrd);
                        break;
                    }

                case "filaSeleccionadaMisSalas":
                    {
                        string sIdFilaGrd = eventArg;
                        SeleccionRegistroMisSalas(sIdFilaGrd);
                        break;
                    }
                // This target is the answer from the series panel: it reads rdbAbrirReserva and
                // opens the booking, taking the same path as btnAceptar_Click.
                case "AbrirReserva":
                    this.SeleccionarAbrirReserva();
                    break;
            }
        }            
    }

    /// <summary>
    /// AprobarReservas
    /// </summary>
    private void AprobarReservas(GridView grd)
    {
        // Set only when at least one checked row leads to a repetition that is then accepted. It
        // decides which notice is shown and whether the lists are re-queried.
        bool reservasAceptadas = false;

        try
        {
            foreach (GridViewRow fila in grd.Rows)
            {
                CheckBox ckb = (CheckBox)fila.FindControl("chkSeleccionar");
                if (ckb.Checked)
                {
                    string idReserva = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtReserva")).Text;
                    string idRepeticion = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtRepeticion")).Text;

                    // A checked row is skipped silently when its txtReserva or txtRepeticion is
                    // empty.
                    if (idReserva != string.Empty && idRepeticion != string.Empty)
                    {
                        // Each checked row loads its booking by id, so two checked repetitions of
                        // the same booking load it twice. Each repetition is accepted through its
                        // own RESERVA instance.
                        RESERVA r = new RESERVA(int.Parse(idReserva));

                        if (r != null)
                        {
                            // The repetition is looked up on the loaded booking. When that lookup
                            // returns null, the row is left as it is and does not count toward
                            // reservasAceptadas.
                            RESERVA_REPETICION rr = r.ObtenerRepeticion(int.Parse(idRepeticion));

                            if (rr != null)
                            {
                                r.AceptaReserva(rr);
                                reservasAceptadas = true;
                            }
                        }
                    }
                }
            }

            // When at least one repetition is accepted, BuscarDatos re-queries all three lists so
            // the grids show the new states, sorted by Fecha. When rows were checked but none
            // resolved to a repetition, the user sees the same notice as when nothing was checked.
            if (reservasAceptadas)
            {
                this.BuscarDatos();
                base.MostrarAviso(Resources.Resource.ReservasAprobadas);
            }
            else
            {
                base.MostrarAviso(Resources.Resource.DebeSeleccionarAlgunRegistro);
            }

            // Running the mail error check again reports any entries present in listadoErrores
            // after the loop in this same response, instead of on the next load.
            controlErroresCorreo();

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// RechazarReservas
    /// </summary>
    private void RechazarReservas(GridView grd)
    {
        // Works like AprobarReservas, with the same skip rules for empty ids and null repetitions,
        // but calls CancelaReserva on each resolved repetition of grdMisSalas.
        bool reservasRechazadas = false;

        try
        {
            foreach (GridViewRow fila in grd.Rows)
            {
                CheckBox ckb = (CheckBox)fila.FindControl("chkSeleccionar");
                if (ckb.Checked)
                {
                    string idReserva = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtReserva")).Text;
                    string idRepeticion = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtRepeticion")).Text;

                    if (idReserva != string.Empty && idRepeticion != string.Empty)
                    {
                        RESERVA r = new RESERVA(int.Parse(idReserva));

                        if (r != null)
                        {
                            RESERVA_REPETICION rr = r.ObtenerRepeticion(int.Parse(idRepeticion));

                            if (rr != null)
                            {
                                r.CancelaReserva(rr);
                                reservasRechazadas = true;
                            }
                        }
                    }
                }
            }

            // Any cancellation re-queries all three lists. Otherwise the user is told to select a
            // row.
            if (reservasRechazadas)
            {
                this.BuscarDatos();
                base.MostrarAviso(Resources.Resource.ReservasCanceladas);
            }
            else
            {
                base.MostrarAviso(Resources.Resource.DebeSeleccionarAlgunRegistro);
            }

            controlErroresCorreo();

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// AprobarRecursos
    /// </summary>
    private void AprobarRecursos()
    {
        // Set only when at least one checked row resolves to a RESERVA_REPETICION_TIPO_RECURSO
        // that is passed to GestionaRecurso.
        bool reservasAceptadas = false;

        try
        {
            //Miramos los registros seleccionados de mis recursos
            foreach (GridViewRow fila in grdMisRecursos.Rows)
            {
                CheckBox ckb = (CheckBox)fila.FindControl("chkSeleccionar");
                if (ckb.Checked)
                {
                    string idReserva = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtReserva")).Text;
                    string idRepeticion = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtRepeticion")).Text;
                    // Resource rows need a third id, the resource type, and a row is skipped when
                    // any of the three ids is empty.
                    string idTipoRecurso = ((Includes_Controles_RalsaraTexto)fila.FindControl("txtIdTipoRecurso")).Text;

                    if (idReserva != string.Empty && idRepeticion != string.Empty && idTipoRecurso != string.Empty)
                    {
                        RESERVA r = new RESERVA(int.Parse(idReserva));

                        if (r != null)
                        {
                            // The lookup needs both the repetition id and the resource type id, so
                            // one repetition can show up in several rows, one per resource type.
                            RESERVA_REPETICION_TIPO_RECURSO rrtr = r.ObtenerRepeticionTipoRecurso(int.Parse(idRepeticion), int.Parse(idTipoRecurso));
                            if (rrtr != null)
                            {
                                r.GestionaRecurso(rrtr);
                                reservasAceptadas = true;
                            }

                        }
                    }
                }
            }

            // Unlike the booking approval methods, this one shows no notice and does not re-query
            // when nothing was approved.
            if (reservasAceptadas) {
                this.BuscarDatos();
                base.MostrarAviso(Resources.Resource.ReservasAprobadas);
            }



            // The startup script sets the client variable idTabSeleccionado: 2 while grdMisSalas
            // is visible, otherwise 1. grdMisRecursos_PageIndexChanging and MisRecursosOrdenarPor
            // make the same choice after acting on the resources grid.
            if (grdMisSalas.Visible) {
                ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
            }
            else {
                ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
            }

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    #endregion

    /// <summary>
    /// Reads the li visibilities left by the three Buscar methods, so it only makes sense after
    /// BuscarDatos. divMesanjeSinDatos is shown exactly when none of the three tabs is visible.
    /// </summary>
    private void EstablecerApariencia()
    {
        //Comprobamos que el usuario no tiene ningún registro
        //vamos comprobando los todos los origenes
        if (!liMisReservas.Visible && !liMisSalas.Visible && !liMisRecursos.Visible)
        {
            //No existe ningún registro en ningún origen
            divMesanjeSinDatos.Visible = true;
        }
        else
        {
            divMesanjeSinDatos.Visible = false;
        }
    }

    /// <summary>
    /// BuscarDatos
    /// </summary>
    private void BuscarDatos()
    {
        // Every list is queried with "Fecha" and no direction suffix. The sort handlers pass
        // strings such as "Fecha desc" instead, so calling BuscarDatos after an action puts all
        // three grids back in the default order.
        this.BuscarMisReservas("Fecha");
        this.BuscarMisSalasReservas("Fecha");
        this.BuscarMisRecursos("Fecha");
    }

    /// <summary>
    /// Método que despues de rellemarse, recorre el listado y se queda solo con los
    /// usuarios de las mismas empresas que el usuario autenticado
    /// </summary>
    private void RellenaUsuarios()
    {
        // Fills PERSONAS_SESION with the people found for each company of the logged-in person.
        // Nothing happens without a USUARIO in session, when PERSONAS_SESION is already set, or
        // when there is no token.
        try
        {
            USUARIO usuLogado = (USUARIO)PageBase.GetSessionObject("USUARIO_SESION");

            if (usuLogado != null)
            {

                if (PageBase.GetSessionObject("PERSONAS_SESION") == null)
                {
                    // Without ID_TOKEN_SESION the token is empty and the service is never called,
                    // so PERSONAS_SESION stays unset.
                    string token = PageBase.GetSessionObject("ID_TOKEN_SESION") != null ? PageBase.GetSessionObject("ID_TOKEN_SESION").ToString() : string.Empty;
                    string empresaPorDefecto = "34";

                    if (token != string.Empty)
                    {
                        // Type.GetType is called with throwOnError and ignoreCase both true, so a
                        // missing or misspelled type name throws instead of returning null. The
                        // type is created through its parameterless constructor and must implement
                        // IServicios.
                        Type tipoServicio = Type.GetType(ConfigurationManager.AppSettings["Servicio"], true, true);
                        IServicios servicio = (IServicios)Activator.CreateInstance(tipoServicio);

                        // The logged-in person is searched for by name parts and email, with the
                        // other filters left empty. Only the first match is used.
                        DatoPersona[] personasLogado = servicio.BuscaPersonas(token, string.Empty, usuLogado.NOMBRE, usuLogado.APELLIDO1, usuLogado.APELLIDO2, string.Empty, string.Empty, string.Empty, string.Empty, usuLogado.EMAIL);

                        if (personasLogado != null)
                        {
                            DatoPersona personaLogado = personasLogado.FirstOrDefault();
                            DatoPersona[] datoPersonas = null;

                            if (personaLogado != null)
                            {
                                // For each job of that person, the company id becomes the search
                                // filter, and people are searched for in that company, together
                                // with the user's email.
                                foreach (DatoPersonaPuesto puesto in personaLogado.PERSONA_PUESTO)
                                {
                                    empresaPorDefecto = puesto.ID_EMPRESA.ToString();
                                    DatoPersona[] datoPersonasTitulares;

                                    datoPersonasTitulares = servicio.BuscaPersonas(token, empresaPorDefecto, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, usuLogado.EMAIL);


                                    // The first non-null result seeds datoPersonas, and later ones
                                    // are merged with Union, which drops duplicates by the
                                    // equality DatoPersona defines. For example, if job A returns
                                    // null and job B returns [p1, p2], the result is [p1, p2]; a
                                    // null result in a later job is simply skipped.
                                    if (datoPersonas != null)
                                    {
                                        if (datoPersonasTitulares != null)
                                        {
                                            datoPersonas = datoPersonas.Union(datoPersonasTitulares).ToArray();
                                        }
                                    }
                                    else
                                    {
                                        datoPersonas = datoPersonasTitulares;
                                    }
                                }
                            }

                            // Both a null result and an empty array store null under
                            // PERSONAS_SESION, so other code only has to check for null.
                            if (datoPersonas != null)
                            {
                                if (datoPersonas.Count() > 0)
                                {
                                    Session.Add("PERSONAS_SESION", datoPersonas);
                                }
                                else
                                {
                                    Session.Add("PERSONAS_SESION", null);
                                }
                            }
                            else
                            {
                                Session.Add("PERSONAS_SESION", null);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// BuscarMisReservas
    /// </summary>
    /// <param name="ordenadoPor">ordenadoPor</param>
    private void BuscarMisReservas(String ordenadoPor)
    {
        // USUARIO_SESION is assumed to be set, because Page_Load redirects before any call when it
        // is missing.
        USUARIO usuLogado = (USUARIO)PageBase.GetSessionObject("USUARIO_SESION");

        // ordenadoPor is "Fecha" from BuscarDatos or a column plus " asc" or " desc" from
        // OrdenarPor. The IQueryable itself, not a materialized list, goes into session, and it is
        // used again for DataBind and for both Count calls. Whether each use queries again depends
        // on the provider Listar_MisReservas returns.
        IQueryable LstReservas = RESERVA.Listar_MisReservas(usuLogado.EMAIL, ordenadoPor);

        // Guardar el resultado búsqueda
        Session["ListadoMisReservas"] = LstReservas;

        // Bind
        grdMisReservas.DataSource = LstReservas;
        // DataBind fires grdMisReservas_RowDataBound for each row, which reads
        // OrdenadoPorAnterior. For that reason OrdenarPor stores the new sort column before
        // calling this method.
        grdMisReservas.DataBind();

        // Unlike the other two lists, an empty result does not hide liMisReservas; only the label
        // loses its count.
        if (LstReservas.Count() > 0)
        {
            liMisReservas.Visible = true;
            litInfoMisReservas.Text = Resources.Resource.MisReservas + " (" + LstReservas.Count().ToString() + ")";
            liMisReservas.Focus();
        }else
        {
            litInfoMisReservas.Text = Resources.Resource.MisReservas;
        }
    }

    /// <summary>
    /// Formats each bound row of the user's own bookings and marks the sorted header cell with the
    /// CSS class asc or desc.
    /// </summary>
    protected void grdMisReservas_RowDataBound(Object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // OrdenadoPorAnterior and IsAscending are written by OrdenarPor, so before any
                    // sort click no header is marked.
                    if (PageBase.GetSessionObject("OrdenadoPorAnterior") != null && PageBase.GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; ++i)
                        {
                            // The cast expects the sort LinkButton at Controls[1] of every header
                            // cell. Its CommandName is the column name that OrdenarPor receives.
                            string order = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;
                            // The match uses Contains, so a stored column name also matches any
                            // CommandName that includes it. For example, a stored "Fecha" would
                            // mark both "Fecha" and "FechaAlta".
                            if (order.Contains(PageBase.GetSessionObject("OrdenadoPorAnterior").ToString()))
                            {
                                // IsAscending is stored with a leading space, as " asc" or "
                                // desc". Trim and ToLower reduce it to "asc" for the comparison,
                                // and any other value marks the cell desc.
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
                    // The whole row calls FilaSeleccionadaMisReservas with RowIndex. RowIndex
                    // counts from the top of the current page, which is also how
                    // SeleccionRegistroMisReservas indexes Rows, so paging does not shift the
                    // selection.
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    e.Row.Attributes.Add("onclick", "FilaSeleccionadaMisReservas(" + e.Row.RowIndex.ToString() + ");");

                    #region "Control de txtFecha"
                    // DateTime.Parse and ToShortDateString both use the current culture, so the
                    // bound text has to be parseable in that culture or the handler throws.
                    string sFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                    if (sFecha != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = DateTime.Parse(sFecha).ToShortDateString();
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).ToolTip = DateTime.Parse(sFecha).ToShortDateString();
                    }
                    #endregion

                    #region "Control de txtHora"

                    //Hora Inicio
                    string sHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                    // The value is parsed as a TimeSpan and shown as zero-padded hours and
                    // minutes, so "9:05:30" becomes "09:05". Seconds and any day part are dropped.
                    if (sHoraInicio != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                    }

                    //Hora Fin
                    string sHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    if (sHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                    }

                    #endregion

                    #region "Control de txtDescPais"
                    // The country name comes from the DatoPais array in PAISES_SESION. When that
                    // is missing, empty, or has no matching ID_PAIS, txtDescPais keeps its bound
                    // text.
                    string sIdPais = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdPais")).Text;
                    if (sIdPais != string.Empty && PageBase.GetSessionObject("PAISES_SESION") != null)
                    {
                        DatoPais[] datoPais = (DatoPais[])PageBase.GetSessionObject("PAISES_SESION");

                        if (datoPais != null && datoPais.Count() > 0)
                        {
                            // int.Parse(sIdPais) sits inside the predicate, so it runs once for
                            // each country checked until the match is found.
                            DatoPais datoPaisSeleccionada = datoPais.Where(r => r.ID_PAIS == int.Parse(sIdPais)).FirstOrDefault();

                            if (datoPaisSeleccionada != null)
                            {
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).Text = datoPaisSeleccionada.DESC_PAIS;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).ToolTip = datoPaisSeleccionada.DESC_PAIS;
                            }
                        }
                    }
                    #endregion

                    #region "Control de txtEstado"

                    // The codes p, a and c are matched without regard to case and replaced with
                    // resource texts. Any other code keeps its bound text, and an empty code stays
                    // empty.
                    string sEstado = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text;
                    string idResponsableSala = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtResponsableSala")).Text;

                    if (sEstado != string.Empty)
                    {
                        switch (sEstado.ToLower())
                        {
                            case "p":
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resources.Resource.Pendiente;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resources.Resource.Pendiente;
                                break;
                            case "a":
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resources.Resource.Aceptado;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resources.Resource.Aceptado;
                                break;
                            case "c":
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resources.Resource.Cancelado;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resources.Resource.Cancelado;
                                break;
                        }
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = string.Empty;
                    }

                    #endregion

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Paging rebinds from the IQueryable kept in ListadoMisReservas, so the current sort order is
    /// kept and the data is not fetched again through Listar_MisReservas.
    /// </summary>
    protected void grdMisReservas_PageIndexChanging(Object sender, GridViewPageEventArgs e)
    {

        // Establecer el índice de página
        grdMisReservas.PageIndex = e.NewPageIndex;

        // Cancelar la edición
        if (grdMisReservas.EditIndex != -1)
        {
            // Leaving edit mode keeps an edit row index from carrying over to a different row on
            // the new page.
            grdMisReservas.EditIndex = -1;
        }

        // Rebind
        grdMisReservas.DataSource = Session["ListadoMisReservas"];
        grdMisReservas.DataBind();
    }

    /// <summary>
    /// Toggles the sort direction for grdMisReservas. Clicking the same column again flips between
    /// ascending and descending, and clicking a new column starts ascending. For example, the first
    /// click on Fecha reads the default " asc", flips it to " desc", then resets it to " asc"
    /// because the previous column "" differs, which gives "Fecha asc"; a second click gives "Fecha
    /// desc".
    /// </summary>
    public void OrdenarPor(Object sender, EventArgs e)
    {
        string IsAscending = " asc";
        if (PageBase.GetSessionObject("IsAscending") != null)
        {
            IsAscending = PageBase.GetSessionObject("IsAscending").ToString();
        }

        string strOrdenadoPorAnterior = "";
        // A TipoBusqueda value of "lista" reads OrdenadoPorAnteriorLista, and any other value
        // reads OrdenadoPorAnterior. Only when the parameter is absent is the session value
        // checked for null first.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                strOrdenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                strOrdenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else if (PageBase.GetSessionObject("OrdenadoPorAnterior") != null)
        {
            strOrdenadoPorAnterior = PageBase.GetSessionObject("OrdenadoPorAnterior").ToString();
        }

        string order = ((LinkButton)sender).CommandName.ToString();

        if (IsAscending.StartsWith(" desc"))
        {
            PageBase.SetSessionObject("IsAscending", " asc");
            IsAscending = " asc";
        }
        else
        {
            PageBase.SetSessionObject("IsAscending", " desc");
            IsAscending = " desc";
        }

        // The column comparison ignores case, so "fecha" and "Fecha" count as the same column and
        // keep the flipped direction.
        if (order.ToLower() != strOrdenadoPorAnterior.ToLower())
        {
            PageBase.SetSessionObject("IsAscending", " asc");
            IsAscending = " asc";
        }

        // The column is stored before the query, so the header marking in
        // grdMisReservas_RowDataBound, which runs during the DataBind inside BuscarMisReservas,
        // already sees the new column.
        PageBase.SetSessionObject("OrdenadoPorAnterior", order);

        string strOrderBy = ((LinkButton)sender).CommandName.ToString() + IsAscending;

        BuscarMisReservas(strOrderBy);
    }

    /// <summary>
    /// idFila must be a valid index into the rows of the page currently shown; a value outside that
    /// range makes Rows throw.
    /// </summary>
    private void SeleccionRegistroMisReservas(string idFila)
    {
        string strIdReserva = ((Includes_Controles_RalsaraTexto)grdMisReservas.Rows[int.Parse(idFila)].FindControl("txtReserva")).Text;
        string strIdRepeticion = ((Includes_Controles_RalsaraTexto)grdMisReservas.Rows[int.Parse(idFila)].FindControl("txtRepeticion")).Text;


        SeleccionRegistro(strIdReserva, strIdRepeticion);
    }

    private void SeleccionRegistroMisSalas(string idFila) {
        string strIdReserva = ((Includes_Controles_RalsaraTexto)grdMisSalas.Rows[int.Parse(idFila)].FindControl("txtReserva")).Text;
        string strIdRepeticion = ((Includes_Controles_RalsaraTexto)grdMisSalas.Rows[int.Parse(idFila)].FindControl("txtRepeticion")).Text;

        SeleccionRegistro(strIdReserva, strIdRepeticion);
    }

    /// <summary>
    /// Stores the selection in session and decides whether to ask about the series. Nothing happens
    /// when either id is empty.
    /// </summary>
    private void SeleccionRegistro(string idReserva, string idRepeticion) {
        try {

            if (idReserva != string.Empty && idRepeticion != string.Empty)
            {
                PageBase.SetSessionObject("ID", idReserva);
                PageBase.SetSessionObject("ID_REPETICION", idRepeticion);

                //Revisamos si la reserva es de una sola repetición o de varias.
                RESERVA r = new RESERVA(int.Parse(idReserva));

                // REPETICIONES is compared with null, so it can be missing. A missing value or a
                // value of at most 1 opens the booking directly. For example, 3 repetitions hide
                // paginaPrincipal and show divAbrirSerie, while exactly 1 first clears
                // ID_REPETICION and then redirects.
                if (r.REPETICIONES != null)
                {
                    if (r.REPETICIONES > 1)
                    {
                        this.paginaPrincipal.Visible = false;
                        this.divAbrirSerie.Visible = true;
                    }
                    else
                    {
                        PageBase.SetSessionObject("ID_REPETICION", null);
                        this.AbrirReserva();
                    }
                }
                else
                {
                    this.AbrirReserva();
                }
            }
        }
        catch (Exception ex) {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Because endResponse is false, the request continues through the rest of the page life cycle
    /// after the redirect is set; only the browser follows the new location.
    /// </summary>
    private void AbrirReserva() {
        try
        {
            Response.Redirect("Reserva.aspx",false);
        }
        catch (Exception ex) {
            throw new Exception(ex.Message);
        }
    }

    private void SeleccionarAbrirReserva() {
        try
        {
            // A selected value of "1" clears ID_REPETICION, so Reserva.aspx receives only ID. Any
            // other value, or no selection, keeps the repetition id that SeleccionRegistro stored.
            string seleccion = this.rdbAbrirReserva.SelectedValue;
            switch (seleccion) {
                case "1":
                    PageBase.SetSessionObject("ID_REPETICION", null);
                    break;
            }

            this.AbrirReserva();
        }
        catch (Exception ex) {
            throw new Exception(ex.Message);
        }
      
    }

    protected void btnAceptar_Click(object sender, EventArgs e)
    {
        try {
            // This is the same path as the AbrirReserva event target in ExecuteEvent.
            SeleccionarAbrirReserva();
        }
        catch (Exception ex) {
            throw new Exception(ex.Message);
        }
    }

    protected void btnCancelar_Click(object sender, EventArgs e)
    {
        try
        {
            // Returns from the series panel to the main view and re-queries the lists. ID and
            // ID_REPETICION stay in session until the next selection or btnNuevo_Click.
            this.paginaPrincipal.Visible = true;
            this.divAbrirSerie.Visible = false;
            this.BuscarDatos();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Lists bookings for this user through Listar_ReservasSalaResponsable. The result goes into
    /// ListadoMisSalas for paging, just as the user's own bookings go into ListadoMisReservas.
    /// </summary>
    private void BuscarMisSalasReservas(String ordenadoPor) {
        USUARIO usuLogado = (USUARIO)PageBase.GetSessionObject("USUARIO_SESION");

        IQueryable lstReservas = RESERVA.Listar_ReservasSalaResponsable(usuLogado.EMAIL,ordenadoPor);

        // Guardar el resultado búsqueda
        Session["ListadoMisSalas"] = lstReservas;

        // Bind
        grdMisSalas.DataSource = lstReservas;
        grdMisSalas.DataBind();

        // With results, the tab and the approve and reject buttons are shown. With none, the div,
        // tab and buttons are hidden, and that drives both EstablecerApariencia and the tab index
        // chosen from grdMisSalas.Visible.
        if (lstReservas.Count() > 0)
        {
            liMisSalas.Visible = true;
            litInfoMisSalas.Text = Resources.Resource.MisReservasSalas + " (" + lstReservas.Count().ToString() + ")";
            btnAprobarMisSalas.Visible = true;
            btnRechazarMisSalas.Visible = true;
        }
        else {
            divMisSalas.Visible = false;
            liMisSalas.Visible = false;
            btnAprobarMisSalas.Visible = false;
            btnRechazarMisSalas.Visible = false;
        }
    }

    /// <summary>
    /// Formats rows of grdMisSalas. It uses its own session sort keys, skips header cells whose
    /// Controls[1] is not a LinkButton, and leaves state codes as bound.
    /// </summary>
    protected void grdMisSalas_RowDataBound(Object sender, GridViewRowEventArgs e) {

        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    if (PageBase.GetSessionObject("OrdenadoPorAnteriorSalas") != null && PageBase.GetSessionObject("OrdenadoPorAnteriorSalas").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; ++i)
                        {
                            Control objCommandButton = e.Row.Cells[i].Controls[1];

                            if (objCommandButton.GetType() == typeof(LinkButton))
                            {
                                string order = ((LinkButton)objCommandButton).CommandName;
                                if (order.Contains(PageBase.GetSessionObject("OrdenadoPorAnteriorSalas").ToString()))
                                {
                                    // IsAscendingSalas is written together with
                                    // OrdenadoPorAnteriorSalas by MisSalasOrdenarPor, so when the
                                    // column key is present the direction key is present as well.
                                    if (PageBase.GetSessionObject("IsAscendingSalas").ToString().Trim().ToLower() == "asc")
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
                    }
                    break;

                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");

                    // Every cell except the last gets the click handler, so a click in the last
                    // cell does not trigger row selection.
                    for (int i = 0; i < e.Row.Cells.Count - 1; i++)
                    {
                        e.Row.Cells[i].Attributes.Add("onclick", "FilaSeleccionadaMisSalas(" + e.Row.RowIndex.ToString() + ");");
                    }


                    #region "Control de txtFecha"
                    // Unlike the user's own bookings grid, only the text is formatted here and no
                    // tooltip is set for the date.
                    string sFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                    if (sFecha != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = DateTime.Parse(sFecha).ToShortDateString();
                    }
                    #endregion

                    #region "Control de txtHora"

                    //Hora Inicio
                    string sHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                    if (sHoraInicio != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                    }

                    //Hora Fin
                    string sHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    if (sHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                    }

                    #endregion

                    #region "Control de txtDescPais"
                    string sIdPais = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdPais")).Text;
                    if (sIdPais != string.Empty && PageBase.GetSessionObject("PAISES_SESION") != null)
                    {
                        DatoPais[] datoPais = (DatoPais[])PageBase.GetSessionObject("PAISES_SESION");

                        if (datoPais != null && datoPais.Count() > 0)
                        {
                            DatoPais datoPaisSeleccionada = datoPais.Where(r => r.ID_PAIS == int.Parse(sIdPais)).FirstOrDefault();

                            if (datoPaisSeleccionada != null)
                            {
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).Text = datoPaisSeleccionada.DESC_PAIS;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).ToolTip = datoPaisSeleccionada.DESC_PAIS;
                            }
                        }
                    }
                    #endregion

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    
    }

    protected void grdMisSalas_PageIndexChanging(Object sender, GridViewPageEventArgs e) {
        // Establecer el índice de página
        grdMisSalas.PageIndex = e.NewPageIndex;

        // Cancelar la edición
        if (grdMisSalas.EditIndex != -1)
        {
            grdMisSalas.EditIndex = -1;
        }

        // Rebind
        grdMisSalas.DataSource = Session["ListadoMisSalas"];
        grdMisSalas.DataBind();

        // After paging the rooms grid, idTabSeleccionado is set to 1.
        ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
    }

    /// <summary>
    /// Uses the same toggle rules as OrdenarPor, but with the keys IsAscendingSalas and
    /// OrdenadoPorAnteriorSalas, so sorting this grid does not affect the direction of the other
    /// grids.
    /// </summary>
    public void MisSalasOrdenarPor(Object sender, EventArgs e)
    {
        string IsAscendingSalas = " asc";

        if (PageBase.GetSessionObject("IsAscendingSalas") != null)
        {
            IsAscendingSalas = PageBase.GetSessionObject("IsAscendingSalas").ToString();
        }

        string strOrdenadoPorAnteriorSalas = "";

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                strOrdenadoPorAnteriorSalas = PageBase.GetSessionObject("OrdenadoPorAnteriorListaSalas").ToString();
            }
            else
            {
                strOrdenadoPorAnteriorSalas = PageBase.GetSessionObject("OrdenadoPorAnteriorSalas").ToString();
            }
        }
        else if (PageBase.GetSessionObject("OrdenadoPorAnteriorSalas") != null)
        {
            strOrdenadoPorAnteriorSalas = PageBase.GetSessionObject("OrdenadoPorAnteriorSalas").ToString();
        }

        string order = ((LinkButton)sender).CommandName.ToString();

        if (IsAscendingSalas.StartsWith(" desc"))
        {
            PageBase.SetSessionObject("IsAscendingSalas", " asc");
            IsAscendingSalas = " asc";
        }
        else
        {
            PageBase.SetSessionObject("IsAscendingSalas", " desc");
            IsAscendingSalas = " desc";
        }

        if (order.ToLower() != strOrdenadoPorAnteriorSalas.ToLower())
        {
            PageBase.SetSessionObject("IsAscendingSalas", " asc");
            IsAscendingSalas = " asc";
        }

        string strOrderBy = ((LinkButton)sender).CommandName.ToString() + IsAscendingSalas;

        // As in OrdenarPor, the column is stored before the query so that the header marking
        // during DataBind uses it.
        PageBase.SetSessionObject("OrdenadoPorAnteriorSalas", order);

        BuscarMisSalasReservas(strOrderBy);
        /*Ponemos el index tab a uno por si hemos modificado o aprobado alguna reserva del tab 2 y los datos que nos devuelve el obj
        estan visibles en el tab 2.*/
        ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
    }




    private void BuscarMisRecursos(String ordenadoPor) {
        USUARIO usuLogado = (USUARIO)PageBase.GetSessionObject("USUARIO_SESION");

        // Session.Add overwrites an existing key in the same way as the indexer assignment used
        // for the other two lists.
        IQueryable lstReservas = RESERVA.Listar_ReservasSalaRecursosResponsable(usuLogado.EMAIL, ordenadoPor);

        // Guardar el resultado búsqueda
        Session.Add("ListadoMisRecursos",lstReservas);

        // Bind
        grdMisRecursos.DataSource = lstReservas;
        grdMisRecursos.DataBind();

        // With no results, the div, tab and approve button are hidden, and there is no reject
        // button for resources.
        if (lstReservas.Count() > 0)
        {
            liMisRecursos.Visible = true;
            litInfoMisRecursos.Text = Resources.Resource.MisReservasRecursos + " (" + lstReservas.Count().ToString() + ")";
            btnAprobarMisRecursos.Visible = true;
        }
        else
        {
            divMisRecursos.Visible = false;
            liMisRecursos.Visible = false;
            btnAprobarMisRecursos.Visible = false;
        }
    }

    /// <summary>
    /// Resource rows get no hover or click handlers and no country or state mapping; only date and
    /// times are formatted, and the header is marked from the Recursos sort keys.
    /// </summary>
    protected void grdMisRecursos_RowDataBound(Object sender, GridViewRowEventArgs e)
    {

         try
         {
             switch (e.Row.RowType)
             {
                 case DataControlRowType.Header:
                     if (PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos") != null && PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos").ToString() != string.Empty)
                     {
                         for (int i = 0; i <= e.Row.Cells.Count - 1; ++i)
                         {
                             Control objCommandButton = e.Row.Cells[i].Controls[1];

                             if (objCommandButton.GetType() == typeof(LinkButton))
                             {
                                 string order = ((LinkButton)objCommandButton).CommandName;
                                 if (order.Contains(PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos").ToString()))
                                 {
                                     if (PageBase.GetSessionObject("IsAscendingRecursos").ToString().Trim().ToLower() == "asc")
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
                     }
                     break;

                 case DataControlRowType.DataRow:

                     #region "Control de txtFecha"
                     string sFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                     if (sFecha != string.Empty)
                     {
                         ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = DateTime.Parse(sFecha).ToShortDateString();
                     }
                     #endregion

                     #region "Control de txtHora"

                     //Hora Inicio
                     string sHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                     if (sHoraInicio != string.Empty)
                     {
                         ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                         ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(sHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraInicio).Minutes.ToString("00");
                     }

                     //Hora Fin
                     string sHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                     if (sHoraFin != string.Empty)
                     {
                         ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                         ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(sHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(sHoraFin).Minutes.ToString("00");
                     }

                     #endregion

                     break;
             }
         }
         catch (Exception ex)
         {
            throw new Exception(ex.Message);
         }
    }

    protected void grdMisRecursos_PageIndexChanging(Object sender, GridViewPageEventArgs e)
    {
        // Establecer el índice de página
        grdMisRecursos.PageIndex = e.NewPageIndex;

        // Cancelar la edición
        if (grdMisRecursos.EditIndex != -1)
        {
            grdMisRecursos.EditIndex = -1;
        }

        // Rebind
        grdMisRecursos.DataSource = Session["ListadoMisRecursos"];
        grdMisRecursos.DataBind();

        // grdMisSalas.Visible is false while its containing div is hidden, which happens when the
        // rooms list is empty. This picks the same idTabSeleccionado as AprobarRecursos.
        if (grdMisSalas.Visible) {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
        }
        else {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
        }
    }

    /// <summary>
    /// Uses the same toggle rules as OrdenarPor, but with IsAscendingRecursos and
    /// OrdenadoPorAnteriorRecursos. For example, clicking Fecha twice in this grid gives "Fecha
    /// asc" and then "Fecha desc".
    /// </summary>
    public void MisRecursosOrdenarPor(Object sender, EventArgs e)
    {
        string IsAscendingRecursos = " asc";

        if (PageBase.GetSessionObject("IsAscendingRecursos") != null)
        {
            IsAscendingRecursos = PageBase.GetSessionObject("IsAscendingRecursos").ToString();
        }

        string strOrdenadoPorAnteriorRecursos = "";

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                strOrdenadoPorAnteriorRecursos = PageBase.GetSessionObject("OrdenadoPorAnteriorListaRecursos").ToString();
            }
            else
            {
                strOrdenadoPorAnteriorRecursos = PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos").ToString();
            }
        }
        else if (PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos") != null)
        {
            strOrdenadoPorAnteriorRecursos = PageBase.GetSessionObject("OrdenadoPorAnteriorRecursos").ToString();
        }

        string order = ((LinkButton)sender).CommandName.ToString();

        if (IsAscendingRecursos.StartsWith(" desc"))
        {
            PageBase.SetSessionObject("IsAscendingRecursos", " asc");
            IsAscendingRecursos = " asc";
        }
        else
        {
            PageBase.SetSessionObject("IsAscendingRecursos", " desc");
            IsAscendingRecursos = " desc";
        }

        if (order.ToLower() != strOrdenadoPorAnteriorRecursos.ToLower())
        {
            PageBase.SetSessionObject("IsAscendingRecursos", " asc");
            IsAscendingRecursos = " asc";
        }

        string strOrderBy = ((LinkButton)sender).CommandName.ToString() + IsAscendingRecursos;

        // Storing the column before BuscarMisRecursos lets grdMisRecursos_RowDataBound mark the
        // new header during the rebind.
        PageBase.SetSessionObject("OrdenadoPorAnteriorRecursos", order);

        BuscarMisRecursos(strOrderBy);

        // The tab choice repeats the one in grdMisRecursos_PageIndexChanging, so the resources tab
        // stays selected after the rebind.
        if (grdMisSalas.Visible)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
        }
    }
}
