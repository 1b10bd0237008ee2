/*
 * Lets the user pick a meeting room for a booking held in session, inside a page shown in the
 * parent window's $.modal. On first load it reads a repeating booking (RESERVA_REPETICION) or a
 * single one (RESERVA) from session, fills the country and building combos and the date and time
 * fields, builds the time-slot table, and binds the grid of available rooms for the chosen
 * building and date. Each grid row gets one cell per slot from the session "horas" table, coloured
 * occupied where the row's start and end times overlap the slot. Selecting a row validates the
 * date and times, writes the room and times back into the session booking, and closes the modal by
 * script. Session keys shared across methods are RESERVA, RESERVA_REPETICION, idPais, idEdificio,
 * PAISES_SESION and horas.
 */
using System;
using System.Linq;
using System.Web;
using Ralsara.ExceptionManagement;
using System.Configuration;
using System.Drawing;
using System.Text;
using Resources;
using RALVAVEX.GRSalas.BC;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class SeleccionarSala : PageBase
{
    #region Eventos
    /// <summary>
    /// Evento que se produce al cargar la página
    /// </summary>
    /// <param name="sender">Page</param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Custom client events arrive in the request fields __EVENTTARGET_FNC and
        // __EVENTARGUMENT_FNC and are dispatched before the first-load branch, so they run on
        // postbacks too.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        // Postbacks skip this block and rely on the event handlers to rebind whatever they change.
        if (!Page.IsPostBack)
        {
            // A repeating booking in session takes precedence; when both entries exist, the
            // RESERVA_REPETICION path is used and RESERVA is not read here.
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION r = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");

                if (r != null)
                {
                    // Order matters: the combos must be filled before the session selections are
                    // applied, and CargarDatosSalas must store the "horas" slot table in session
                    // before CargarSalas binds the grid, because grdSalas_RowDataBound reads that
                    // table for every data row.
                    InicializarCampos();
                    RellenaCamposRepeticion();
                    CargarDatosSalas();
                    CargarSalas();

                    Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
                }
                else
                {
                    // With no booking in session there is nothing to place, so the popup closes
                    // itself.
                    this.Salir();
                }
            }
            else
            {
                RESERVA r = (RESERVA)GetSessionObject("RESERVA");

                if (r != null)
                {
                    InicializarCampos();
                    RellenaCampos();
                    CargarDatosSalas();
                    CargarSalas();

                    Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
                }
                else
                {
                    this.Salir();
                }
            }
        }
    }

    #endregion

    #region Metodos
    /// <summary>
    /// Ejecuta el evento llamado desde el aspx
    /// </summary>
    /// <param name="eventTarget"></param>
    /// <param name="eventArg"></param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // An absent request field gives null, which passes this check; switching on a null string
        // matches no case, so nothing runs.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                // The grid is rebound only once a date is chosen; without one CargarSalas would
                // bind an empty grid.
                case "CalcularSalas":
                    if (this.dpFechaInicio.Fecha.HasValue)
                    {
                        this.CargarSalas();
                    }
                	break;
            }
        }
    }
    /// <summary>
    /// Salir al pulsar botón
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        this.Salir();
    }
    /// <summary>
    /// Salir de la pantalla y cierra el PopUp
    /// </summary>
    private void Salir()
    {
        try
        {
            // The close is deferred with a 1 ms timeout so it runs after the current script block
            // has finished.
            StringBuilder txtScript = new StringBuilder();
            txtScript.Append("\n<script language='javascript'>\n");
            txtScript.Append("function setMensaje() {");
            txtScript.Append("  window.parent.$.modal.close();");
            txtScript.Append("}");
            txtScript.Append("window.setTimeout('setMensaje()', 1);\n");
            txtScript.Append("</script>\n");
            // The key ClientID + "_Cerrar" is shared by every startup script on this page;
            // ScriptManager emits only the first script registered under a given type and key in
            // one request.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", txtScript.ToString(), false);
        }
        catch (Exception ex)
        {
            // Rethrowing a new Exception keeps only the message; the original type, inner
            // exception and stack trace are not carried on. The same pattern recurs in the other
            // methods.
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Inicializa los campos de la pantalla
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // The legend colours come from the AppSettings entries SalaOcupada, SalaLibre and
            // SalaSeleccionada, given as colour names; rptHoras_ItemDataBound copies the occupied
            // and free colours onto each slot cell, so on first load they must be set before the
            // grid binds. A missing key makes ToString throw.
            this.lblOcupado.BackColor = Color.FromName(ConfigurationManager.AppSettings["SalaOcupada"].ToString());
            this.lblLibre.BackColor = Color.FromName(ConfigurationManager.AppSettings["SalaLibre"].ToString());
            this.lblSeleccionada.BackColor = Color.FromName(ConfigurationManager.AppSettings["SalaSeleccionada"].ToString());

            this.Page.Title = Resource.SeleccionarSala;
            this.ToolbarEdicion.Titulo = Resource.SeleccionarSala;


            // Cargar lista de Paises
            DatoPais[] paises = (DatoPais[])GetSessionObject("PAISES_SESION");

            // The country list comes from the session entry PAISES_SESION; without it the combo
            // holds only the prompt item, and no buildings can be loaded.
            if (paises != null)
            {
                this.cboPais.Items.Clear();
                this.cboPais.DataSource = paises;
                this.cboPais.DataValueField = "ID_PAIS";
                this.cboPais.DataTextField = "DESC_PAIS";
                this.cboPais.DataBind();
                // The prompt item has an empty value; RellenaEdificios and CargarSalas treat
                // string.Empty as nothing chosen.
                this.cboPais.Items.Insert(0, new ListItem(Resource.Seleccione, string.Empty));
            }
            else
            {
                this.cboPais.Items.Clear();
                this.cboPais.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            }

            // Changing the date text calls the client function CalcularSalas; ExecuteEvent handles
            // a server event target of the same name.
            this.dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas();");   
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

  
    /// <summary>
    /// Recupera los campos de la reserva
    /// </summary>
    private void RellenaCampos()
    {
        try
        {
            RESERVA r = (RESERVA)GetSessionObject("RESERVA");

            if (r != null)
            {
                // The session entries idPais and idEdificio must exist, since ToString on a
                // missing entry throws. The country is selected and the buildings loaded before
                // the building is selected, because setting SelectedValue to a value not among the
                // loaded items throws.
                this.cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                RellenaEdificios(this.cboPais.SelectedValue.ToString());
                this.cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();
                // The ids are removed once applied, so they seed the combos only for this opening
                // of the popup.
                this.Session.Remove("idPais");
                this.Session.Remove("idEdificio");
                // Sala
                this.CargarSalas();

                // DateTime.MinValue and TimeSpan.MinValue mark unset values;
                // grdSalas_SelectedIndexChanged writes these same markers when a field is empty,
                // so such a field is skipped here and the control keeps whatever value it had.
                if (r.FECHA_INI > DateTime.MinValue)
                {
                    this.dpFechaInicio.Fecha = r.FECHA_INI.Date;
                }
                if (r.HORA_INI > TimeSpan.MinValue)
                {
                    this.txtHoraInicio.Hora = r.HORA_INI;
                }
                if (r.HORA_FIN > TimeSpan.MinValue)
                {
                    this.txtHoraFin.Hora = r.HORA_FIN;
                }
            }
            else
            {
                this.Salir();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Recupera los campos de la reserva repetición
    /// </summary>
    private void RellenaCamposRepeticion()
    {
        try
        {
            // Same steps as RellenaCampos, except that the date comes from the repetition's FECHA
            // instead of FECHA_INI.
            RESERVA_REPETICION r = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");

            if (r != null)
            {
                this.cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                RellenaEdificios(this.cboPais.SelectedValue.ToString());
                this.cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();
                this.Session.Remove("idPais");
                this.Session.Remove("idEdificio");
                // Sala
                this.CargarSalas();

                if (r.FECHA > DateTime.MinValue)
                {
                    this.dpFechaInicio.Fecha = r.FECHA.Date;
                }
                if (r.HORA_INI > TimeSpan.MinValue)
                {
                    this.txtHoraInicio.Hora = r.HORA_INI;
                }
                if (r.HORA_FIN > TimeSpan.MinValue)
                {
                    this.txtHoraFin.Hora = r.HORA_FIN;
                }
            }
            else
            {
                this.Salir();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Cambio de Pais
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A country change reloads the building list, which also empties the room grid until a
        // building is picked.
        this.RellenaEdificios(this.cboPais.SelectedValue.ToString());
    }
    /// <summary>
    /// Obtiene el combo de edificios por país
    /// </summary>
    /// <param name="idPais"></param>
    private void RellenaEdificios(string idPais)
    {
        try
        {         
            // Clearing drops any earlier selection; after the rebind the DropDownList reports its
            // first item, the empty prompt, as selected, so the CargarSalas call at the end binds
            // an empty grid.
            this.cboEdificio.Items.Clear();

            if (idPais != string.Empty)
            {
                this.cboEdificio.Items.Clear();
                // The country value must parse as an integer; a non-numeric, non-empty value
                // throws FormatException, which is rewrapped below.
                this.cboEdificio.DataSource = EDIFICIO.ListarEdificios(string.Empty, false, int.Parse(idPais), null);
                this.cboEdificio.DataValueField = "ID_EDIFICIO";
                this.cboEdificio.DataTextField = "DESC_EDIFICIO";
                this.cboEdificio.DataBind();
                this.cboEdificio.Items.Insert(0, new ListItem(Resource.Seleccione, string.Empty));
            }
            else
            {
                // With no country, only the prompt item remains.
                this.cboEdificio.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            } 
           
            //Cargar filas de salas
            this.CargarSalas();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Se ha producido el evento on change del combo de edificios
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A building change rebinds the grid for that building and the date currently in the
        // picker.
        try
        {
            //Cargar salas
            this.CargarSalas();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Vaciar salas del grid
    /// </summary>
    private void VaciarSalas()
    {
        // Binding a null source empties the grid, the same result CargarSalas gives when no
        // building or date is set.
        this.grdSalas.DataSource = null;
        this.grdSalas.DataBind();
    }

    /// <summary>
    /// Cargar datos de las salas
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
            // Intervalo de tiempo configurado
            int minutos = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

            // Each row is one slot of IntervaloMinutos minutes starting at 00:00; the hora column
            // holds "start/end" and Solicitante stays empty. Example with 30: rows run from
            // "00:00/00:30" to "23:30/00:00", 48 in all; with 60 there are 24 rows, with 15 there
            // are 96, and with 45 there are 32 ending "23:15/00:00".
            DataTable horas = new DataTable("HORAS");
            DataColumn column = new DataColumn("hora", System.Type.GetType("System.String"));
            horas.Columns.Add(column);

            column = new DataColumn("Solicitante", System.Type.GetType("System.String"));
            horas.Columns.Add(column);
            
            TimeSpan horaInicio = new TimeSpan(0, 0, 0);
            TimeSpan horaFin = new TimeSpan(23, 59, 0);
            TimeSpan interval = new TimeSpan(0, minutos, 0);
            TimeSpan now = horaInicio;
            // The interval must be positive, or now never passes 23:59 and the loop does not end.
            while (now <= horaFin)
            {
                string txt = now.Hours.ToString("00") + ":" + now.Minutes.ToString("00");
                // The end text is taken after advancing, so each slot's end equals the next slot's
                // start; past midnight, 24:00 has Hours 0, so the last end prints as 00:00, which
                // rptHoras_ItemDataBound treats specially.
                now = now.Add(interval);
                txt += "/" + now.Hours.ToString("00") + ":" + now.Minutes.ToString("00");                
                horas.Rows.Add(new object[] { txt});
                now.Add(interval);
            }

            // Lo añado a la sesion
            SetSessionObject("horas", horas);

            StringBuilder txtScript = new StringBuilder();
            txtScript.Append("\n<script language='javascript'>\n");            
            // Sets the client global numCeldas to the slot count, which is the number of cells in
            // each grid row.
            txtScript.Append(" numCeldas = " + horas.Rows.Count + " ;");
            txtScript.Append("</script>\n");
            // This uses the same key as Salir's close script; see the note there.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", txtScript.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Cargar las salas librea para las reservas
    /// </summary>
    private void CargarSalas()
    {
        try
        {            
            // salas stays null unless both a building and a date are chosen.
            IQueryable salas = null;
            if (this.cboEdificio.SelectedValue != string.Empty)
            {                
                if (this.dpFechaInicio.Fecha != null)
                {
                    int idedificio = Int32.Parse(this.cboEdificio.SelectedValue);
                    DateTime fecha = (DateTime)this.dpFechaInicio.Fecha;
                    salas = SALA.ListarSalasDisponibles(idedificio, fecha);                 

                }
            }

            // Binding raises grdSalas_RowDataBound for the header and each row, and each row binds
            // its slot list from the session "horas" table, so CargarDatosSalas must already have
            // run in this session.
            this.grdSalas.DataSource = salas;
            this.grdSalas.DataBind();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Evento que se produce al crear los items del repeater, para establecer a la hora que tiene que pintar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void rptHoras_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        try
        {
            // Runs for each slot cell of a room row; header, footer and separator items are
            // skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // The row's start and end come from the enclosing grid row's text controls, which
                // grdSalas_RowDataBound rewrites as "HH:mm" before binding this list;
                // TimeSpan.Parse on a bare hour such as "9" would read 9 days.
                string horaIni = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraIni")).Text;                

                string horaFin = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraFin")).Text;                

                Label lblHora = (Label)e.Item.FindControl("lblHora");
                // lblHora carries the slot text "start/end" only for parsing, so it is hidden; the
                // visible label later gets a text colour equal to its background, so a cell shows
                // only its colour and tooltip.
                lblHora.Style.Add("display", "none");
                string horaItem = lblHora.Text;

                TimeSpan tiempoIni, tiempoFin, horaIniItem, horaFinItem;

                // If the row has no times or the slot has no text, the cell is painted free.
                if (horaIni != string.Empty && horaFin != string.Empty && horaItem != string.Empty)
                {
                    tiempoIni = TimeSpan.Parse(horaIni);
                    tiempoFin = TimeSpan.Parse(horaFin);
                    // The slot is split at '/' into start and end. The test below counts it
                    // occupied when its start is before the row's end and its end is after the
                    // row's start, so slots that only touch stay free; an end of 00:00 marks the
                    // last slot, which runs to midnight. Example, row 09:00–10:00 with 30-minute
                    // slots: 09:30/10:00 is occupied, while 08:30/09:00 and 10:00/10:30 are free.
                    horaIniItem = TimeSpan.Parse(horaItem.Split('/').ElementAt(0).ToString());
                    horaFinItem = TimeSpan.Parse(horaItem.Split('/').ElementAt(1).ToString());

                    // La franja se solapa con la reserva (la última franja acaba a las 00:00 del día siguiente)
                    if (horaIniItem < tiempoFin && (horaFinItem > tiempoIni || horaFinItem == TimeSpan.Zero))
                    {
                        ((Panel)e.Item.FindControl("pnl")).BackColor = lblOcupado.BackColor;
                        ((Label) e.Item.FindControl("lbl")).BackColor = lblOcupado.BackColor;
                        ((Label) e.Item.FindControl("lbl")).ForeColor = lblOcupado.BackColor;
                        // Only occupied cells get the requester, read from the row's hidden
                        // txtSolicitante, put in front of their existing tooltip; a blank or
                        // whitespace-only value leaves the tooltip unchanged.
                        string solicitante = ((HtmlInputHidden)e.Item.Parent.BindingContainer.FindControl("txtSolicitante")).Value;
                        if(solicitante.Trim() != string.Empty)
                        {
                            string tooltip = ((Label)e.Item.FindControl("lbl")).ToolTip;
                            ((Label) e.Item.FindControl("lbl")).ToolTip = Resource.Solicitante + ": " + solicitante + "(" + tooltip + ")";
                        }
                    }
                    else
                    {
                        ((Panel)e.Item.FindControl("pnl")).BackColor = lblLibre.BackColor;
                        ((Label) e.Item.FindControl("lbl")).BackColor = lblLibre.BackColor;
                        ((Label) e.Item.FindControl("lbl")).ForeColor = lblLibre.BackColor;
                    }
                }
                else
                {
                    ((Panel)e.Item.FindControl("pnl")).BackColor = lblLibre.BackColor;
                    ((Label) e.Item.FindControl("lbl")).BackColor = lblLibre.BackColor;
                    ((Label) e.Item.FindControl("lbl")).ForeColor = lblLibre.BackColor;
                }
                
                ((Label) e.Item.FindControl("lbl")).Style.Add("horizontal-align", "center");

                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmousedown", "Principio('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseup", "Final('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseover", "marcarCelda('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");

                // Cell width follows slot length so an hour spans about the same width: 4×14 = 56
                // px for 15 minutes, 2×28 = 56 px for 30, 43 px for 45, and 60 px for any other
                // value. A right border closes each full hour: for 15 at every fourth cell, for 30
                // at every second, never for 45, and on every cell otherwise.
                int minutos = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

                switch (minutos)
                {
                    case 15:
                        ((Panel)e.Item.FindControl("pnl")).Width = Unit.Pixel(14);
                        ((Label)e.Item.FindControl("lbl")).Width = Unit.Pixel(14);
                        
                        // Example: ItemIndex 3 is the fourth cell, 00:45/01:00, whose right edge
                        // ends hour 0.
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 4 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black"); 
                        }
                        break;
                    case 30:
                        ((Panel)e.Item.FindControl("pnl")).Width = Unit.Pixel(28);
                        ((Label)e.Item.FindControl("lbl")).Width = Unit.Pixel(28);
                        
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 2 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black"); 
                        }
                        break;
                    case 45:
                        ((Panel)e.Item.FindControl("pnl")).Width = Unit.Pixel(43);
                        ((Label)e.Item.FindControl("lbl")).Width = Unit.Pixel(43);                        
                        break;
                    default:
                        ((Panel)e.Item.FindControl("pnl")).Width = Unit.Pixel(60);
                        ((Label)e.Item.FindControl("lbl")).Width = Unit.Pixel(60);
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
    /// Databind de la consulta de las salas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                //Cabecera de fechas seleccionadas
                case DataControlRowType.Header:
                    // The header gets 24 hour labels, "00:00" to "23:00", always stepping 60
                    // minutes whatever IntervaloMinutos is; only each slot's start text is kept.
                    DataTable horas = new DataTable("HORAS");
                    DataColumn column = new DataColumn("hora", System.Type.GetType("System.String"));
                    horas.Columns.Add(column);

                    TimeSpan horaInicio = new TimeSpan(0, 0, 0);                    
                    TimeSpan horaFin = new TimeSpan(23, 59, 0);
                    TimeSpan interval = new TimeSpan(0, 60, 0);
                    TimeSpan now = horaInicio;
                    while (now <= horaFin)
                    {                        
                        string txt = now.Hours.ToString("00") + ":" + now.Minutes.ToString("00");
                        now = now.Add(interval);                        
                        horas.Rows.Add(new object[] { txt });
                        now.Add(interval);
                    }

                    // Horas dispobibles  
                    DataList dtlHoras = (DataList)e.Row.FindControl("dtlHoras");
                    dtlHoras.DataSource = horas;
                    dtlHoras.DataBind();

                    break;
                //Fila con la inforrmación de las fechas seleccionadas para la cabecera
                case DataControlRowType.DataRow:
                    //Data Row
                    int rowIndex = e.Row.RowIndex;
                    Includes_Controles_RalsaraTexto txtSala = (Includes_Controles_RalsaraTexto)e.Row.FindControl("txtSala");

                    // The hour and minute arrive in separate controls and are merged into "HH:mm"
                    // text, for example "9" and "5" become "09:05". A non-empty hour with an empty
                    // or non-numeric minute makes Int32.Parse throw. This must happen before
                    // rptHora binds below, because rptHoras_ItemDataBound parses the merged text.
                    string sHoraIni = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text;
                    string sMinIni = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinIni")).Text;
                    if (sHoraIni != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = Int32.Parse(sHoraIni).ToString("00") + ":" + Int32.Parse(sMinIni).ToString("00"); 
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = string.Empty;
                    }

                    string sHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    string sMinFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinFin")).Text;
                    if (sHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = Int32.Parse(sHoraFin).ToString("00") + ":" + Int32.Parse(sMinFin).ToString("00");
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = string.Empty;
                    }
 
                    // Definicion de cada una de las celdas de la fila                    
                    DataTable dt = (DataTable)GetSessionObject("horas");
                    // Each row gets one cell per slot from the session "horas" table built by
                    // CargarDatosSalas; if that entry is missing, the list is bound to null.
                    DataList data = (DataList)e.Row.FindControl("rptHora");
                    data.DataSource = dt;
                    data.DataBind();


                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Evento que se produce al seleccionar una sala
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdSalas_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // ValidarDatos never returns false; on missing or inconsistent values it throws
            // BusinessException, which is caught below and shown with MostrarMensajeError, so the
            // popup stays open.
            if (this.ValidarDatos())
            {
                //Se recupera el se seleccionado, grdSalas
                string idSala = ((Includes_Controles_RalsaraTexto)this.grdSalas.SelectedRow.FindControl("txtIdSala")).Text;

                // An empty id skips the session update, but the script below still refreshes the
                // parent and closes the popup.
                if (idSala != string.Empty)
                {
                    // The booking is taken from the session entry RESERVA, updated in place and
                    // stored again.
                    RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                    // The room is loaded by id and its fields copied onto a new SALA, whose
                    // ID_EDIFICIO comes from the building combo rather than from the loaded room.
                    SALA sala = new SALA(Int32.Parse(idSala));
                    SALA s = new SALA();

                    s.ID_SALA = Int32.Parse(idSala);
                    s.ID_EDIFICIO = Int32.Parse(this.cboEdificio.SelectedValue);
                    s.DESC_SALA = sala.DESC_SALA;
                    s.CAPACIDAD = sala.CAPACIDAD;
                    s.EMAIL_RESPONSABLE = sala.EMAIL_RESPONSABLE;
                    s.IMAGEN = sala.IMAGEN;
                    s.OBSERVACIONES = sala.OBSERVACIONES;
                    s.PREFERENCIAS = sala.PREFERENCIAS;
                    s.REPETICION_DIAS = sala.REPETICION_DIAS;
                    s.REPETICION_VECES = sala.REPETICION_VECES;
                    s.EDIFICIO = sala.EDIFICIO;
                    s.BAJA = sala.BAJA;
                    s.RESERVA = sala.RESERVA;
                    s.RESERVA_REPETICION = sala.RESERVA_REPETICION;
                    s.RESERVABLE = sala.RESERVABLE;
                    s.RESERVABLE_FIN_DE_SEMANA = sala.RESERVABLE_FIN_DE_SEMANA;
                    s.SALA_TIPO_RECURSO = sala.SALA_TIPO_RECURSO;
                    s.TIPO_SALA = sala.TIPO_SALA;
                    s.UBICACION = sala.UBICACION;

                    reserva.SALA = s;

                    // Empty fields are stored as DateTime.MinValue or TimeSpan.MinValue, the
                    // markers RellenaCampos treats as unset.
                    if (this.dpFechaInicio.Fecha != null)
                    {
                        reserva.FECHA_INI = (DateTime)dpFechaInicio.Fecha;
                    }
                    else
                    {
                        reserva.FECHA_INI = DateTime.MinValue;
                    }
                   
                    if (this.txtHoraInicio.Hora != null)
                    {
                        reserva.HORA_INI = (TimeSpan)txtHoraInicio.Hora;
                    }
                    else
                    {
                        reserva.HORA_INI = TimeSpan.MinValue;
                    }

                    if (this.txtHoraFin.Hora != null)
                    {
                        reserva.HORA_FIN = (TimeSpan)txtHoraFin.Hora;
                    }
                    else
                    {
                        reserva.HORA_FIN = TimeSpan.MinValue;
                    }

                    SetSessionObject("RESERVA", reserva);
                }

                // The parent's Actualizar runs before the modal closes, with the same 1 ms
                // deferral as Salir.
                StringBuilder txtScript = new StringBuilder();
                txtScript.Append("\n<script language='javascript'>\n");
                txtScript.Append("function setMensaje() {");
                txtScript.Append("  window.parent.Actualizar();");
                txtScript.Append("  window.parent.$.modal.close();");
                txtScript.Append("}");
                txtScript.Append("window.setTimeout('setMensaje()', 1);\n");
                txtScript.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", txtScript.ToString(), false);
            }
        }
        catch (BusinessException ex)
        {
            // The message is the HTML list built by ValidarDatos.
            MostrarMensajeError(ex.Message);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Métodos Privados

    /// <summary>
    /// Método para mover la barra de scroll horizontal
    /// </summary>
    private void MoverBarraScroll()
    {
        // Scrolls the slot area to the current hour at 250 px per hour; for example, at 14:20 it
        // passes 3500 to the client function CalcularHorizontalScroll. Nothing is registered when
        // the grid has no rows.
        if (this.grdSalas.Rows.Count > 0)
        {
            TimeSpan hora_actual = DateTime.Now.TimeOfDay;
            int hora = hora_actual.Hours;
            int minutos = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            int widthCelda = 250; // Tamaño para cada celda de 60 minutos

            StringBuilder txtScript = new StringBuilder();
            txtScript.Append("\n<script language='javascript'>\n");
            txtScript.Append(" CalcularHorizontalScroll(" + (hora * widthCelda) + ");");
            txtScript.Append("</script>\n");
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", txtScript.ToString(), false);
        }
    }

    /// <summary>
    /// Validación de los datos obligatorios
    /// </summary>
    private bool ValidarDatos()
    {
        try
        {
            // Errors build one HTML list: the UL element opens at the first error and closes at
            // the end, with one LI item per problem. Example: no date and times 10:00 to 09:00
            // give a list with the Val_FechaInicio and Val_HoraInicioMayorHoraFin items.
            bool hasError = false;
            StringBuilder errorMsg = new StringBuilder();

            if (!this.dpFechaInicio.Fecha.HasValue)
            {
                if (!hasError)
                {
                    hasError = true;
                    errorMsg.Append("<UL>");
                }

                errorMsg.Append("<LI>" + Resources.Resource.Val_FechaInicio + "</LI>");
            }

            if (!this.txtHoraInicio.Hora.HasValue)
            {
                if (!hasError)
                {
                    hasError = true;
                    errorMsg.Append("<UL>");
                }

                errorMsg.Append("<LI>" + Resources.Resource.Val_HoraInicio + "</LI>");
            }

            if (!this.txtHoraFin.Hora.HasValue)
            {
                if (!hasError)
                {
                    hasError = true;
                    errorMsg.Append("<UL>");
                }

                errorMsg.Append("<LI>" + Resources.Resource.Val_HoraFin + "</LI>");
            }

            // The order check runs only when both times exist; an equal start and end passes.
            if (this.txtHoraInicio.Hora.HasValue && this.txtHoraFin.Hora.HasValue)
            {
                if (this.txtHoraInicio.Hora > this.txtHoraFin.Hora)
                {
                    if (!hasError)
                    {
                        hasError = true;
                        errorMsg.Append("<UL>");
                    }

                    errorMsg.Append("<LI>" + Resources.Resource.Val_HoraInicioMayorHoraFin + "</LI>");
                } 
            }

            if (hasError)
            {
                errorMsg.Append("</UL>");
            }

            if (hasError)
            {
                throw new BusinessException(errorMsg.ToString());
            }

            // Reached only when no check failed; failure is reported by the exception, never by a
            // false result.
            return true;
        }
        catch (BusinessException ex)
        {
            // Rethrown as a new BusinessException carrying the same message.
            throw new BusinessException(ex.Message);
        }
    }

    #endregion
}
