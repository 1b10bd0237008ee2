/*
 * Drives the room-reservation edit page. It loads either a whole reservation series or one
 * occurrence of it into the form, keeps the dependent country, building and room lists and the
 * hourly availability grid in step, and copies the form back into the entities before saving or
 * deleting. State lives in session under keys such as RESERVA, RESERVA_REPETICION,
 * lstSalasDisponibles, horas and FicheroSubido, and whether RESERVA_REPETICION is set decides, in
 * most handlers, between the series variant and the single-occurrence variant. Page_Init builds
 * the time-slot table. Page_Load checks the session and permissions, then passes client-raised
 * events to ExecuteEvent through the __EVENTTARGET_FNC and __EVENTARGUMENT_FNC request fields.
 * Adding or removing grid rows first copies the visible rows back into the session objects,
 * because rows are matched to list items by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.UI;
using System.Data.Linq;
using System.IO;
using System.Threading;
using System.Web.Profile;
using System.Net.Mime;
using System.Text;
using System.Globalization;

public partial class Reserva : RALVAVEX.GRSalas.UI.PageBase
{
    /// <summary>
    /// Starts as "dd/MM/yyyy" but is overwritten by InicializarCampos and devuelveFormatoFecha with
    /// either "mm/dd/yyyy" or "dd/mm/yyyy". In this page the value is only compared against
    /// "mm/dd/yyyy" to choose month-first text; it is never passed to a .NET format call.
    /// </summary>
    private string formatoFechaDTPicker = "dd/MM/yyyy";

    #region Page_Init
    /// <summary>
    /// Carga los recursos
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Init(object sender, EventArgs e)
    {
        // Runs on every request, postbacks included, so the session "horas" table and the
        // numCeldas script exist before Page_Load binds grdSalas, whose rows read that table.
        CargarDatosSalas();
    }

    /// <summary>
    /// Load de la página
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Valida si se quedo la session
        if (Session.IsNewSession)
        {
            // Response.Redirect with a single argument ends the response, so nothing after it runs
            // for a session that has just been created.
            Response.Redirect("SessionTimeOut.aspx");
        }

        // The permission check comes before event dispatch, so no client-raised event is handled
        // for a page the user may not open.
        CompruebaPermisos(Page.Request.RawUrl.ToString());
        // Runs on every request and before the first-load block. On a plain GET both request
        // values are null; null differs from string.Empty, so ExecuteEvent enters its switch, but
        // null matches no case and nothing happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
        if (!Page.IsPostBack)
        {
            int idReserva;
            // The session "ID" selects the reservation to edit; a missing value becomes 0, which
            // this page treats as a new reservation.
            if (GetSessionObject("ID") == null)
            {
                idReserva = 0;
            }
            else
            {
                idReserva = Convert.ToInt32(GetSessionObject("ID"));
            }
            // Removed right after reading, so a later first load of this page without a new ID
            // opens an empty reservation rather than the previous one.
            Session.Remove("ID");
            if (idReserva == 0)
            {
                // New reservation: deletion is disabled, an empty RESERVA goes to session and any
                // earlier occurrence is cleared, so every later handler runs in series mode.
                ToolbarEdicion.Eliminar = false;
                RESERVA obj = new RESERVA();
                SetSessionObject("RESERVA", obj);
                SetSessionObject("RESERVA_REPETICION", null);
                txtIdRepeticion.Text = string.Empty;
            }
            else
            {
                // Existing reservation. If ID_REPETICION is also in session, one occurrence is
                // edited; otherwise the whole series is edited.
                ToolbarEdicion.Eliminar = true;
                if (GetSessionObject("ID_REPETICION") == null)
                {
                    // Series mode: RESERVA is loaded by id, RESERVA_REPETICION is cleared, and the
                    // empty txtIdRepeticion later selects BuscaDatos.
                    RESERVA obj = new RESERVA(idReserva);
                    SetSessionObject("RESERVA", obj);
                    SetSessionObject("RESERVA_REPETICION", null);
                    txtIdRepeticion.Text = string.Empty;
                }
                else
                {
                    int idRepeticion = int.Parse(GetSessionObject("ID_REPETICION").ToString());
                    // Occurrence mode: the occurrence is fetched and its parent reservation is
                    // stored as RESERVA, so both session keys point at related objects. If the
                    // lookup returns null, the user is redirected as if the session had expired.
                    RESERVA_REPETICION objRepeticion = RESERVA.ObtenerRepeticion(idReserva, idRepeticion);
                    if (objRepeticion != null)
                    {
                        SetSessionObject("RESERVA", objRepeticion.RESERVA);
                        SetSessionObject("RESERVA_REPETICION", objRepeticion);
                        // The occurrence id is kept in txtIdRepeticion; a non-empty value below
                        // picks BuscaDatosRepeticion instead of BuscaDatos.
                        txtIdRepeticion.Text = objRepeticion.ID_REPETICION.ToString();
                    }
                    else
                    {
                        Response.Redirect("SessionTimeOut.aspx");
                    }
                    Session.Remove("ID_REPETICION");
                }

            }
            // Must run before the data load: it fills the country combo and sets the thread
            // culture, which the ToShortDateString and format checks in BuscaDatos depend on.
            InicializarCampos();
            if (txtIdRepeticion.Text != string.Empty)
                BuscaDatosRepeticion();
            else
                BuscaDatos();
            // Passing int.MinValue means no room is preselected. When a building and a start date
            // are set, the room combo is rebuilt from availability, so a room chosen during the
            // data load is replaced by the Seleccione entry.
            CargarSalas(int.MinValue, false);
            txtDescripcion.textBoxResultado.Focus();
        }
        // Runs on every request, after the data load, because it reads txtCodigo.Text and the
        // session occurrence to decide which fields and client handlers apply.
        EstablecerApariencia();        
    }

    /// <summary>
    /// Evento onLoaded de la página
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoadComplete(EventArgs e)
    {
        // The confirm result is returned from onclick, so choosing Cancel stops the postback of
        // both delete controls.
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", string.Format("return confirm('{0}')", Resources.Resource.ConfirmarEliminacionReserva));
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", string.Format("return confirm('{0}')", Resources.Resource.ConfirmarEliminacionReserva));
    }

    /// <summary>
    /// Inicializar campos según idioma seleccionado
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // Countries come from the session list PAISES_SESION, filtered to those that have
            // rooms. With no session list only the Seleccione entry is offered.
            DatoPais[] arrPaises_Ses = (DatoPais[])GetSessionObject("PAISES_SESION");
            List<DatoPais> arrPaises = null;
            if (arrPaises_Ses != null)
                arrPaises = SALA.ListarPaisesConSalas(arrPaises_Ses);
            if (arrPaises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = arrPaises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                // The placeholder at index 0 has the value "", so the combo's selected value stays
                // empty until the user or the data load picks a country.
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

            // With the country still empty, RellenaEdificios and RellenaSalas each leave only
            // their placeholder; they are called here so the combos are never left without items.
            RellenaEdificios(cboPais.SelectedValue);
            RellenaSalas(cboEdificio.SelectedValue);
            // Loads the person list used by the client-side search box, from session cache or from
            // the external service.
            RellenaUsuarios();


            // The language falls back to the IdiomaPorDefecto app setting; a missing setting
            // throws a NullReferenceException on ToString.
            if (Session["IDIOMA"] == null)
            {
                Session.Add("IDIOMA", ConfigurationManager.AppSettings["IdiomaPorDefecto"].ToString());
            }

            CultureInfo culturaPersonalizada = new CultureInfo(Session["IDIOMA"].ToString());
            // Sets the culture for the rest of this request, so later ToShortDateString,
            // DateTime.Parse and ShortDatePattern calls follow the session language.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());
            formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();
            // Five month-first short patterns map to "mm/dd/yyyy" and anything else to
            // "dd/mm/yyyy". For example en-US has the pattern "M/d/yyyy" and gets "mm/dd/yyyy",
            // while es-ES has "dd/MM/yyyy" and falls to the default.
            switch (formatoFecha)
            {
                case "M/d/yyyy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                default:
                    formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }

            // The four legend colours come from app settings as separate red, green and blue
            // integers. Color.FromArgb throws if a value is outside 0 to 255, and int.Parse throws
            // on non-numeric text.
            int red, green, blue;
            red = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaBlue"].ToString());
            // These legend labels also serve as the colour source for rptHoras_ItemDataBound,
            // which compares cell colours against them, so they must be set before the
            // availability grid is bound.
            lblOcupado.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaLibreRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaLibreGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaLibreBlue"].ToString());
            lblLibre.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaBlue"].ToString());
            lblSeleccionada.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualBlue"].ToString());
            lblSeleccionActual.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            // The form-level mouseup handler calls vaciarVariableComienzo whenever a mouse drag
            // ends anywhere on the page.
            Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
        }
        catch (Exception ex)
        {
            // Failures are rethrown as a plain Exception carrying only the message, so the
            // original exception type and stack trace do not reach the caller.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que recupera un formato de fecha
    /// </summary>
    /// <returns></returns>
    private string devuelveFormatoFecha()
    {
        // Repeats the culture setup and pattern mapping of InicializarCampos and returns the
        // picker format. It also updates the thread culture, formatoFecha and formatoFechaDTPicker
        // as side effects, which makes it usable on postbacks where InicializarCampos does not
        // run.
        string formato;
        try
        {
            // Session "IDIOMA" must already be set; a null value throws a NullReferenceException
            // here.
            CultureInfo culturaPersonalizada = new CultureInfo(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());
            formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();
            switch (formatoFecha)
            {
                case "M/d/yyyy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                default:
                    formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }
            formato = formatoFechaDTPicker;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        return formato;
    }

    /// <summary>
    /// Establece la aparencia de la página en función de la consulta o actualización
    /// </summary>
    private void EstablecerApariencia()
    {
        // Title and toolbar text come from the global resource key GestionReservas and are reset
        // on every request.
        Page.Title = rmGlobal("GestionReservas");
        ToolbarEdicion.Titulo = rmGlobal("GestionReservas");
        // The reservation code is display-only; its text is the marker used across the page for an
        // existing reservation.
        txtCodigo.Enabled = false;
        if (txtCodigo.Text != string.Empty)
        {
            // Editing one occurrence: the series-level fields (periodicity, end date, requester
            // and solicitant with its search buttons) are hidden or locked, so only this
            // occurrence's date, time and room can change.
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                divPeriodicidad.Visible = false;
                txtFechaFin.Visible = false;
                lblFechaFin.Visible = false;
                txtPeticionario.Enabled = false;
                txtSolicitante.Enabled = false;
                btnSolicitante.Visible = false;
                btnSolicitanteVaciar.Visible = false;

                RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                // The attendee block is hidden when any link from the occurrence to its parent's
                // attendee list is missing.
                if (objRepeticion.RESERVA == null || objRepeticion.RESERVA.RESERVA_CONVOCATORIA == null || objRepeticion.RESERVA.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE == null)
                {
                    divConvocatoria.Visible = false;
                    grdAsistentes.Visible = false;
                }

                // An occurrence whose ESTADO is "c", compared case-insensitively, cannot be saved
                // or deleted from this page.
                if (objRepeticion.ESTADO.ToString().ToLower() == "c")
                {
                    ToolbarEdicion.Guardar = false;
                    ToolbarEdicion.Eliminar = false;
                }

                // For a single occurrence, changing the date only refreshes room availability; in
                // series mode it also recalculates the periodicity.
                dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas('dpFechaInicio');");
            }
            else
            {
                dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularPeriodicidad_Salas();");
            }
        }
        else
        {
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularPeriodicidad_Salas();");
            txtIdRepeticion.Text = string.Empty;
        }
        // The time fields first normalise their text with HoraFormat and then raise CalcularSalas,
        // passing their own id so ExecuteEvent can move focus to the next field.
        txtHoraInicio.TextBoxResultado.Attributes.Add("onchange", "HoraFormat(event,'" + txtHoraInicio.FormatoHora.ToString() + "');CalcularSalas('txtHoraInicio');");
        txtHoraInicio.TextBoxResultado.Attributes.Add("onblur", "HoraFormat(event);");
        txtHoraFin.TextBoxResultado.Attributes.Add("onblur", "HoraFormat(event);");
        txtHoraFin.TextBoxResultado.Attributes.Add("onchange", "HoraFormat(event,'" + txtHoraFin.FormatoHora.ToString() + "');CalcularSalas('txtHoraFin');");

        // Ticking either equipment box raises CalcularPeriodicidadSalas_VideoAudio, which reloads
        // rooms with the filter applied and without reselecting the current room.
        chkAudiovisual.Attributes.Add("onclick", "CalcularPeriodicidadSalas_VideoAudio();");
        chkVideoconferencia.Attributes.Add("onclick", "CalcularPeriodicidadSalas_VideoAudio();");

        // The generic save button is relabelled and given a door icon as the Reservar action, and
        // the separate reserve buttons are hidden.
        ToolbarEdicion.LinkGuardar.Text = Resources.Resource.Reservar;
        ToolbarEdicion.BotonGuardar.ImageUrl = "~/App_Themes/img/ico-16x16/door_in.png";
        ToolbarEdicion.LinkReservar.Visible = false;
        ToolbarEdicion.BotonReservar.Visible = false;
    }

    /// <summary>
    /// Ejecución de eventos
    /// </summary>
    /// <param name="eventTarget"></param>
    /// <param name="eventArg"></param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // eventTarget is null on requests without __EVENTTARGET_FNC; that passes this check but
        // matches no case below.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "ActualizarDatos":
                    // Raised after the session RESERVA has been updated elsewhere. Combos are set
                    // in cascade order (country, then building, then room), because each Rellena
                    // call rebuilds the next combo and SelectedValue must match an item that
                    // already exists.
                    RESERVA objActualizarDatos = (RESERVA)GetSessionObject("RESERVA");
                    // int.MinValue is this page's marker for "no room", just as MinValue marks
                    // unset dates and times in ActualizaObjDatos.
                    if (objActualizarDatos.ID_SALA > int.MinValue)
                    {
                        cboPais.SelectedValue = objActualizarDatos.SALA.EDIFICIO.ID_PAIS.ToString();
                        RellenaEdificios(cboPais.SelectedValue);
                        cboEdificio.SelectedValue = objActualizarDatos.SALA.ID_EDIFICIO.ToString();
                        RellenaSalas(cboEdificio.SelectedValue);
                        cboSala.SelectedValue = objActualizarDatos.ID_SALA.ToString();
                        lblZonaHoraria.Text = objActualizarDatos.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                        Session.Remove("FicheroSubido");
                        if (objActualizarDatos.SALA != null)
                        {
                            MostrarImagenSala(objActualizarDatos.SALA.IMAGEN);
                        }
                        else
                        {
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                        }
                    }
                    // A missing start time clears the field, but a missing end time leaves the
                    // previous end time in place.
                    if (objActualizarDatos.HORA_INI > TimeSpan.MinValue)
                    {
                        txtHoraInicio.Hora = objActualizarDatos.HORA_INI;
                    }
                    else
                    {
                        txtHoraInicio.Hora = null;
                    }
                    if (objActualizarDatos.HORA_FIN > TimeSpan.MinValue)
                    {
                        txtHoraFin.Hora = objActualizarDatos.HORA_FIN;
                    }
                    // Setting the date also runs CalcularPeriodicidad, which may rebuild the whole
                    // series from the new start date.
                    if (objActualizarDatos.FECHA_INI > DateTime.MinValue)
                    {
                        dpFechaInicio.Fecha = objActualizarDatos.FECHA_INI;
                        CalcularPeriodicidad();
                    }
                    break;
                case "ActualizarDatosPeriodicidad":
                    // Raised after the periodicity has been edited; copies dates and times from
                    // the session RESERVA back to the form and refreshes the periodicity label.
                    RESERVA objActualizarDatosPeriodicidad = (RESERVA)GetSessionObject("RESERVA");
                    if (objActualizarDatosPeriodicidad != null)
                    {
                        if (objActualizarDatosPeriodicidad.FECHA_INI > DateTime.MinValue)
                        {
                            dpFechaInicio.TextBoxResultado.Text = objActualizarDatosPeriodicidad.FECHA_INI.ToShortDateString();
                            // Formatting the month and day with "00" and parsing them back returns
                            // the same numbers (month 3 becomes "03" and then 3 again); the only
                            // effect of new DateTime is to drop the time of day.
                            dpFechaInicio.Fecha = new DateTime(objActualizarDatosPeriodicidad.FECHA_INI.Year, int.Parse(objActualizarDatosPeriodicidad.FECHA_INI.Month.ToString("00")), int.Parse(objActualizarDatosPeriodicidad.FECHA_INI.Day.ToString("00")));
                        }
                        if (objActualizarDatosPeriodicidad.FECHA_FIN > DateTime.MinValue)
                        {
                            // Month-first cultures get MM/dd/yyyy text built by hand; every other
                            // culture gets the current culture's short date.
                            if (devuelveFormatoFecha() == "mm/dd/yyyy")
                            {
                                txtFechaFin.Text = objActualizarDatosPeriodicidad.FECHA_FIN.Month.ToString("00") + "/" +
                                                objActualizarDatosPeriodicidad.FECHA_FIN.Day.ToString("00") + "/" +
                                                objActualizarDatosPeriodicidad.FECHA_FIN.Year.ToString();
                            }
                            else
                                txtFechaFin.Text = objActualizarDatosPeriodicidad.FECHA_FIN.ToShortDateString();
                        }

                        if (objActualizarDatosPeriodicidad.HORA_INI > TimeSpan.MinValue)
                        {
                            txtHoraInicio.Hora = objActualizarDatosPeriodicidad.HORA_INI;
                        }
                        if (objActualizarDatosPeriodicidad.HORA_FIN > TimeSpan.MinValue)
                        {
                            txtHoraFin.Hora = objActualizarDatosPeriodicidad.HORA_FIN;
                        }
                        IndicarDatosPeriodicidad(objActualizarDatosPeriodicidad);
                    }
                    break;
                case "ActualizarSolicitante":
                    string nombreSolicitante = string.Empty;
                    string emailSol = string.Empty;
                    // eventArg is expected as "name,email". With exactly two parts, the first goes
                    // to the hidden name and the second to the email box; "A,B,C" keeps name A and
                    // an empty email, and a null eventArg throws on ToString.
                    String[] codigo = eventArg.ToString().Split(',');
                    nombreSolicitante = codigo[0].Trim();
                    if (codigo.Length == 2)
                        emailSol = codigo[1].Trim();
                    hdnNombreSolicitante.Value = nombreSolicitante;
                    txtSolicitante.Text = emailSol;
                    break;
                case "ActualizarSalaHorario":
                    // The hidden fields carry a start time, end time, room and date chosen on the
                    // client in the availability grid. Times are applied only when both are
                    // present, and TimeSpan.Parse throws on malformed text.
                    string hi = hiddenHoraInicio.Value;
                    string hf = hiddenHoraFin.Value;
                    if (hi != string.Empty && hf != string.Empty)
                    {
                        txtHoraInicio.Hora = TimeSpan.Parse(hi);
                        txtHoraFin.Hora = TimeSpan.Parse(hf);

                    }
                    if (hiddenIdSala.Value != string.Empty)
                    {
                        // The room's own building and country drive the cascade, so a room from
                        // another building than the current selection is shown correctly.
                        // CargarSalas receives the room id so it is reselected after the list is
                        // rebuilt.
                        SALA objSala = new SALA(int.Parse(hiddenIdSala.Value));
                        cboPais.SelectedValue = objSala.EDIFICIO.ID_PAIS.ToString();
                        RellenaEdificios(cboPais.SelectedValue);
                        cboEdificio.SelectedValue = objSala.ID_EDIFICIO.ToString();
                        lblZonaHoraria.Text = objSala.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;
                        CargarSalas(int.Parse(hiddenIdSala.Value), false);
                        cboSala.SelectedValue = hiddenIdSala.Value;
                        Session.Remove("FicheroSubido");
                        if (objSala != null)
                        {
                            MostrarImagenSala(objSala.IMAGEN);
                        }
                        else
                        {
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                        }

                    }
                    if (hiddenFecha.Value != string.Empty)
                    {
                        dpFechaInicio.TextBoxResultado.Text = hiddenFecha.Value;
                        // DateTime.Parse uses the current thread culture, so the hidden date must
                        // be in that culture's order.
                        dpFechaInicio.Fecha = DateTime.Parse(hiddenFecha.Value);
                        // Occurrence mode only resyncs the occurrence; series mode may rebuild the
                        // series from the new date.
                        if (GetSessionObject("RESERVA_REPETICION") != null)
                        {
                            CalcularPeriodicidadRepeticion();
                        }
                        else
                        {
                            CalcularPeriodicidad();
                        }
                    }
                    break;
                case "CalcularSalas":
                    // With no start date nothing is recalculated. Otherwise the current room, or
                    // int.MinValue when none is chosen, is kept selected while availability
                    // reloads.
                    if (dpFechaInicio.Fecha != null)
                    {
                        int idSala = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                        {
                            idSala = int.Parse(cboSala.SelectedValue);
                        }
                        CargarSalas(idSala, false);
                        // eventArg names the field that changed, and focus moves on in order:
                        // date, then start time, then end time, then observations.
                        switch (eventArg)
                        {
                            case "dpFechaInicio":
                                txtHoraInicio.TextBoxResultado.Focus();
                                break;
                            case "txtHoraInicio":
                                txtHoraFin.TextBoxResultado.Focus();
                                break;
                            case "txtHoraFin":
                                txtObservaciones.textBoxResultado.Focus();
                                break;
                        }
                    }
                    break;
                case "CalcularPeriodicidad":
                    // Without a start date the end date is cleared too, since in series mode the
                    // end date is derived from the start.
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();
                    }
                    else
                    {
                        txtFechaFin.Text = string.Empty;
                    }
                    break;
                // Like CalcularPeriodicidad, but room availability is refreshed as well. With no
                // date, the grids are emptied and the room combo falls back to every room of the
                // building.
                case "CalcularPeriodicidadSalas":
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();

                        int idSala = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                        {
                            idSala = int.Parse(cboSala.SelectedValue);
                        }
                        CargarSalas(idSala, false);
                        txtHoraInicio.TextBoxResultado.Focus();
                    }
                    else
                    {
                        txtFechaFin.Text = string.Empty;
                        VaciarSalas();

                        RellenaSalas(cboEdificio.SelectedValue);
                    }
                    break;
                case "CalcularPeriodicidadSalas_VideoAudio":
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();

                        int idSala = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                        {
                            idSala = int.Parse(cboSala.SelectedValue);
                        }
                        // Passing true keeps the previous room from being reselected, because the
                        // equipment filter may have removed it from the new list.
                        CargarSalas(idSala, true);
                        txtHoraInicio.TextBoxResultado.Focus();
                    }
                    else
                    {
                        txtFechaFin.Text = string.Empty;
                        VaciarSalas();

                        RellenaSalas(cboEdificio.SelectedValue);
                    }
                    break;
                // Accepted as an event name but does nothing on the server.
                case "MoverHorizontal":
                    break;
                // Posted by the client after the user confirms the weekend warning in GrabaDatos;
                // it goes straight to Guardar without checking weekends again.
                case "GuardarSalir":
                    Guardar();
                    break;
                // The occurrence counterpart of GuardarSalir, posted after the confirm shown by
                // GrabaDatosRepeticion.
                case "GuardarSalirRepeticion":
                    GuardarRepeticion();
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Evento que rellena los edificios en función del país
    /// </summary>
    /// <param name="sender">Contiene una referencia al control que ha disparado el evento</param>
    /// <param name="e">Contiene la información de evento de cualquier evento de datos</param>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Rebuilding the buildings leaves the building empty, so the following CargarSalas skips
        // the availability query, binds both grids to null and hides the legend.
        RellenaEdificios(cboPais.SelectedValue);
        CargarSalas(int.MinValue, false);
    }

    /// <summary>
    /// Método que rellena los edificios en función del país
    /// </summary>
    /// <param name="idPais">Identificador del país</param>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            // The combo is cleared before binding so items from a previous country never remain.
            // An empty id leaves only the placeholder, and int.Parse throws on non-numeric text.
            cboEdificio.Items.Clear();
            if (idPais != string.Empty)
            {
                cboEdificio.Items.Clear();
                cboEdificio.DataSource = EDIFICIO.ListarEdificios(string.Empty, false, int.Parse(idPais), null);
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();
                // With the placeholder inserted at index 0, the selected building becomes "" and
                // the RellenaSalas call below leaves only the room placeholder.
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            // The time zone belongs to a building, so it is cleared until a building is chosen
            // again.
            lblZonaHoraria.Text = string.Empty;
            RellenaSalas(cboEdificio.SelectedValue);

            cboEdificio.Focus();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que rellena las salas en función del edificio
    /// </summary>
    /// <param name="idEdificio">Identificador del edificio</param>
    private void RellenaSalas(string idEdificio)
    {
        try
        {
            // The room photo is reset because the room list is about to be replaced.
            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
            cboSala.Items.Clear();
            if (idEdificio != string.Empty)
            {
                // vc and av stay null unless their checkbox is ticked, in which case they become
                // true. An unticked box therefore means "no filter" rather than "must lack the
                // equipment".
                bool? vc = null, av = null;
                if (chkAudiovisual.Checked)
                {
                    av = chkAudiovisual.Checked;
                }
                if (chkVideoconferencia.Checked)
                {
                    vc = chkVideoconferencia.Checked;

                }
                cboSala.Items.Clear();
                // Rooms come from SALA.ListarSalasEdificio for the building, regardless of
                // availability; CargarSalas later replaces this list with the date-specific one.
                cboSala.DataSource = SALA.ListarSalasEdificio(int.Parse(idEdificio), vc, av);
                cboSala.DataValueField = "ID_SALA";
                cboSala.DataTextField = "DESC_SALA";
                cboSala.DataBind();
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento que rellena las salas en función del edificio
    /// </summary>
    /// <param name="sender">Contiene una referencia al control que ha disparado el evento</param>
    /// <param name="e">Contiene la información de evento de cualquier evento de datos</param>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string idEdificio = cboEdificio.SelectedValue;
            if (idEdificio != string.Empty)
            {
                // The building record is loaded only to show its time zone description.
                EDIFICIO edificio = new EDIFICIO(int.Parse(cboEdificio.SelectedValue));

                if (edificio != null)
                {
                    lblZonaHoraria.Text = edificio.TIME_ZONE.DESC_TIME_ZONE;
                }
                RellenaSalas(idEdificio);
            }
            else
            {
                lblZonaHoraria.Text = string.Empty;
            }
            // Rebuilds the room combo and grids from availability for the new building when a
            // start date is set, replacing the unfiltered list that RellenaSalas just bound.
            CargarSalas(int.MinValue, false);
            cboSala.Focus();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que busca los datos de la BBDD y pinta los coontroles en función de la sesión
    /// </summary>
    private void BuscaDatos()
    {
        // Nothing is shown when no RESERVA is in session. For a new reservation the form is filled
        // from the user's preferences; otherwise it is filled from the stored series.
        RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
        if (obj != null)
        {
            USUARIO usuario = (USUARIO)GetSessionObject("USUARIO_SESION");
            // Session USUARIO_SESION must be set here; its email selects the user's preferences.
            PREFERENCIAS objpreferencia = new PREFERENCIAS(usuario.EMAIL);
            // A preference record with an empty EMAIL_USUARIO is treated as no preference. The
            // session value PREFERENCIA stays null then, which later makes Guardar store a
            // preference built from the first reservation.
            if (objpreferencia != null && string.IsNullOrEmpty(objpreferencia.EMAIL_USUARIO))
                objpreferencia = null;
            SetSessionObject("PREFERENCIA", objpreferencia);
            if (obj.ID_RESERVA == 0)
            {
                txtCodigo.Text = "";
                // New reservations default both requester and solicitant to the logged-in user;
                // the full name is kept in the hidden field and on the entity.
                txtPeticionario.Text = usuario.EMAIL;
                txtSolicitante.Text = usuario.EMAIL;
                hdnNombreSolicitante.Value = obj.NOMBRE_SOLICITANTE = ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).NOMBRE + " " + ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO1 + " " + ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO2;
                // Start and end both default to today, giving a one-day reservation.
                dpFechaInicio.Fecha = DateTime.Now;
                txtFechaFin.Text = DateTime.Now.ToShortDateString();

                EDIFICIO edi;
                if (objpreferencia != null)
                {
                    if (objpreferencia.EDIFICIO != null)
                    {
                        // The preferred building determines the country and time zone, and the
                        // building combo is rebuilt before its value is set so the value exists in
                        // the list.
                        edi = new EDIFICIO(objpreferencia.ID_EDIFICIO);
                        cboPais.SelectedValue = edi.ID_PAIS.ToString();
                        RellenaEdificios(edi.ID_PAIS.ToString());
                        cboEdificio.SelectedValue = objpreferencia.ID_EDIFICIO.ToString();
                        lblZonaHoraria.Text = edi.TIME_ZONE.DESC_TIME_ZONE;

                        RellenaSalas(cboEdificio.SelectedValue);

                        Session.Remove("FicheroSubido");
                        if (objpreferencia.SALA != null)
                        {
                            // The preferred room is selected only if the filtered room list still
                            // contains it; otherwise the photo placeholder is shown.
                            if (cboSala.ContainsValue(objpreferencia.ID_SALA.ToString()))
                            {
                                cboSala.SelectedValue = objpreferencia.ID_SALA.ToString();
                                MostrarImagenSala(objpreferencia.SALA.IMAGEN);
                            }
                            else
                            {
                                foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                            }
                        }
                        else
                        {
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                        }
                    }
                    // When a preference exists, the end date is reset to the start date using the
                    // default short format rather than the month-first text.
                    txtFechaFin.Text = dpFechaInicio.Fecha.Value.ToShortDateString();
                }
                // The state selector has no meaning before the reservation is saved, so it is
                // hidden.
                cboEstado.Visible = false;
                lblEstado.Visible = false;
            }
            else
            {
                txtCodigo.Text = obj.ID_RESERVA.ToString();
                txtPeticionario.Text = obj.EMAIL_PETICIONARIO;
                txtSolicitante.Text = obj.EMAIL_SOLICITANTE;
                // Left empty so ActualizaObjDatos keeps the solicitant name already stored on the
                // entity.
                hdnNombreSolicitante.Value = "";

                cboPais.SelectedValue = obj.SALA.EDIFICIO.ID_PAIS.ToString();
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = obj.SALA.ID_EDIFICIO.ToString();
                RellenaSalas(cboEdificio.SelectedValue);
                cboSala.SelectedValue = obj.ID_SALA.ToString();
                Session.Remove("FicheroSubido");
                if (obj.SALA != null)
                {
                    MostrarImagenSala(obj.SALA.IMAGEN);
                }
                else
                {
                    foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                }

                lblZonaHoraria.Text = obj.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                dpFechaInicio.Fecha = obj.FECHA_INI;

                // Month-first cultures get hand-built MM/dd/yyyy text for the end date; others get
                // the culture's short date.
                if (devuelveFormatoFecha() == "mm/dd/yyyy")
                {
                    txtFechaFin.Text = obj.FECHA_FIN.Month.ToString("00") + "/" +
                                   obj.FECHA_FIN.Day.ToString("00") + "/" +
                                   obj.FECHA_FIN.Year.ToString();
                }
                else
                    txtFechaFin.Text = obj.FECHA_FIN.ToShortDateString();
                txtHoraInicio.Hora = obj.HORA_INI;
                txtHoraFin.Hora = obj.HORA_FIN;
                txtDescripcion.Text = obj.DESCRIPCION;
                txtObservaciones.Text = obj.OBSERVACIONES;

                // A series with several occurrences has no single state, so the selector is
                // hidden; with a single occurrence, that occurrence's ESTADO is shown.
                if (obj.RESERVA_REPETICION.Count > 1)
                {
                    cboEstado.Visible = false;
                    lblEstado.Visible = false;
                }
                else if (obj.RESERVA_REPETICION != null)
                {
                    cboEstado.SelectedValue = obj.RESERVA_REPETICION.FirstOrDefault().ESTADO.ToString();
                }
                else
                {
                    cboEstado.Visible = false;
                    lblEstado.Visible = false;
                }


            }

            
            #region Recursos Sala
            // The resource grid is bound directly to the entity list, so grid row positions match
            // list indexes, which ActualizarRecursosSala and EliminarRecursoSala rely on.
            grdRecursosSala.DataSource = obj.RESERVA_TIPO_RECURSO;
            grdRecursosSala.DataBind();
            #endregion

            #region Convocatoria
            if (obj.RESERVA_CONVOCATORIA == null)
            {
                // Guarantees a convocation object so the lines below can read its id and attendee
                // list without null checks.
                obj.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();
            }

            hiddenIdConvocatoria.Value = obj.RESERVA_CONVOCATORIA.ID_CONVOCATORIA;
            // An existing convocation id reveals the attendee block; otherwise it keeps the
            // visibility set in the markup.
            if (hiddenIdConvocatoria.Value != string.Empty)
            {
                divConvocatoria.Visible = true;
            }

            grdAsistentes.DataSource = obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
            grdAsistentes.DataBind();
            #endregion

            #region Periodicidad
            // Writes the human-readable periodicity summary for the series.
            IndicarDatosPeriodicidad(obj);
            #endregion
        }
    }

    /// <summary>
    /// Método que busca los datos de la BBDD y pinta los coontroles en función de la sesión
    /// </summary>
    private void BuscaDatosRepeticion()
    {
        RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
        // Shows one occurrence: series-level fields come from the parent RESERVA, while date,
        // time, room, resources and attendees come from the occurrence itself.
        RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
        try
        {

            if (objRepeticion != null && obj != null)
            {
                txtCodigo.Text = obj.ID_RESERVA.ToString();
                txtPeticionario.Text = obj.EMAIL_PETICIONARIO;
                txtSolicitante.Text = obj.EMAIL_SOLICITANTE;
                if (devuelveFormatoFecha() == "mm/dd/yyyy")
                {
                    txtFechaFin.Text = obj.FECHA_FIN.Month.ToString("00") + "/" +
                                   obj.FECHA_FIN.Day.ToString("00") + "/" +
                                   obj.FECHA_FIN.Year.ToString();
                }
                else
                    txtFechaFin.Text = obj.FECHA_FIN.ToShortDateString();

                // Each occurrence has its own state, so the selector is always filled in this
                // mode.
                cboEstado.SelectedValue = objRepeticion.ESTADO.ToString();

                cboPais.SelectedValue = objRepeticion.SALA.EDIFICIO.ID_PAIS.ToString();
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = objRepeticion.SALA.ID_EDIFICIO.ToString();
                RellenaSalas(cboEdificio.SelectedValue);
                cboSala.SelectedValue = objRepeticion.ID_SALA.ToString();
                Session.Remove("FicheroSubido");
                if (objRepeticion.SALA != null)
                {
                    MostrarImagenSala(objRepeticion.SALA.IMAGEN);
                }
                else
                {
                    foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                }

                lblZonaHoraria.Text = objRepeticion.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                dpFechaInicio.Fecha = objRepeticion.FECHA;
                txtHoraInicio.Hora = objRepeticion.HORA_INI;
                txtHoraFin.Hora = objRepeticion.HORA_FIN;
                txtDescripcion.Text = obj.DESCRIPCION;
                // Description and observations belong to the series and are read-only when editing
                // one occurrence.
                txtDescripcion.Enabled = false;
                txtObservaciones.Text = obj.OBSERVACIONES;
                txtObservaciones.Enabled = false;

                #region Recursos Sala
                // The grid is bound to the occurrence's own resource list, which is the list
                // ActualizarRecursosSala_Repeticion indexes by row.
                grdRecursosSala.DataSource = objRepeticion.RESERVA_REPETICION_TIPO_RECURSO;
                grdRecursosSala.DataBind();
                #endregion

                #region Convocatoria
                if (obj.RESERVA_CONVOCATORIA == null)
                {
                    obj.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();
                }

                hiddenIdConvocatoria.Value = obj.RESERVA_CONVOCATORIA.ID_CONVOCATORIA;
                if (hiddenIdConvocatoria.Value != string.Empty)
                {
                    divConvocatoria.Visible = true;
                }

                // Attendees also come from the occurrence's own list, not the parent's
                // convocation.
                grdAsistentes.DataSource = objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                grdAsistentes.DataBind();
                #endregion
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza el objeto de RESERVA en función de los datos informados en pantalla
    /// </summary>
    /// <param name="obj">Objeto que se va a actualizar</param>
    private void ActualizaObjDatos(RESERVA obj)
    {
        // Copies every form field into the series entity. An empty code means a new reservation
        // and becomes id 0; otherwise the code must parse as an integer.
        if (txtCodigo.Text == "")
        { 
            obj.ID_RESERVA = 0; 
        }
        else 
        { 
            obj.ID_RESERVA = Convert.ToInt32(txtCodigo.Text); 
        }
        if (dpFechaInicio.Fecha != null)
        {
            obj.FECHA_INI = dpFechaInicio.Fecha.Value;
        }
        else
        {
            // Missing dates and times are stored as DateTime.MinValue and TimeSpan.MinValue, which
            // the rest of the page checks with "> MinValue".
            obj.FECHA_INI = DateTime.MinValue;
        }

        if (txtFechaFin.Text != string.Empty)                 //FechaFin
        {
            // Parsed with the current thread culture, so the end-date text must be in that
            // culture's order, which is why month-first cultures get hand-built text elsewhere.
            obj.FECHA_FIN = DateTime.Parse(txtFechaFin.Text);
        }
        else
        {
            obj.FECHA_FIN = DateTime.MinValue;
        }

        if (txtHoraInicio.Hora != null)
        {
            obj.HORA_INI = txtHoraInicio.Hora.Value;
        }
        else
        {
            obj.HORA_INI = TimeSpan.MinValue;
        }

        if (txtHoraFin.Hora != null)
        {
            obj.HORA_FIN = txtHoraFin.Hora.Value;
        }
        else
        {
            obj.HORA_FIN = TimeSpan.MinValue;
        }

        // The requester name is filled from the session user only once; an existing name is never
        // overwritten.
        if (string.IsNullOrEmpty(obj.NOMBRE_PETICIONARIO))
        {
            obj.NOMBRE_PETICIONARIO = ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).NOMBRE + " " + ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO1 + " " + ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO2;
        }
        obj.EMAIL_PETICIONARIO = txtPeticionario.Text;
        obj.EMAIL_SOLICITANTE = txtSolicitante.Text;
        if (!string.IsNullOrEmpty(hdnNombreSolicitante.Value))
        {
            // The solicitant name is replaced only when the hidden field is set and differs
            // ignoring case and surrounding spaces. For example " Ana " does not replace "ana".
            if (string.IsNullOrEmpty(obj.NOMBRE_SOLICITANTE) || obj.NOMBRE_SOLICITANTE.ToLower().Trim() != hdnNombreSolicitante.Value.ToLower().Trim())
            {
                obj.NOMBRE_SOLICITANTE = hdnNombreSolicitante.Value;
            }            
        }


        obj.DESCRIPCION = txtDescripcion.Text;       
        obj.OBSERVACIONES = txtObservaciones.Text;

        if (cboSala.SelectedValue != string.Empty)
        {
            // obj.SALA receives a new SALA instance whose fields are copied from the loaded room,
            // rather than the loaded instance itself. The building id comes from the building
            // combo, which must hold a number whenever a room is chosen.
            SALA objSalaAux = new SALA(int.Parse(cboSala.SelectedValue));

            SALA sal = new SALA();
            sal.ID_SALA = int.Parse(cboSala.SelectedValue);
            sal.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            sal.DESC_SALA = objSalaAux.DESC_SALA;
            sal.CAPACIDAD = objSalaAux.CAPACIDAD;
            sal.EMAIL_RESPONSABLE = objSalaAux.EMAIL_RESPONSABLE;
            sal.IMAGEN = objSalaAux.IMAGEN;
            sal.OBSERVACIONES = objSalaAux.OBSERVACIONES;
            sal.PREFERENCIAS = objSalaAux.PREFERENCIAS;
            sal.REPETICION_DIAS = objSalaAux.REPETICION_DIAS;
            sal.REPETICION_VECES = objSalaAux.REPETICION_VECES;
            sal.EDIFICIO = objSalaAux.EDIFICIO;
            sal.BAJA = objSalaAux.BAJA;
            sal.RESERVA = objSalaAux.RESERVA;
            sal.RESERVA_REPETICION = objSalaAux.RESERVA_REPETICION;
            sal.RESERVABLE = objSalaAux.RESERVABLE;
            sal.RESERVABLE_FIN_DE_SEMANA = objSalaAux.RESERVABLE_FIN_DE_SEMANA;
            sal.SALA_TIPO_RECURSO = objSalaAux.SALA_TIPO_RECURSO;
            sal.TIPO_SALA = objSalaAux.TIPO_SALA;
            sal.UBICACION = objSalaAux.UBICACION;

            obj.SALA = sal;

        }
        else
        {
            // With no room chosen, the copied fields come from SALA loaded with int.MinValue.
            SALA objSalaAux = new SALA(int.MinValue);

            SALA sal = new SALA();
            sal.ID_SALA = objSalaAux.ID_SALA;
            sal.ID_EDIFICIO = objSalaAux.ID_EDIFICIO;
            sal.DESC_SALA = objSalaAux.DESC_SALA;
            sal.CAPACIDAD = objSalaAux.CAPACIDAD;
            sal.EMAIL_RESPONSABLE = objSalaAux.EMAIL_RESPONSABLE;
            sal.IMAGEN = objSalaAux.IMAGEN;
            sal.OBSERVACIONES = objSalaAux.OBSERVACIONES;
            sal.PREFERENCIAS = objSalaAux.PREFERENCIAS;
            sal.REPETICION_DIAS = objSalaAux.REPETICION_DIAS;
            sal.REPETICION_VECES = objSalaAux.REPETICION_VECES;
            sal.EDIFICIO = objSalaAux.EDIFICIO;
            sal.BAJA = objSalaAux.BAJA;
            sal.RESERVA = objSalaAux.RESERVA;
            sal.RESERVA_REPETICION = objSalaAux.RESERVA_REPETICION;
            sal.RESERVABLE = objSalaAux.RESERVABLE;
            sal.RESERVABLE_FIN_DE_SEMANA = objSalaAux.RESERVABLE_FIN_DE_SEMANA;
            sal.SALA_TIPO_RECURSO = objSalaAux.SALA_TIPO_RECURSO;
            sal.TIPO_SALA = objSalaAux.TIPO_SALA;
            sal.UBICACION = objSalaAux.UBICACION;

            obj.SALA = sal;
        }

        // With no occurrence list, or an empty one and no frequency, one occurrence is created
        // from the form. Otherwise every existing occurrence gets the current times and room.
        if (obj.RESERVA_REPETICION == null)
        {
            CrearReservaRepeticion(obj);
        }
        else
        {
            if (obj.RESERVA_REPETICION.Count <= 0 && !obj.TIPO_FRECUENCIA.HasValue)
            {
                CrearReservaRepeticion(obj);
            }
            else
            {
                ActualizarReservaRepeticion(obj);
            }
        }

        // The resource grid is read into the series first, and then each resource is copied to
        // every occurrence.
        ActualizarRecursosSala();

        if (obj.RESERVA_TIPO_RECURSO != null && obj.RESERVA_TIPO_RECURSO.Count > 0)
        {
            AgregarTipoRecursoRepeticiones(obj);
        }

        #region Convocatoria
        // The attendee grid is read into the parent convocation, and then those attendees are
        // copied to every occurrence.
        ActualizarAsistentesConvocatoria();
        ActualizarAsistentesConvocatoriaRepeticion();
        #endregion

        SetSessionObject("RESERVA", obj);
    }

    /// <summary>
    /// Método que actualiza el objeto de RESERVA REPETICION en función de los datos informados en pantalla
    /// </summary>
    /// <param name="obj">Objeto que se va a actualizar</param>
    private void ActualizarReservaRepeticion(RESERVA obj)
    {
        DataLinqDataContext CD_GrSalas; // Contexto de conexion a BD

        // A separate data context on the "conex" connection string is used only to look up the
        // room entity attached to each occurrence.
        CD_GrSalas = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

        try
        {
            foreach (RESERVA_REPETICION rr in obj.RESERVA_REPETICION)
            {
                // Occurrences without a date take the series start; dated occurrences keep their
                // own date.
                if (rr.FECHA <= DateTime.MinValue)
                    rr.FECHA = obj.FECHA_INI;

                rr.HORA_INI = obj.HORA_INI;
                rr.HORA_FIN = obj.HORA_FIN;

                // SingleOrDefault gives null when no room has this id and throws when more than
                // one does.
                rr.SALA = CD_GrSalas.SALA.SingleOrDefault(s => s.ID_SALA == obj.ID_SALA);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza el objeto de RESERVA en función de los datos informados en pantalla
    /// </summary>
    /// <param name="obj">Objeto que se va a actualizar</param>
    private void ActualizaObjDatosRepeticion(RESERVA_REPETICION obj)
    {
        // Copies the form into one occurrence: id, date, times and, if chosen, the room. With no
        // room chosen the occurrence keeps its previous SALA.
        if (txtCodigo.Text == "")
        {
            obj.ID_RESERVA = 0;
        }
        else
        {
            obj.ID_RESERVA = Convert.ToInt32(txtCodigo.Text);
        }

        if (dpFechaInicio.Fecha != null)
        {
            obj.FECHA = dpFechaInicio.Fecha.Value;
        }
        else
        {
            obj.FECHA = DateTime.MinValue;
        }

        if (txtHoraInicio.Hora != null)
        {
            obj.HORA_INI = txtHoraInicio.Hora.Value;
        }
        else
        {
            obj.HORA_INI = TimeSpan.MinValue;
        }

        if (txtHoraFin.Hora != null)
        {
            obj.HORA_FIN = txtHoraFin.Hora.Value;
        }
        else
        {
            obj.HORA_FIN = TimeSpan.MinValue;
        }

        if (cboSala.SelectedValue != string.Empty)
        {
            SALA objSalaAux = new SALA(int.Parse(cboSala.SelectedValue));

            SALA sal = new SALA();
            sal.ID_SALA = int.Parse(cboSala.SelectedValue);
            sal.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            sal.DESC_SALA = objSalaAux.DESC_SALA;
            sal.CAPACIDAD = objSalaAux.CAPACIDAD;
            sal.EMAIL_RESPONSABLE = objSalaAux.EMAIL_RESPONSABLE;
            sal.IMAGEN = objSalaAux.IMAGEN;
            sal.OBSERVACIONES = objSalaAux.OBSERVACIONES;
            sal.PREFERENCIAS = objSalaAux.PREFERENCIAS;
            sal.REPETICION_DIAS = objSalaAux.REPETICION_DIAS;
            sal.REPETICION_VECES = objSalaAux.REPETICION_VECES;
            sal.EDIFICIO = objSalaAux.EDIFICIO;
            sal.BAJA = objSalaAux.BAJA;
            sal.RESERVA = objSalaAux.RESERVA;
            sal.RESERVA_REPETICION = objSalaAux.RESERVA_REPETICION;
            sal.RESERVABLE = objSalaAux.RESERVABLE;
            sal.RESERVABLE_FIN_DE_SEMANA = objSalaAux.RESERVABLE_FIN_DE_SEMANA;
            sal.SALA_TIPO_RECURSO = objSalaAux.SALA_TIPO_RECURSO;
            sal.TIPO_SALA = objSalaAux.TIPO_SALA;
            sal.UBICACION = objSalaAux.UBICACION;

            obj.SALA = sal;

        }
        // Each call lowers the parent's REPETICIONES by one, and a null count stays null.
        // GrabaDatosRepeticion and then GuardarRepeticion each call this method during one save.
        obj.RESERVA.REPETICIONES = obj.RESERVA.REPETICIONES - 1;

        // Resource and attendee grids are read into the occurrence before it is stored back in
        // session.
        ActualizarRecursosSala_Repeticion();
        #region Convocatoria
        ActualizarAsistentesConvocatoriaRepeticion(obj);
        #endregion

        SetSessionObject("RESERVA_REPETICION", obj);
    }

    /// <summary>
    /// Método que crea un objeto de repetición, para añadir al objeto de RESERVA
    /// </summary>
    /// <param name="obj">Objeto al que se le añade la repetición</param>
    private void CrearReservaRepeticion(RESERVA obj)
    {
        try
        {
            // Builds the single occurrence of a non-repeating reservation: number 1, ESTADO 'P',
            // with the series date, times and room.
            RESERVA_REPETICION nuevo = new RESERVA_REPETICION();
            nuevo.ESTADO = char.Parse("P");
            nuevo.FECHA = obj.FECHA_INI;
            nuevo.HORA_INI = obj.HORA_INI;
            nuevo.HORA_FIN = obj.HORA_FIN;
            nuevo.ID_RESERVA = obj.ID_RESERVA;
            nuevo.ID_REPETICION = 1;
            nuevo.ID_SALA = obj.ID_SALA;
            nuevo.SALA = obj.SALA;

            obj.RESERVA_REPETICION.Add(nuevo);

            // Resets the series to one daily repetition with interval 1 and no weekday or month
            // rules; IndicarDatosPeriodicidad then reports no periodicity because REPETICIONES is
            // not above 1.
            obj.INTERVALO = 1;
            obj.REPETICIONES = 1;
            obj.ORDEN_MES = null;
            obj.DIA_MES = null;
            obj.DIAS_SEMANA_FR = null;
            obj.DIAS_SEMANA_MO = null;
            obj.DIAS_SEMANA_SA = null;
            obj.DIAS_SEMANA_SU = null;
            obj.DIAS_SEMANA_TH = null;
            obj.DIAS_SEMANA_TU = null;
            obj.DIAS_SEMANA_WE = null;

            obj.TIPO_FRECUENCIA = char.Parse("D");
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza los Recursos asociados a la sala que se ha indicado
    /// </summary>
    /// <param name="obj">Objeto que se va a actualizar</param>
    private void AgregarTipoRecursoRepeticiones(RESERVA obj)
    {
        try
        {
            foreach (RESERVA_REPETICION rr in obj.RESERVA_REPETICION)
            {
                // Each occurrence's resource list is emptied first, so repeated saves do not pile
                // up duplicates.
                rr.RESERVA_REPETICION_TIPO_RECURSO.Clear();
            }
            // Every series resource is copied to every occurrence as unmanaged (GESTIONADO false).
            // Two resources and three occurrences give six rows, two per occurrence.
            foreach (RESERVA_TIPO_RECURSO rtr in obj.RESERVA_TIPO_RECURSO)
            {
                foreach (RESERVA_REPETICION rr in obj.RESERVA_REPETICION)
                {
                    RESERVA_REPETICION_TIPO_RECURSO nrtr = new RESERVA_REPETICION_TIPO_RECURSO();
                    nrtr.GESTIONADO = false;
                    nrtr.ID_REPETICION = rr.ID_REPETICION;
                    nrtr.ID_RESERVA = obj.ID_RESERVA;
                    nrtr.ID_TIPO_RECURSO = rtr.ID_TIPO_RECURSO;
                    rr.RESERVA_REPETICION_TIPO_RECURSO.Add(nrtr);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rellena la lista de personas del buscador del control de RalsaraTexto
    /// </summary>
    private void RellenaUsuarios()
    {
        try
        {
            USUARIO usuario = (USUARIO)GetSessionObject("USUARIO_SESION");
            // The external lookup runs only when a user is logged in and no person list is cached
            // in session; otherwise the cached list is reused.
            if (usuario != null && (DatoPersona[])GetSessionObject("PERSONAS_SESION") == null)
            {
                // The session token must exist, since ToString on a missing value throws; an empty
                // token skips the lookup.
                string id_token = GetSessionObject("ID_TOKEN_SESION").ToString();
                string id_empresa = "34";
                if (id_token != string.Empty)
                {
                    //Se composibiliza la llamada del servicio con una factoria
                    Type tipoClase = Type.GetType(ConfigurationManager.AppSettings["Servicio"], true, true);
                    RALVAVEX.GRSalas.BC.Servicios.IServicios objServicio = (RALVAVEX.GRSalas.BC.Servicios.IServicios)Activator.CreateInstance(tipoClase);

                    // The first search finds the user by name and email; its first match supplies
                    // the companies, one per position, used to widen the search.
                    DatoPersona[] objPersonas = objServicio.BuscaPersonas(id_token, "", usuario.NOMBRE, usuario.APELLIDO1, usuario.APELLIDO2, "", "", "", "", usuario.EMAIL);
                    if (objPersonas != null)
                    {
                        DatoPersona usuarioConUO = objPersonas.FirstOrDefault();

                        DatoPersona[] mismaUO = null;
                        if (usuarioConUO != null)
                        {
                            foreach (DatoPersonaPuesto puesto in usuarioConUO.PERSONA_PUESTO)
                            {
                                id_empresa = puesto.ID_EMPRESA.ToString();
                                // One search per company, merged with Union, which drops items
                                // that are equal under DatoPersona's equality.
                                DatoPersona[] mismaUOActual = objServicio.BuscaPersonas(id_token, id_empresa, "", "", "", "", "", "", "", usuario.EMAIL);
                                if (mismaUO != null)
                                {
                                    if (mismaUOActual != null)
                                        mismaUO = mismaUO.Union(mismaUOActual).ToArray();
                                }
                                else
                                {
                                    mismaUO = mismaUOActual;
                                }
                            }
                        }

                        if (mismaUO != null)
                        {
                            // Only a non-empty result is cached and turned into script. Storing
                            // null leaves the cache empty, so the next call searches again.
                            if (mismaUO.Count() > 0)
                            {
                                RellenaUsuariosScript(mismaUO);
                                Session.Add("PERSONAS_SESION", mismaUO);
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
                    else
                    {
                        Session.Add("PERSONAS_SESION", null);
                    }
                }
            }
            else
            {
                DatoPersona[] lstPersonas = (DatoPersona[])GetSessionObject("PERSONAS_SESION");
                if (lstPersonas != null)
                    RellenaUsuariosScript(lstPersonas);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Emits a script block that fills the client array arrayPersonas with entries of the form
    /// "[email]first last last", lowercased and trimmed email first; people without an email are
    /// skipped and j counts only written entries. JavaScriptStringEncode escapes quotes and
    /// backslashes so each entry stays inside its single-quoted literal.
    /// </summary>
    private void RellenaUsuariosScript(DatoPersona[] lstPersonas)
    {
        try
        {
            if (lstPersonas.Count() > 0)
            {

                StringBuilder scriptText = new StringBuilder();
                StringWriter sw = new StringWriter(scriptText);
                sw.WriteLine(@"<script>");
                int numPersonas = lstPersonas.Count() - 1;
                sw.WriteLine(@"var arrayPersonas = new Array(" + numPersonas + "); ");

                int j = 0;
                String sCadena;
                foreach (var datoPersona in lstPersonas)
                {
                    // Con esto evitamos que ponga el nombre todo junto si no encuentra mail
                    if (datoPersona.EMAIL != null && datoPersona.EMAIL != string.Empty)
                    {
                        sCadena = "[" + datoPersona.EMAIL.ToLower().Trim() + "]" + datoPersona.NOMBRE + " " + datoPersona.APELLIDO1 + " " + datoPersona.APELLIDO2;

                        sw.WriteLine(@"arrayPersonas[" + j + "] = '" + HttpUtility.JavaScriptStringEncode(sCadena.Trim()) + "' ; ");
                        j++;
                    }
                }
                sw.WriteLine(@"</script>");

                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptArrayPersonas"))
                    ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "ScriptArrayPersonas", sw.ToString(), false);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento para cargar el buscador de personas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnSolicitante_Click(object sender, EventArgs e)
    {
        // Registers a startup script that opens BuscarUsuarioGesusu.aspx in a 1050 by 700 popup;
        // the one-millisecond setTimeout defers the call until the page has finished loading.
        StringBuilder scriptText = new StringBuilder();
        string ancho = "1050";
        string alto = "700";
        scriptText.Append("\n<script language='javascript'>\n");
        scriptText.Append("function setMensaje() {");
        scriptText.Append("  AbrirEmergente('BuscarUsuarioGesusu.aspx'," + alto + "," + ancho + ");");
        scriptText.Append("  return false;\n");
        scriptText.Append("}");
        scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
        scriptText.Append("</script>\n");

        ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "_AbrirUsuGesusu", scriptText.ToString(), false);
    }

    /// <summary>
    /// Evento para vaciar el campo del solicitante, y escribir en el campo del peticionario
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnSolicitanteVaciar_Click(object sender, EventArgs e)
    {
        try
        {
            // Resets the solicitant to the logged-in user; without a session user both the email
            // and the hidden name stay empty.
            txtSolicitante.Text = string.Empty;
            hdnNombreSolicitante.Value = string.Empty;
            USUARIO usuario = (USUARIO)GetSessionObject("USUARIO_SESION");
            if (usuario != null)
            {
                txtSolicitante.Text = usuario.EMAIL;
                hdnNombreSolicitante.Value = usuario.NOMBRE + " " + usuario.APELLIDO1 + " " + usuario.APELLIDO2;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    #region Recursos Sala
    /// <summary>
    /// Método que añade estilos a los controles, a medida que se van cargando los datos del Gridview en fila
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdRecursosSala_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // The language id is looked up once per row, before the row type is checked, and defaults
        // to 0 when the IDIOMA object is null.
        string idioma = GetSessionObject("IDIOMA").ToString();
        int idIdioma = 0;
        IDIOMA objIdioma = new IDIOMA(idioma);
        if (objIdioma != null)
        {
            idIdioma = objIdioma.ID_IDIOMA;
        }

        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    DropDownList cboTipoRecurso = (DropDownList)e.Row.FindControl("cboTipoRecurso");

                    // Resource types depend on the chosen room, so this line throws on data rows
                    // when no room is selected.
                    int idSala = int.Parse(cboSala.SelectedValue);
                    var tiposRecursos = TIPO_RECURSO.Listar_LeftJoin(idIdioma, idSala);
                    if (tiposRecursos != null)
                    {
                        cboTipoRecurso.Items.Clear();
                        cboTipoRecurso.DataSource = tiposRecursos;
                        cboTipoRecurso.DataValueField = "Codigo";
                        cboTipoRecurso.DataTextField = "Descripcion";
                        cboTipoRecurso.DataBind();

                        // The placeholder keeps an empty value, which ActualizarRecursosSala
                        // stores as int.MinValue.
                        cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
                    }
                    else
                    {
                        cboTipoRecurso.Items.Clear();
                        cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
                    }

                    // The hidden txtIdTipoRecurso carries the stored type id so the combo can show
                    // it after each rebind.
                    string valorSeleccionado = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdTipoRecurso")).Text;
                    if (valorSeleccionado != string.Empty)
                    {
                        cboTipoRecurso.SelectedValue = valorSeleccionado;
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
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdRecursosSala_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        try
        {
            // PageSize*(PageIndex+1) - PageSize + RowIndex reduces to PageSize*PageIndex +
            // RowIndex, the position in the whole list. For example page size 10, page 2 and row 3
            // give index 23.
            int idx = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + e.RowIndex;

            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                EliminarRecursoSala_Repeticion(idx);
            }
            else
            {
                EliminarRecursoSala(idx);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="idx">Índice</param>
    private void EliminarRecursoSala(int idx)
    {
        try
        {
            // Visible grid choices are saved first, so selections in the remaining rows survive
            // the removal and rebind.
            ActualizarRecursosSala();

            RESERVA obj = new RESERVA();

            if (GetSessionObject("RESERVA") != null)
            {
                obj = (RESERVA)GetSessionObject("RESERVA");
            }
            // RemoveAt throws if idx is outside the list, which happens only if the grid and list
            // are out of step.
            obj.RESERVA_TIPO_RECURSO.RemoveAt(idx);
            grdRecursosSala.EditIndex = -1;

            SetSessionObject("RESERVA", obj);          
            grdRecursosSala.DataSource = obj.RESERVA_TIPO_RECURSO;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="idx">Índice</param>
    private void EliminarRecursoSala_Repeticion(int idx)
    {
        try
        {
            ActualizarRecursosSala_Repeticion();

            RESERVA_REPETICION obj = new RESERVA_REPETICION();
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            }
            // The occurrence's own list is changed; the parent series is not touched.
            obj.RESERVA_REPETICION_TIPO_RECURSO.RemoveAt(idx);
            grdRecursosSala.EditIndex = -1;

            SetSessionObject("RESERVA_REPETICION", obj);
            grdRecursosSala.DataSource = obj.RESERVA_REPETICION_TIPO_RECURSO;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que añade la fila para añadir un recurso de sala en la griView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void imgAdd_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (cboSala.SelectedValue != string.Empty)
            {
                // A resource row can be added only with a real room selected; an empty or
                // non-positive id shows a warning.
                if (int.Parse(cboSala.SelectedValue) > 0)
                {
                    if (GetSessionObject("RESERVA_REPETICION") != null)
                    {
                        AñadirRecursoSala_Repeticion();
                    }
                    else
                    {
                        AñadirRecursoSala();
                    }
                }
                else
                {
                    MostrarAviso(Resources.Resource.SeleccionarSalaParaAñadirRecurso);
                }
            }
            else
            {
                MostrarAviso(Resources.Resource.SeleccionarSalaParaAñadirRecurso);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que añade el objeto de la sala seleccionado y lo pinta
    /// </summary>
    private void AñadirRecursoSala()
    {
        try
        {
            // Grid choices are saved first, then a blank row with type 0 is appended; after
            // rebinding, the new row's combo shows the placeholder.
            ActualizarRecursosSala();

            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                RESERVA_TIPO_RECURSO nuevo = new RESERVA_TIPO_RECURSO();
                nuevo.ID_RESERVA = obj.ID_RESERVA;
                nuevo.ID_TIPO_RECURSO = 0;
                obj.RESERVA_TIPO_RECURSO.Add(nuevo);
                grdRecursosSala.DataSource = obj.RESERVA_TIPO_RECURSO;
                grdRecursosSala.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que añade el objeto de la sala seleccionado y lo pinta
    /// </summary>
    private void AñadirRecursoSala_Repeticion()
    {
        try
        {
            // Same as AñadirRecursoSala, but the row also carries the occurrence id and goes into
            // the occurrence's list.
            ActualizarRecursosSala_Repeticion();

            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                RESERVA_REPETICION_TIPO_RECURSO nuevo = new RESERVA_REPETICION_TIPO_RECURSO();
                nuevo.ID_RESERVA = obj.ID_RESERVA;
                nuevo.ID_REPETICION = obj.ID_REPETICION;
                nuevo.ID_TIPO_RECURSO = 0;
                obj.RESERVA_REPETICION_TIPO_RECURSO.Add(nuevo);
                grdRecursosSala.DataSource = obj.RESERVA_REPETICION_TIPO_RECURSO;
                grdRecursosSala.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza los Recursos asociados a la sala que se ha indicado
    /// </summary>
    private void ActualizarRecursosSala()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                int idx;
                // Each visible row maps to the list item at its page-adjusted index. An empty
                // choice becomes int.MinValue, and any other value must parse as an integer.
                foreach (GridViewRow gvr in grdRecursosSala.Rows)
                {
                    idx = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + gvr.RowIndex;
                    obj.RESERVA_TIPO_RECURSO[idx].ID_TIPO_RECURSO = idx + 1;
                    string tipoRecurso = ((DropDownList)gvr.FindControl("cboTipoRecurso")).SelectedValue;
                    if (tipoRecurso != string.Empty)
                    {
                        obj.RESERVA_TIPO_RECURSO[idx].ID_TIPO_RECURSO = int.Parse(tipoRecurso);
                    }
                    else
                    {
                        obj.RESERVA_TIPO_RECURSO[idx].ID_TIPO_RECURSO = int.MinValue;
                    }
                }
                SetSessionObject("RESERVA", obj);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza los Recursos asociados a la sala que se ha indicado
    /// </summary>
    private void ActualizarRecursosSala_Repeticion()
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                int idx;
                foreach (GridViewRow gvr in grdRecursosSala.Rows)
                {
                    idx = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + gvr.RowIndex;

                    obj.RESERVA_REPETICION_TIPO_RECURSO[idx].ID_TIPO_RECURSO = idx + 1;
                    string tipoRecurso = ((DropDownList)gvr.FindControl("cboTipoRecurso")).SelectedValue;
                    if (tipoRecurso != string.Empty)
                    {
                        obj.RESERVA_REPETICION_TIPO_RECURSO[idx].ID_TIPO_RECURSO = int.Parse(tipoRecurso);
                    }
                    else
                    {
                        obj.RESERVA_REPETICION_TIPO_RECURSO[idx].ID_TIPO_RECURSO = int.MinValue;
                    }
                    // Every resource row is tied to the current occurrence, including rows added
                    // before the occurrence id was known.
                    obj.RESERVA_REPETICION_TIPO_RECURSO[idx].ID_REPETICION = obj.ID_REPETICION;
                }
                SetSessionObject("RESERVA_REPETICION", obj);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Convocatoria
    /// <summary>
    /// Método que añade estilos a los controles, a medida que se van cargando los datos del Gridview en fila
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdAsistentes_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    // Wires client handlers for the attendee search; the row index and both
                    // textbox ClientIDs are passed, the IDs without quotes, so the script receives
                    // them as global identifiers.
                    int fila = e.Row.RowIndex;
                    string row;
                    row = fila.ToString();

                    TextBox txtEmail = (TextBox)e.Row.FindControl("txtEmail");
                    string email = txtEmail.Text;

                    TextBox txtNombreCompleto = (TextBox)e.Row.FindControl("txtNombreCompleto");
                    string nombreCompleto = txtNombreCompleto.Text;

                    txtEmail.Attributes.Add("onkeyup", "AbrirUsuario('" + row + "', this," + txtEmail.ClientID + "," + txtNombreCompleto.ClientID + ");");
                    txtEmail.Attributes.Add("onmouseout", "ocultar_retarda();");

                    txtNombreCompleto.Attributes.Add("onkeyup", "AbrirUsuario('" + row + "',this," + txtEmail.ClientID + "," + txtNombreCompleto.ClientID + ");");
                    txtNombreCompleto.Attributes.Add("onmouseout", "ocultar_retarda();");

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdAsistentes_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        // Same page-adjusted index formula as in grdRecursosSala_RowDeleting.
        int idx = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + e.RowIndex;

        if (GetSessionObject("RESERVA_REPETICION") != null)
        {
            EliminarAsistente_Repeticion(idx);
        }
        else
        {
            EliminarAsistente(idx);
        }
    }

    /// <summary>
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="idx">Índice</param>
    private void EliminarAsistente(int idx)
    {
        try
        {
            // Typed attendee values are saved first so edits to the other rows survive. That save
            // sets the convocation to null when the grid has no rows.
            ActualizarAsistentesConvocatoria();

            RESERVA obj = new RESERVA();

            if (GetSessionObject("RESERVA") != null)
            {
                obj = (RESERVA)GetSessionObject("RESERVA");
            }

            if (obj != null && obj.RESERVA_CONVOCATORIA != null)
            {
                obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.RemoveAt(idx);
                grdAsistentes.EditIndex = -1;
                SetSessionObject("RESERVA", obj);
                grdAsistentes.DataSource = obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
                grdAsistentes.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que elimina el registro de la grid y del objeto segun el indice de la fila en el GridView
    /// </summary>
    /// <param name="idx">Índice</param>
    private void EliminarAsistente_Repeticion(int idx)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizarAsistentesConvocatoriaRepeticion(objRepeticion);
                if (objRepeticion != null)
                {
                    if (objRepeticion.RESERVA.RESERVA_CONVOCATORIA != null)
                    {
                        // Attendees are removed from the occurrence's own list, and only when the
                        // parent has a convocation.
                        objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.RemoveAt(idx);
                        grdAsistentes.EditIndex = -1;

                        SetSessionObject("RESERVA_REPETICION", objRepeticion);

                        grdAsistentes.DataSource = objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                        grdAsistentes.DataBind();
                    }

                }
                else
                {
                    divConvocatoria.Visible = false;
                }
                // The attendee block is hidden once no attendee rows remain.
                if (grdAsistentes.Rows.Count <= 0)
                {
                    divConvocatoria.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que añade la fila para añadir un recurso de sala en la griView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void imgAddAsistente_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                AñadirAsistente_Repeticion();
            }
            else
            {
                AñadirAsistente();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que añade el objeto de la sala seleccionado y lo pinta
    /// </summary>
    private void AñadirAsistente()
    {
        // Saves typed values, ensures a convocation exists, appends a blank attendee, and shows
        // the attendee block once the grid has rows.
        ActualizarAsistentesConvocatoria();

        if (GetSessionObject("RESERVA") != null)
        {

            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");

            if (obj.RESERVA_CONVOCATORIA == null)
            {
                obj.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();
            }

            RESERVA_CONVOCATORIA_ASISTENTE nuevo = new RESERVA_CONVOCATORIA_ASISTENTE();
            nuevo.ID_RESERVA = obj.ID_RESERVA;
            nuevo.EMAIL_ASISTENTE = "";
            nuevo.NOMBRE_ASISTENTE = "";

            obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Add(nuevo);
            grdAsistentes.DataSource = obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
            grdAsistentes.DataBind();
        }

        if (grdAsistentes.Rows.Count > 0)
        {
            divConvocatoria.Visible = true;
        }
    }

    /// <summary>
    /// Método que añade el objeto de la sala seleccionado y lo pinta
    /// </summary>
    private void AñadirAsistente_Repeticion()
    {
        if (GetSessionObject("RESERVA_REPETICION") != null)
        {
            RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            ActualizarAsistentesConvocatoriaRepeticion(objRepeticion);
            // In occurrence mode an attendee can be added only when the parent series has a
            // convocation; otherwise the block is hidden.
            if (objRepeticion.RESERVA.RESERVA_CONVOCATORIA != null)
            {
                RESERVA_REPETICION_CONVOCATORIA_ASISTENTE nuevo = new RESERVA_REPETICION_CONVOCATORIA_ASISTENTE();
                nuevo.ID_RESERVA = objRepeticion.ID_RESERVA;
                nuevo.EMAIL_ASISTENTE = "";
                nuevo.NOMBRE_ASISTENTE = "";

                objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(nuevo);
                grdAsistentes.DataSource = objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                grdAsistentes.DataBind();
            }
            else
            {
                divConvocatoria.Visible = false;
            }
        }
        if (grdAsistentes.Rows.Count > 0)
        {
            divConvocatoria.Visible = true;
        }
    }

    /// <summary>
    /// Método que actualiza los asistentes asociados a la reserva que se ha indicado
    /// </summary>
    private void ActualizarAsistentesConvocatoria()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");

                if (obj != null)
                {
                    if (obj.RESERVA_CONVOCATORIA == null)
                        obj.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();
                    // The convocation is tied to the reservation id. Each grid row's email and
                    // name overwrite the list item at the row's page-adjusted index.
                    obj.RESERVA_CONVOCATORIA.ID_RESERVA = obj.ID_RESERVA;
                    if (grdAsistentes.Rows.Count > 0)
                    {
                        int idx;
                        foreach (GridViewRow gvr in grdAsistentes.Rows)
                        {
                            idx = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + gvr.RowIndex;
                            obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE[idx].EMAIL_ASISTENTE = ((TextBox)gvr.FindControl("txtEmail")).Text;
                            obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE[idx].NOMBRE_ASISTENTE = ((TextBox)gvr.FindControl("txtNombreCompleto")).Text;
                        }
                        SetSessionObject("RESERVA", obj);
                    }
                    else
                    {
                        // An empty grid removes the convocation entirely rather than keeping an
                        // empty one.
                        obj.RESERVA_CONVOCATORIA = null;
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
    /// Método que actualiza los asistentes asociados a la reserva que se ha indicado
    /// </summary>
    private void ActualizarAsistentesConvocatoriaRepeticion()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");

                if (obj != null)
                {
                    if (obj.RESERVA_CONVOCATORIA != null && obj.RESERVA_CONVOCATORIA != null)
                    {
                        if (obj.REPETICIONES != null && obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE != null && obj.RESERVA_REPETICION != null)
                        {
                            // Each occurrence's attendee list is cleared and rebuilt as a copy of
                            // the parent's. Two attendees and three occurrences give six rows,
                            // each linked back to its occurrence.
                            foreach (RESERVA_REPETICION rr in obj.RESERVA_REPETICION)
                            {
                                rr.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Clear();
                                foreach (RESERVA_CONVOCATORIA_ASISTENTE rca in obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE)
                                {
                                    RESERVA_REPETICION_CONVOCATORIA_ASISTENTE nrrca = new RESERVA_REPETICION_CONVOCATORIA_ASISTENTE();
                                    nrrca.ID_RESERVA = obj.ID_RESERVA;
                                    nrrca.ID_REPETICION = rr.ID_REPETICION;
                                    nrrca.EMAIL_ASISTENTE = rca.EMAIL_ASISTENTE;
                                    nrrca.NOMBRE_ASISTENTE = rca.NOMBRE_ASISTENTE;
                                    nrrca.RESERVA_REPETICION = rr;

                                    rr.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(nrrca);
                                }
                            }
                        }
                    }
                }
                else
                {
                    obj.RESERVA_CONVOCATORIA = null;
                }
                SetSessionObject("RESERVA", obj);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que actualiza los asistentes asociados a la reserva que se ha indicado
    /// </summary>
    /// <param name="obj">Objeto que se va a actualizar</param>
    private void ActualizarAsistentesConvocatoriaRepeticion(RESERVA_REPETICION obj)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                // Grid rows are copied into the occurrence's own attendee list only when the
                // parent has a convocation and the grid has rows.
                if (obj != null && obj.RESERVA.RESERVA_CONVOCATORIA != null && grdAsistentes.Rows.Count > 0)
                {
                    int idx;
                    foreach (GridViewRow gvr in grdAsistentes.Rows)
                    {
                        idx = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + gvr.RowIndex;
                        obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE[idx].EMAIL_ASISTENTE = ((TextBox)gvr.FindControl("txtEmail")).Text;
                        obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE[idx].NOMBRE_ASISTENTE = ((TextBox)gvr.FindControl("txtNombreCompleto")).Text;
                    }
                    // Stores the occurrence under the RESERVA key as well, which is why
                    // CargarSalas checks the runtime type of that session value.
                    SetSessionObject("RESERVA", obj);
                }
                SetSessionObject("RESERVA_REPETICION", obj);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Periodicidad
    protected void imgAgregarPeriodicidad_Click1(object sender, EventArgs e)
    {
        try
        {
            // The form is copied into the series first so the periodicity popup sees current
            // values. A room must be chosen (id above 0) before it opens.
            RESERVA objTemp = (RESERVA)GetSessionObject("RESERVA");
            ActualizaObjDatos(objTemp);

            if (objTemp.ID_SALA > 0)
            {
                StringBuilder scriptText = new StringBuilder();
                string ancho = "1050";
                string alto = "500";
                scriptText.Append("\n<script language='javascript'>\n");
                scriptText.Append("function setMensaje() {");
                // Opens Periodicidad.aspx in a 1050 by 500 popup; the script key is shared with
                // the room-selection popup.
                scriptText.Append("  AbrirEmergente('Periodicidad.aspx?TextoMensaje=error'," + alto + "," + ancho + ");");
                scriptText.Append("  return false;\n");
                scriptText.Append("}");
                scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
                scriptText.Append("</script>\n");

                ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "_ErrorMsgScript", scriptText.ToString(), false);
            }
            else
            {
                MostrarMensajeError(Resources.Resource.Val_SeleccionarSalaPeriodicidad);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Keeps the series consistent with a changed start date. A series of several occurrences is
    /// cleared and rebuilt; with at most one occurrence, the end date simply mirrors the start.
    /// </summary>
    private void CalcularPeriodicidad()
    {
        try
        {
            RESERVA objTemp = (RESERVA)GetSessionObject("RESERVA");

            // Lists with more than one occurrence are cleared; ActualizaObjDatos then sees an
            // empty list but a set frequency, so it updates nothing, and CalculaDatos is called on
            // the entity.
            if (objTemp.RESERVA_REPETICION != null)
            {
                //Si existe periodicidad
                if (objTemp.RESERVA_REPETICION.Count > 1)
                {
                    //Borrar periodicidad
                    objTemp.RESERVA_REPETICION.Clear();
                    ActualizaObjDatos(objTemp);

                    objTemp.CalculaDatos();
                    // The start date is rebuilt without its time of day, and both date boxes are
                    // rewritten from the entity in the culture's order.
                    dpFechaInicio.Fecha = new DateTime(objTemp.FECHA_INI.Year, int.Parse(objTemp.FECHA_INI.Month.ToString("00")), int.Parse(objTemp.FECHA_INI.Day.ToString("00")));
                    if (devuelveFormatoFecha() == "mm/dd/yyyy")
                    {
                        dpFechaInicio.TextBoxResultado.Text = objTemp.FECHA_INI.Month.ToString("00") + "/" +
                                      objTemp.FECHA_INI.Day.ToString("00") + "/" +
                                      objTemp.FECHA_INI.Year.ToString();
                        txtFechaFin.Text = objTemp.FECHA_FIN.Month.ToString("00") + "/" +
                                        objTemp.FECHA_FIN.Day.ToString("00") + "/" +
                                        objTemp.FECHA_FIN.Year.ToString();
                    }
                    else
                    {
                        dpFechaInicio.TextBoxResultado.Text = objTemp.FECHA_INI.ToShortDateString();
                        txtFechaFin.Text = objTemp.FECHA_FIN.ToShortDateString();
                    }
                    IndicarDatosPeriodicidad(objTemp);
                    SetSessionObject("RESERVA", objTemp);
                }
                else
                {
                    if (dpFechaInicio.Fecha != null)
                    {
                        // Single-occurrence case: the end date equals the start, and the one
                        // occurrence's date follows the picker.
                        if (devuelveFormatoFecha() == "mm/dd/yyyy")
                        {
                            DateTime objFechaIni = dpFechaInicio.Fecha.Value;
                            txtFechaFin.Text = objFechaIni.Month.ToString("00") + "/" +
                                            objFechaIni.Day.ToString("00") + "/" +
                                            objFechaIni.Year.ToString();
                        }
                        else
                            txtFechaFin.Text = dpFechaInicio.Fecha.Value.ToShortDateString();
                        if (objTemp.RESERVA_REPETICION.Count == 1)
                            objTemp.RESERVA_REPETICION.FirstOrDefault().FECHA = dpFechaInicio.Fecha.Value;
                    }
                    else
                        txtFechaFin.Text = string.Empty;
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Occurrence counterpart: copies the form into the occurrence and rewrites the date box from
    /// its date in the culture's order.
    /// </summary>
    private void CalcularPeriodicidadRepeticion()
    {
        try
        {
            RESERVA_REPETICION objTemp = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            if (objTemp != null)
            {
                // Also lowers the parent's REPETICIONES through ActualizaObjDatosRepeticion.
                ActualizaObjDatosRepeticion(objTemp);
                dpFechaInicio.Fecha = new DateTime(objTemp.FECHA.Year, int.Parse(objTemp.FECHA.Month.ToString("00")), int.Parse(objTemp.FECHA.Day.ToString("00")));
                if (devuelveFormatoFecha() == "mm/dd/yyyy")
                {
                    dpFechaInicio.TextBoxResultado.Text = objTemp.FECHA.Month.ToString("00") + "/" +
                                      objTemp.FECHA.Day.ToString("00") + "/" +
                                      objTemp.FECHA.Year.ToString();
                }
                else
                {
                    dpFechaInicio.TextBoxResultado.Text = objTemp.FECHA.ToShortDateString();
                }

                SetSessionObject("RESERVA_REPETICION", objTemp);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void IndicarDatosPeriodicidad(RESERVA obj)
    {
        try
        {
            string repetirCada;
            // A null count or a count of 1 or less shows SinPeriodicidad; only counts above 1
            // build a description.
            if (obj.REPETICIONES != null)
            {
                //Si número de repeticiones es mayor que 1
                if (obj.REPETICIONES > 1)
                {
                    repetirCada = Resources.Resource.Diaria;
                    // The frequency letter selects the unit: D gives days, S gives weeks and M
                    // gives months. The .Value access throws when the frequency is null.
                    switch (obj.TIPO_FRECUENCIA.Value.ToString().ToUpper())
                    {
                        case "D":
                            repetirCada = Resources.Resource.Dias;
                            break;
                        case "S":
                            repetirCada = Resources.Resource.Semanas;
                            bool diaInformado;
                            bool anyadirCierreParentesis;
                            diaInformado = false;
                            anyadirCierreParentesis = false;
                            // Ticked weekdays are appended Monday to Sunday, with " (" before the
                            // first and "," between the rest. Monday and Wednesday give Semanas +
                            // " (" + Lunes + "," + Miercoles + " ) ".
                            if (obj.DIAS_SEMANA_MO != null)
                            {
                                if (obj.DIAS_SEMANA_MO.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    repetirCada += Resources.Resource.Lunes;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_TU != null)
                            {
                                if (obj.DIAS_SEMANA_TU.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Martes;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_WE != null)
                            {
                                if (obj.DIAS_SEMANA_WE.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Miercoles;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_TH != null)
                            {
                                if (obj.DIAS_SEMANA_TH.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Jueves;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_FR != null)
                            {
                                if (obj.DIAS_SEMANA_FR.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Viernes;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_SA != null)
                            {
                                if (obj.DIAS_SEMANA_SA.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Sabado;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (obj.DIAS_SEMANA_SU != null)
                            {
                                if (obj.DIAS_SEMANA_SU.Value == true)
                                {
                                    if (!diaInformado)
                                        repetirCada += " (";
                                    else
                                        repetirCada += ",";
                                    repetirCada += Resources.Resource.Domingo;
                                    diaInformado = true;
                                    anyadirCierreParentesis = true;
                                }
                            }
                            if (anyadirCierreParentesis)
                                repetirCada += " ) ";
                            break;
                        case "M":
                            repetirCada = Resources.Resource.Meses;
                            // A fixed day of month wins over an ordinal rule; for example DIA_MES
                            // 15 appends " (" + ElDia + "15) ".
                            if (obj.DIA_MES != null)
                            {
                                repetirCada += " (" + Resources.Resource.ElDia + obj.DIA_MES.Value + ") ";
                            }
                            else
                            {
                                if (obj.ORDEN_MES != null)
                                {
                                    string primero = Resources.Resource.Primer;
                                    // Ordinals 1 to 4 map to first to fourth, and any other value
                                    // maps to last. The weekday is taken from the first
                                    // occurrence's date, so an ORDEN_MES of 2 with a first
                                    // occurrence on a Tuesday describes the second Tuesday.
                                    switch (obj.ORDEN_MES.Value)
                                    {
                                        case 1:
                                            primero = Resources.Resource.Primer;
                                            break;
                                        case 2:
                                            primero = Resources.Resource.Segundo;
                                            break;
                                        case 3:
                                            primero = Resources.Resource.Tercero;
                                            break;
                                        case 4:
                                            primero = Resources.Resource.Cuarto;
                                            break;
                                        default:
                                            primero = Resources.Resource.Ultimo;
                                            break;
                                    }
                                    string diaSemana = Resources.Resource.Lunes;
                                    switch (obj.RESERVA_REPETICION.FirstOrDefault().FECHA.DayOfWeek)
                                    {
                                        case DayOfWeek.Monday:
                                            diaSemana = Resources.Resource.Lunes;
                                            break;
                                        case DayOfWeek.Tuesday:
                                            diaSemana = Resources.Resource.Martes;
                                            break;
                                        case DayOfWeek.Wednesday:
                                            diaSemana = Resources.Resource.Miercoles;
                                            break;
                                        case DayOfWeek.Thursday:
                                            diaSemana = Resources.Resource.Jueves;
                                            break;
                                        case DayOfWeek.Friday:
                                            diaSemana = Resources.Resource.Viernes;
                                            break;
                                        case DayOfWeek.Saturday:
                                            diaSemana = Resources.Resource.Sabado;
                                            break;
                                        case DayOfWeek.Sunday:
                                            diaSemana = Resources.Resource.Domingo;
                                            break;
                                    }
                                    repetirCada += " (" + Resources.Resource.El + " " + primero + " " + diaSemana + ") ";
                                }
                            }
                            break;
                    }
                    // The summary fills the InformePeriodicidad template with interval, unit text,
                    // start and end dates; INTERVALO.Value throws if the interval is null.
                    lblInformePeriodicidad.Text = string.Format(Resources.Resource.InformePeriodicidad, obj.INTERVALO.Value.ToString(),
                        repetirCada, obj.FECHA_INI.ToShortDateString(), obj.FECHA_FIN.ToShortDateString());
                    // Hours are appended only when both times are set, each as two-digit hour and
                    // minute pairs.
                    if (obj.HORA_INI > TimeSpan.MinValue && obj.HORA_FIN > TimeSpan.MinValue)
                    {
                        lblInformePeriodicidad.Text += string.Format(Resources.Resource.InformePeriodicidadHoras, obj.HORA_INI.Hours.ToString("00"), obj.HORA_INI.Minutes.ToString("00"),
                                                    obj.HORA_FIN.Hours.ToString("00"), obj.HORA_FIN.Minutes.ToString("00"));
                    }
                }
                else
                {
                    lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
                }
            }
            else
            {
                lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Save
    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("Default.aspx");
    }

    protected void Guardar_Click(object sender, EventArgs e)
    {
        // The session occurrence decides whether the occurrence or the series is saved.
        if (GetSessionObject("RESERVA_REPETICION") != null)
        {
            GrabaDatosRepeticion();
        }
        else
        {
            GrabaDatos();
        }
    }

    protected void Eliminar_Click(object sender, EventArgs e)
    {
        // The session occurrence decides whether only the occurrence or the whole series is
        // deleted.
        if (GetSessionObject("RESERVA_REPETICION") != null)
        {
            BorraDatosRepeticion();
        }
        else
        {
            BorraDatos();
        }
    }

    private void GrabaDatos()
    {
        RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
        // The form is copied into the series outside the try, so only BusinessException thrown by
        // the weekend check below is shown to the user.
        ActualizaObjDatos(obj);
        try
        {
            bool finSemanaNoReservable = false;
            // An empty result from the weekend check means the dates hit no non-reservable weekend
            // and the save goes ahead. Otherwise a confirm is shown, and accepting it posts
            // GuardarSalir, which ExecuteEvent sends to Guardar.
            if (obj.ValidarFinesSemanaNoReservables(ref finSemanaNoReservable).Length <= 0)
            {
                Guardar();
            }
            else
            {
                StringBuilder scriptText = new StringBuilder();
                scriptText.Append("\n<script language='javascript'>\n");
                scriptText.Append("function setMensaje() {");
                scriptText.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                scriptText.Append("GuardarSalir();}");
                scriptText.Append("}");
                scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
                scriptText.Append("</script>\n");
                ScriptManager.RegisterStartupScript((Control)this.Page, this.Page.GetType(), this.ClientID + "_Cerrar", scriptText.ToString(), false);
            }
        }
        catch (BusinessException e)
        {
            MostrarMensajeError(e.Message);
        }
    }

    private void Guardar()
    {
        try
        {
            string mensaje = string.Empty;

            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            // Copies the form again because Guardar also runs in the later GuardarSalir request,
            // where the form is the only fresh source.
            ActualizaObjDatos(obj);
            obj.Guardar();

            // For room types 'F' and 'E', a responsible email different from the solicitant's
            // stores a notice under MENSAJE_RESERVA. Equals compares with case, so addresses
            // differing only in case count as different.
            if (obj.SALA.TIPO_SALA == 'F' || obj.SALA.TIPO_SALA == 'E')
            {
                if (!string.IsNullOrWhiteSpace(obj.SALA.EMAIL_RESPONSABLE) && !obj.SALA.EMAIL_RESPONSABLE.Equals(obj.EMAIL_SOLICITANTE))
                {
                    mensaje = string.Format(Resources.Resource.AvisoAprobacionResponsable, obj.DESCRIPCION);
                    SetSessionObject("MENSAJE_RESERVA", mensaje);
                }
            }

            PREFERENCIAS objPref = (PREFERENCIAS)GetSessionObject("PREFERENCIA");
            // Users without preferences get one saved from this reservation: building, room, time
            // zone and the session language's id.
            if (objPref == null)
            {
                PREFERENCIAS objPreferenciaSave = new PREFERENCIAS();
                USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
                string idIdioma = GetSessionObject("IDIOMA").ToString();
                IDIOMA objIdioma = new IDIOMA(idIdioma);
                objPreferenciaSave.EMAIL_USUARIO = objUsuario.EMAIL;
                objPreferenciaSave.ID_EDIFICIO = obj.SALA.ID_EDIFICIO;
                objPreferenciaSave.ID_IDIOMA = objIdioma.ID_IDIOMA;
                objPreferenciaSave.ID_SALA = obj.ID_SALA;
                objPreferenciaSave.ID_TIME_ZONE = obj.SALA.EDIFICIO.ID_TIME_ZONE;
                objPreferenciaSave.Guardar();
            }

            // Redirect ends the response after a successful save; BusinessException from the save
            // is shown instead.
            Response.Redirect("Default.aspx");
        }
        catch (BusinessException e)
        {
            MostrarMensajeError(e.Message);
        }
    }

    private void GrabaDatosRepeticion()
    {
        RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
        ActualizaObjDatosRepeticion(obj);
        try
        {
            bool finSemanaNoReservable = false;
            // The occurrence goes through the static weekend check; a non-empty result asks for
            // confirmation and then posts GuardarSalirRepeticion.
            if (RESERVA.ValidarFinesSemanaNoReservables(ref finSemanaNoReservable, obj).Length <= 0)
            {
                GuardarRepeticion();
            }
            else
            {
                StringBuilder scriptText = new StringBuilder();
                scriptText.Append("\n<script language='javascript'>\n");
                scriptText.Append("function setMensaje() {");
                scriptText.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                scriptText.Append("GuardarSalirRepeticion();}");
                scriptText.Append("}");
                scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
                scriptText.Append("</script>\n");
                ScriptManager.RegisterStartupScript((Control)this.Page, this.Page.GetType(), this.ClientID + "_Cerrar", scriptText.ToString(), false);
            }
        }
        catch (BusinessException e)
        {
            MostrarMensajeError(e.Message);
        }
    }

    private void GuardarRepeticion()
    {
        try
        {
            RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            ActualizaObjDatosRepeticion(obj);
            // The parent reservation saves this single occurrence.
            obj.RESERVA.GuardarRepeticion(obj);

            Response.Redirect("Default.aspx", true);

        }
        catch (BusinessException e)
        {
            MostrarMensajeError(e.Message);
        }
    }
    #endregion

    private void BorraDatos()
    {
        try
        {
            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            ActualizaObjDatos(obj);
            // A reservation without a code has not been stored yet, so a warning is shown and
            // delete is disabled instead.
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(Resources.Resource.EliminarRegistroCreado);
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                obj.Borrar();
                Response.Redirect("Default.aspx", true);
            }
        }
        catch (BusinessException e)
        {
            // The business error message is wrapped in a UL element before display.
            MostrarMensajeError("<UL>" + e.Message + "</UL>"); 
        }
    }

    private void BorraDatosRepeticion()
    {
        try
        {
            RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            ActualizaObjDatosRepeticion(obj);
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(Resources.Resource.EliminarRegistroCreado);
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                // Only this occurrence is removed through its parent reservation.
                obj.RESERVA.BorrarRepeticion(obj);
                Response.Redirect("Default.aspx", true);
            }
        }
        catch (BusinessException e)
        {
            MostrarMensajeError("<UL>" + e.Message + "</UL>"); 
        }
    }

    private void MostrarImagenSala(Binary img)
    {
        // The image bytes go to session under FicheroSubido. The URL carries the current time as
        // id, so each render asks for a new address and a cached picture from another room is not
        // reused.
        Session.Remove("FicheroSubido");
        if (img != null)
        {
            SetSessionObject("FicheroSubido", img.ToArray());
            foto.ImageUrl = "MuestraImagen.aspx?id=" + System.DateTime.Now.ToString();
        }
        else
        {
            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
        }
    }

    /// <summary>
    /// Evento que asigna la sala seleccionada
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void imgSeleccionarSala_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            // The form is copied into whichever entity is being edited before the room-selection
            // popup opens, so the popup works with current data.
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizaObjDatosRepeticion(objRepeticion);
            }
            else
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                ActualizaObjDatos(obj);
            }
            // The popup receives the current building and country through session keys idEdificio
            // and idPais.
            SetSessionObject("idEdificio", cboEdificio.SelectedValue);
            SetSessionObject("idPais", cboPais.SelectedValue);

            StringBuilder scriptText = new StringBuilder();
            string ancho = "1050";
            string alto = "500";
            scriptText.Append("\n<script language='javascript'>\n");
            scriptText.Append("function setMensaje() {");
            scriptText.Append("  AbrirEmergente('SeleccionarSala.aspx'," + alto + "," + ancho + ");");
            scriptText.Append("  return false;\n");
            scriptText.Append("}");
            scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
            scriptText.Append("</script>\n");

            ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "_ErrorMsgScript", scriptText.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento para cargar las salas en función de la sala seleccionada
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void cboSala_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // A chosen room shows its photo and is reselected after availability reloads; no room
            // gives the placeholder photo and -1, which selects nothing.
            if (cboSala.SelectedValue != string.Empty)
            {
                SALA objSala = new SALA(int.Parse(cboSala.SelectedValue));
                Session.Remove("FicheroSubido");
                if (objSala != null)
                {
                    if (objSala.IMAGEN != null)
                    {
                        MostrarImagenSala(objSala.IMAGEN);
                    }
                    else
                        foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                    CargarSalas(objSala.ID_SALA, false);
                }
                else
                    foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                txtObservaciones.Focus();
            }
            else
            {
                foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                CargarSalas(-1, false);
            }
            // Resource types are listed per room, so every room change discards the resources
            // chosen so far.
            RestablecerRecursosSala();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Método que restablece los recursos de las salas
    /// </summary>
    private void RestablecerRecursosSala()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                
                // Both the series and the occurrence lose their resource lists, and the grid is
                // then bound to null so it shows no rows.
                obj.RESERVA_TIPO_RECURSO = null;
                SetSessionObject("RESERVA", obj);

            }

            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                obj.RESERVA_REPETICION_TIPO_RECURSO = null;
                SetSessionObject("RESERVA_REPETICION", obj);
            }

            grdRecursosSala.DataSource = null;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento que asigna la sala seleccionada
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void imgAbrirSala_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            // Same behaviour as imgSeleccionarSala_Click: the current entity is synced and
            // SeleccionarSala.aspx opens with the building and country in session.
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizaObjDatosRepeticion(objRepeticion);
            }
            else
            {
                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                ActualizaObjDatos(obj);
            }
            SetSessionObject("idEdificio", cboEdificio.SelectedValue);
            SetSessionObject("idPais", cboPais.SelectedValue);

            StringBuilder scriptText = new StringBuilder();
            string ancho = "1050";
            string alto = "500";
            scriptText.Append("\n<script language='javascript'>\n");
            scriptText.Append("function setMensaje() {");
            scriptText.Append("  AbrirEmergente('SeleccionarSala.aspx'," + alto + "," + ancho + ");");
            scriptText.Append("  return false;\n");
            scriptText.Append("}");
            scriptText.Append("window.setTimeout('setMensaje()', 1);\n");
            scriptText.Append("</script>\n");

            ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "_ErrorMsgScript", scriptText.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento para cargar las salas filtrando por videoconfrenecia y audiovisuales
    /// </summary>
    /// <param name="idSalaSeleccionada"></param>
    /// <param name="filtroVideoconfAudio"></param>
    private void CargarSalas(int idSalaSeleccionada, bool filtroVideoconfAudio)
    {
        try
        {
            object oReserva = GetSessionObject("RESERVA");
            RESERVA obj = null;
            RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            if (oReserva != null)
            {
                // The RESERVA key may hold an occurrence, as stored by
                // ActualizarAsistentesConvocatoriaRepeticion, so a non-RESERVA value is replaced
                // by the occurrence's parent.
                if (oReserva.GetType() == typeof(RESERVA))
                {
                    obj = (RESERVA)GetSessionObject("RESERVA");
                }
                else
                {
                    obj = objRepeticion.RESERVA;
                }
            }

            List<SALA.RETURN_SALAS_RESERVA> lstSalasDisponibles = null;
            // Availability needs both a building and a start date; otherwise the list stays null,
            // both grids bind to nothing and the legend is hidden.
            if (cboEdificio.SelectedValue != string.Empty)
            {
                if (dpFechaInicio.Fecha != null)
                {
                    int idEdificio = int.Parse(cboEdificio.SelectedValue);
                    DateTime fechaInicio = dpFechaInicio.Fecha.Value;
                    // An occurrence id of 0 means series mode. The reservation and occurrence ids
                    // are passed to ListarSalasDisponibles together with the date and equipment
                    // filters.
                    int idRepeticion = 0;
                    if (objRepeticion != null)
                    {
                        idRepeticion = objRepeticion.ID_REPETICION;
                    }
                    bool? vc = null, av = null;

                    if (chkVideoconferencia.Checked)
                    {
                        vc = chkVideoconferencia.Checked;
                    }
                    if (chkAudiovisual.Checked)
                    {
                        av = chkAudiovisual.Checked;
                    }
                    lstSalasDisponibles = SALA.ListarSalasDisponibles(idEdificio, fechaInicio, obj.ID_RESERVA, idRepeticion, vc, av);
                    // Stored before the grids are bound, because grdSalas_RowDataBound and
                    // rptHoras_ItemDataBound read this list while binding.
                    SetSessionObject("lstSalasDisponibles", lstSalasDisponibles);
                    cboSala.Items.Clear();
                    if (lstSalasDisponibles.Count == 0)
                    {
                        // An empty result binds one item with an empty code and the text "No hay
                        // salas disponibles", using the same Codigo and Descripcion field names as
                        // the real list.
                        cboSala.DataSource = new[] { new { Codigo = string.Empty, Descripcion = "No hay salas disponibles" } };
                    }
                    else
                    {
                        cboSala.DataSource = lstSalasDisponibles;
                    }
                    cboSala.DataValueField = "Codigo";
                    cboSala.DataTextField = "Descripcion";
                    cboSala.DataBind();
                    cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, string.Empty));
                    // The previous room is reselected only for positive ids and only when the
                    // equipment filter is not being applied.
                    if (idSalaSeleccionada > 0)
                    {
                        if (!filtroVideoconfAudio)
                        {
                            cboSala.SelectedValue = idSalaSeleccionada.ToString();
                        }
                    }
                }
            }

            grdSalas.DataSource = lstSalasDisponibles;
            grdSalas.DataBind();

            grdSalasNombre.DataSource = lstSalasDisponibles;
            grdSalasNombre.DataBind();

            grdSalas.Visible = true;
            grdSalasNombre.Visible = true;
            // The legend is shown only when at least one room row was bound.
            if (grdSalas.Rows.Count > 0)
            {
                divLeyenda.Visible = true;
            }
            else
            {
                divLeyenda.Visible = false;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void VaciarSalas()
    {
        // Clears the availability grids without touching the room combo.
        grdSalas.DataSource = null;
        grdSalas.DataBind();

        grdSalasNombre.DataSource = null;
        grdSalasNombre.DataBind();
    }

    /// <summary>
    /// Rellena las horas de la tabla
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
            // IntervaloMinutos must be positive; with zero, horaActual never moves and the loop
            // never ends.
            Int32 intervalo = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            DataTable tablaHoras = new DataTable("HORAS");
            DataColumn columnaHora = new DataColumn("hora", System.Type.GetType("System.String"));
            tablaHoras.Columns.Add(columnaHora);
            columnaHora = new DataColumn("Solicitante", System.Type.GetType("System.String"));
            tablaHoras.Columns.Add(columnaHora);
            TimeSpan minHora = new TimeSpan(0, 0, 0);
            TimeSpan maxHora = new TimeSpan(23, 59, 0);
            TimeSpan intervaloTiempo = new TimeSpan(0, intervalo, 0);
            TimeSpan horaActual = minHora;
            string horaFormateada;
            // Each row is "HH:mm/HH:mm" from 00:00 upward. With 30 minutes the rows run
            // "00:00/00:30" to "23:30/00:00", 48 in all, because 24 hours has Hours 0; with 15
            // minutes there are 96.
            while (horaActual <= maxHora)
            {
                horaFormateada = horaActual.Hours.ToString("00") + ":" + horaActual.Minutes.ToString("00");
                horaActual = horaActual.Add(intervaloTiempo);

                horaFormateada += "/" + horaActual.Hours.ToString("00") + ":" + horaActual.Minutes.ToString("00");

                // Only the hora column is filled; the Solicitante column stays empty.
                tablaHoras.Rows.Add(new object[] { horaFormateada });

                horaActual.Add(intervaloTiempo);
            }

            SetSessionObject("horas", tablaHoras);

            StringBuilder scriptText = new StringBuilder();
            scriptText.Append("\n<script language='javascript'>\n");
            // numCeldas tells the client script how many slot cells each room row has.
            scriptText.Append(" numCeldas = " + tablaHoras.Rows.Count + " ;");
            scriptText.Append("</script>\n");

            ScriptManager.RegisterStartupScript((Control)Page, Page.GetType(), this.ClientID + "_NumCeldas", scriptText.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Pinta y asigna estilos a los panles de las salas donde hay una reserva en la fila en el rellenado de Gridview
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void rptHoras_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        try
        {
            // Each slot cell starts in the free colour, with ForeColor equal to BackColor so the
            // label text is hidden; later steps may recolour it as booked or as the current
            // selection.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ((Panel)e.Item.FindControl("pnl")).BackColor = lblLibre.BackColor;
                ((Label)e.Item.FindControl("lbl")).BackColor = lblLibre.BackColor;
                ((Label)e.Item.FindControl("lbl")).ForeColor = lblLibre.BackColor;

                string horaRaiz = string.Empty;
                if (txtHoraInicio.Hora != null)
                {
                    horaRaiz = txtHoraInicio.Hora.Value.ToString();
                }

                string horaFinal = string.Empty;
                if (txtHoraFin.Hora != null)
                {
                    horaFinal = txtHoraFin.Hora.Value.ToString();
                }

                Label lblHora = (Label)e.Item.FindControl("lblHora");
                // The slot text "HH:mm/HH:mm" stays in the hidden lblHora and is split below into
                // the slot's start and end.
                lblHora.Style.Add("display", "none");

                string dato = lblHora.Text;

                // The room name and id come from the enclosing grdSalas row, which sets them
                // before binding this list.
                string nombreSala = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtSala")).Text;

                Label lblTexto = (Label)e.Item.FindControl("lbl");
                lblTexto.ToolTip = Resources.Resource.Sala + ": " + nombreSala + "(" + lblTexto.ToolTip + ")";

                TimeSpan horaInicioComparativa = TimeSpan.Parse(dato.Split('/').ElementAt(0).ToString());
                // The last slot ends at 00:00, so its end parses as zero. For "23:30/00:00" the
                // end is 00:00, which fails every end-based comparison below.
                TimeSpan horaFinComparativa = TimeSpan.Parse(dato.Split('/').ElementAt(1).ToString());

                string idSala = ((HtmlInputHidden)e.Item.Parent.BindingContainer.FindControl("txtIdSala")).Value;
                string horaIni = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraIni")).Text;

                string horaFin = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraFin")).Text;

                List<SALA.RETURN_SALAS_RESERVA> lstSalasDisponibles = (List<SALA.RETURN_SALAS_RESERVA>)GetSessionObject("lstSalasDisponibles");
                if (lstSalasDisponibles != null)
                {
                    // The room's booked ranges come from the session availability list, matched on
                    // Codigo.
                    var oSalaActual = lstSalasDisponibles.Where(r => r.Codigo == idSala).FirstOrDefault();
                    if (oSalaActual != null)
                    {
                        if (oSalaActual.Horas != null)
                        {
                            foreach (var hora in oSalaActual.Horas)
                            {
                                if (hora.Hora_Ini != string.Empty && hora.Hora_Fin != string.Empty && dato != string.Empty)
                                {
                                    TimeSpan horaIniReservadaComparativa = TimeSpan.Parse(hora.Hora_Ini);
                                    // A slot counts as booked when its start falls in [start, end)
                                    // of a booking or its end falls in (start, end]. A booking of
                                    // 09:00 to 10:00 marks 09:30/10:00 but not 08:30/09:00. A
                                    // booking strictly inside one slot, such as 09:15 to 09:45
                                    // against 09:00/10:00, matches neither test.
                                    TimeSpan horaFinReservadaComparativa = TimeSpan.Parse(hora.Hora_Fin);
                                    //Condición que devuelve true si la sala no es reservable en este rango de horas
                                    bool esReservada = (horaInicioComparativa >= horaIniReservadaComparativa && horaInicioComparativa < horaFinReservadaComparativa ||
                                                        horaFinComparativa > horaIniReservadaComparativa && horaFinComparativa <= horaFinReservadaComparativa);
                                    if (esReservada)
                                    {
                                        //Pinta en rojo el panel ocupado
                                        ((Panel)e.Item.FindControl("pnl")).BackColor = lblOcupado.BackColor;
                                        ((Label)e.Item.FindControl("lbl")).BackColor = lblOcupado.BackColor;
                                        ((Label)e.Item.FindControl("lbl")).ForeColor = lblOcupado.BackColor;

                                        // The solicitant of the booking is prepended to the
                                        // tooltip, wrapping the existing text in brackets.
                                        string solicitante = hora.Solicitante;
                                        if (solicitante.Trim() != string.Empty)
                                        {
                                            string textoTooltip = ((Label)e.Item.FindControl("lbl")).ToolTip;
                                            ((Label)e.Item.FindControl("lbl")).ToolTip = Resources.Resource.Solicitante + ": " + solicitante + "(" + textoTooltip + ")";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //Si los campos de Hora Comienzo y Hora Fin están informados, debería pintarse en amarillo la selección actual
                if (((Label)e.Item.FindControl("lbl")).ForeColor == lblLibre.BackColor)
                {
                    // A cell still in the free colour is coloured as the current selection when
                    // both form times are set, it overlaps the selected range under the same test,
                    // and its room is the one chosen in cboSala.
                    if (horaFinal != string.Empty && horaRaiz != string.Empty)
                    {
                        TimeSpan horaInicioSeleccionada = TimeSpan.Parse(horaRaiz);
                        TimeSpan horaFinSeleccionada = TimeSpan.Parse(horaFinal);

                        string salaSeleccionada = string.Empty;
                        if (cboSala.SelectedValue != string.Empty)
                        {
                            salaSeleccionada = cboSala.SelectedValue.ToString();
                        }

                        if (horaInicioComparativa >= horaInicioSeleccionada && horaInicioComparativa < horaFinSeleccionada ||
                            horaFinComparativa > horaInicioSeleccionada && horaFinComparativa <= horaFinSeleccionada)
                        {
                            if (salaSeleccionada == idSala)
                            {
                                ((Panel)e.Item.FindControl("pnl")).BackColor = lblSeleccionActual.BackColor;
                                ((Label)e.Item.FindControl("lbl")).BackColor = lblSeleccionActual.BackColor;
                                ((Label)e.Item.FindControl("lbl")).ForeColor = lblSeleccionActual.BackColor;
                            }                           
                        }
                    }
                }

                ((Label)e.Item.FindControl("lbl")).Style.Add("horizontal-align", "center");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmousedown", "Principio('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseup", "Final('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseover", "marcarCelda('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");

                // The cell width follows the slot length. For 15 minutes every fourth cell, at
                // ItemIndex 3, 7 and so on, gets a thick right border marking the hour; for 30
                // minutes every second cell does; for 45 none does; any other length gives every
                // 60-pixel cell a border.
                int intervalo = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
                switch (intervalo)
                {
                    case 15:
                        ((Panel)e.Item.FindControl("pnl")).Width = 14;
                        ((Label)e.Item.FindControl("lbl")).Width = 14;
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 4 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 30:
                        ((Panel)e.Item.FindControl("pnl")).Width = 28;
                        ((Label)e.Item.FindControl("lbl")).Width = 28;
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 2 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 45:
                        ((Panel)e.Item.FindControl("pnl")).Width = 43;
                        ((Label)e.Item.FindControl("lbl")).Width = 43;
                        break;
                    default:
                        DataList dt = (DataList)e.Item.Parent.FindControl("dtlHoras");
                        ((Panel)e.Item.FindControl("pnl")).Width = 60;
                        ((Label)e.Item.FindControl("lbl")).Width = 60;
                        ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        break;

                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Este evento sirve para añadir y configurar los campos de cada fila del Gridview en las salas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // The header lists hour labels 00:00 to 23:00, 24 entries; the loop stops once
                    // horaActual reaches one day, which is greater than 23:59.
                    DataTable tablaHoras = new DataTable("HORAS");
                    DataColumn columnaHora = new DataColumn("hora", System.Type.GetType("System.String"));
                    tablaHoras.Columns.Add(columnaHora);
                    TimeSpan minHora = new TimeSpan(0, 0, 0);
                    TimeSpan maxHora = new TimeSpan(23, 59, 0);
                    TimeSpan intervalo = new TimeSpan(0, 60, 0);
                    TimeSpan horaActual = minHora;
                    string horaFormateada;
                    while (horaActual <= maxHora)
                    {
                        horaFormateada = horaActual.Hours.ToString("00") + ":" + horaActual.Minutes.ToString("00");
                        horaActual = horaActual.Add(intervalo);

                        tablaHoras.Rows.Add(new object[] { horaFormateada });

                        horaActual.Add(intervalo);
                    }

                    DataList dtlHoras = (DataList)e.Row.FindControl("dtlHoras");

                    dtlHoras.DataSource = tablaHoras;
                    dtlHoras.DataBind();

                    break;
                case DataControlRowType.DataRow:
                    int fila = e.Row.RowIndex;
                    string row;

                    row = fila.ToString();

                    Includes_Controles_RalsaraTexto txtSala = (Includes_Controles_RalsaraTexto)e.Row.FindControl("txtSala");
                    // The room name is kept in a hidden field so rptHoras_ItemDataBound can read
                    // it for tooltips.
                    txtSala.Style.Add("display", "none");

                    List<SALA.RETURN_SALAS_RESERVA> lstSalasDisponibles = (List<SALA.RETURN_SALAS_RESERVA>)GetSessionObject("lstSalasDisponibles");
                    if (lstSalasDisponibles != null)
                    {
                        string idSalaActual = ((HtmlInputHidden)e.Row.FindControl("txtIdSala")).Value;

                        var oSalaActual = lstSalasDisponibles.Where(r => r.Codigo == idSalaActual).FirstOrDefault();
                        if (oSalaActual != null)
                        {
                            if (oSalaActual.Horas != null)
                            {
                                // Each booked range overwrites txtHoraIni and txtHoraFin, so the
                                // row keeps the last non-empty start and end.
                                foreach (var hora in oSalaActual.Horas)
                                {
                                    if (hora.Hora_Ini != string.Empty)
                                    {
                                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = hora.Hora_Ini;
                                    }
                                    if (hora.Hora_Fin != string.Empty)
                                    {
                                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = hora.Hora_Fin;
                                    }
                                }
                            }
                        }
                    }
                    // Binding rptHora to the session slot table runs rptHoras_ItemDataBound for
                    // every cell, which reads txtSala, txtIdSala, txtHoraIni and txtHoraFin, so
                    // those must be set before this bind.
                    DataTable tabla = (DataTable)GetSessionObject("horas");
                    ((DataList)e.Row.FindControl("rptHora")).DataSource = tabla;
                    ((DataList)e.Row.FindControl("rptHora")).DataBind();

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
}
