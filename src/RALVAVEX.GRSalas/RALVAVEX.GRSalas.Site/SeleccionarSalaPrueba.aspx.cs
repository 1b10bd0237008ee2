/*
 * Code-behind for a modal page where the user picks a room for the reservation kept in session
 * under "RESERVA". On first load it fills the country and building combos from session data,
 * restores the saved date and hours, builds a table of time slots (saved in session as "horas")
 * and binds a grid of rooms available in the chosen building on the chosen date. While each grid
 * row binds, its start and end times are formatted as "HH:mm" and a DataList of slots is bound,
 * with each slot colored red when it overlaps those times and green otherwise. Choosing a row
 * validates the date and hours, copies the room into the reservation, saves it back to session and
 * closes the modal through a script that calls the parent window.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Ralsara.ExceptionManagement;
using Resources;
using RALVAVEX.GRSalas.BC;
using System.Configuration;

public partial class SeleccionarSalaPrueba : PageBase
{
    #region Initialize

    /// <summary>
    /// se procesa el evento Page_Load.
    /// </summary>
    /// <param name="sender">El objeto que envía el evento.</param>
    /// <param name="e">Argumentos del evento.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        //se obtienen los métodos que deben ejecutarse en el código del servidor a partir de los parámetros de la URL.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        //comprobamos que sea la primera vez que se carga la página.
        if (!Page.IsPostBack)
        {
            // The reservation must already be in session, put there by the page that opens this
            // modal; without it there is nothing to edit and the modal is closed.
            RESERVA reserva = ( RESERVA ) GetSessionObject("RESERVA");

            //comprobamos que la reserva
            //que estamos modificando no es null
            if (reserva != null)
            {
                // Order matters: the country combo must be filled before RellenaCampos selects a
                // value in it, and CargarDatosSalas must save the "horas" table before CargarSalas
                // binds the grid, because each data row reads that table from session while it
                // binds.
                InicializarCampos();
                RellenaCampos();
                CargarDatosSalas();
                CargarSalas();
                // Any mouse-up on the form calls the client function vaciarVariableComienzo, which
                // pairs with the Principio/Final handlers set on each slot panel in
                // rptHoras_ItemDataBound.
                Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
            }
            else
            {
                // With no reservation in session, the page only registers the closing script
                // instead of loading its fields.
                Salir();
            }
        }
    }

    #endregion

    #region Common Functions

    /// <summary>
    /// Ejecuta el procedimiento según los parámetros de entrada.
    /// </summary>
    /// <param name="eventTarget">Procedimiento.</param>
    /// <param name="eventArg">Argumentos.</param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // A missing form field gives a null target; it is not equal to string.Empty, but the
        // switch matches no case, so nothing runs.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                // "CalcularSalas" is the same name as the client function tied to the date box's
                // onchange in InicializarCampos.
                case "CalcularSalas":
                    {
                        // Without a date there is no query to run, so the grid keeps its current
                        // rows.
                        if (dpFechaInicio.Fecha.HasValue)
                        {
                            CargarSalas();
                        }
                        break;
                    }
            }
        }
    }

    #endregion

    #region Eventos
    /// <summary>
    /// Evento Producido al pulsar el boton Salir
    /// </summary>
    /// <param name="sender">Parámetro de entrada.</param>
    /// <param name="e">Parámetro de entrada.</param>
    protected void Salir_Click(object sender, System.EventArgs e)
    {
        // Closes the modal without touching the reservation in session.
        Salir();
    }

    #endregion

    #region Funciones

    /// <summary>
    /// Sale de la ventana del modal al pulsar salir
    /// </summary>
    private void Salir()
    {
        try
        {
            // The script defines setMensaje, which calls the parent window's ActualizarDatos and
            // then closes the jQuery modal that hosts this page.
            StringBuilder script = new StringBuilder();

            //Cierra la Ventana Modal
            script.Append("\n<script language='javascript'>\n");
            script.Append("function setMensaje() {");
            script.Append("  window.parent.ActualizarDatos();");
            script.Append("  window.parent.$.modal.close();");
            script.Append("}");
            // The 1 ms timeout lets the current page finish loading before the parent's functions
            // run and the frame is closed.
            script.Append("window.setTimeout('setMensaje()', 1);\n");
            script.Append("</script>\n");

            //Registro del javascript
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", script.ToString(), false);
        }
        catch (Exception ex)
        {
            // Rethrowing keeps only the message; the type and stack trace of the first exception
            // are not passed on.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Obtiene la reserva que se esta 
    /// modificando, almacenada en la variable de sesion 
    /// </summary>
    private void GuardarDatos()
    {
        try
        {
            // Reads the reservation from session but does nothing with it.
            RESERVA ultimaReserva = ( RESERVA ) GetSessionObject("RESERVA");            
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Inicializa los campos del formulario.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // The page title and the toolbar title use the same resource text.
            this.Page.Title = Resources.Resource.SeleccionarSala;
            ToolbarEdicion.Titulo = Resources.Resource.SeleccionarSala;

            #region Pais
            //Se recogen los tipos
            DatoPais[] datos = ( DatoPais[] ) GetSessionObject("PAISES_SESION");

            //Si datos es distinto de null, se cargan en cboPais
            if (datos != null)
            {
                //Se introducen los tipos en la variable cboPais
                cboPais.Items.Clear();
                cboPais.DataSource = datos;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();

                // The prompt item at index 0 has an empty value; RellenaEdificios and CargarSalas
                // take an empty value to mean "nothing chosen".
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            #endregion

            #region Fecha
            // Any change of the date in the date picker's text box calls the client function
            // CalcularSalas.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas();");
            #endregion
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rellena los campos del formulario si se esta actualizando la reserva.
    /// </summary>
    private void RellenaCampos()
    {
        try
        {
            // Reads the reservation again; Page_Load has already checked it, but this method also
            // handles a null reservation by closing the modal.
            RESERVA ultimaReserva = ( RESERVA ) GetSessionObject("RESERVA");

            if (ultimaReserva != null)
            {
                // Expects "idPais" and "idEdificio" in session; the country must be selected first
                // because RellenaEdificios fills the building list for that country, and the
                // building can only be selected after that.
                cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();

                // The ids are removed once used, so later loads of the page do not take old values
                // from session.
                Session.Remove("idPais");
                Session.Remove("idEdificio");

                // Rebinds the grid now that the building is selected; the date is set just after,
                // and Page_Load calls CargarSalas again once the date is in place.
                CargarSalas();

                // DateTime.MinValue and TimeSpan.MinValue mean "not set";
                // grdSalas_SelectedIndexChanged writes those values when a field is empty, so only
                // real values are copied back into the controls.
                if (ultimaReserva.FECHA_INI > DateTime.MinValue)
                {
                    dpFechaInicio.Fecha = ultimaReserva.FECHA_INI.Date;
                }
                if (ultimaReserva.HORA_INI > TimeSpan.MinValue)
                {
                    txtHoraInicio.Hora = ultimaReserva.HORA_INI;
                }
                if (ultimaReserva.HORA_FIN > TimeSpan.MinValue)
                {
                    txtHoraFin.Hora = ultimaReserva.HORA_FIN;
                }
            }
            else
            {
                Salir();
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }    

    /// <summary>
    /// Evento producido al seleccionar el país
    /// </summary>
    /// <param name="sender">Evento que lo produce.</param>
    /// <param name="e">Parámetros del evento.</param>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the country reloads the buildings, which resets the building to the prompt item
        // and empties the grid.
        RellenaEdificios(cboPais.SelectedValue);
    }

    /// <summary>
    /// Rellena los datos de los edificios en base
    /// a los datos introducidos.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {            
            // The list is cleared first so that both branches leave only the new items.
            cboEdificio.Items.Clear();

            if (idPais != string.Empty)
            {
                cboEdificio.Items.Clear();
                // idPais must be a numeric id, since int.Parse throws on any other text; the
                // buildings are bound with ID_EDIFICIO as value and DESC_EDIFICIO as text.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios(string.Empty, false, int.Parse(idPais), null);
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();

                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }            

            // After a rebind the selected building is the empty prompt item, so this call empties
            // the grid unless the caller selects a building and loads the rooms again, as
            // RellenaCampos does.
            CargarSalas();                      
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebinds the grid of available rooms for the newly selected building and the current date.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            CargarSalas();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Binding a null data source leaves the grid with no rows.
    /// </summary>
    private void VaciarSalas()
    {
        grdSalas.DataSource = null;
        grdSalas.DataBind();
    }

    /// <summary>
    /// Builds the slot table used by every grid row, with one string row "HH:mm/HH:mm" per interval
    /// of "IntervaloMinutos" minutes from the app settings, starting at 00:00.
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
            int IntervaloMinutos = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            DataTable dtHoras = new DataTable("HORAS");
            DataColumn dc = new DataColumn("hora", Type.GetType("System.String"));
            dtHoras.Columns.Add(dc);
            TimeSpan time = new TimeSpan(0, 0, 0);
            TimeSpan ultimaHora = new TimeSpan(23, 59, 0);
            TimeSpan incremento = new TimeSpan(0, IntervaloMinutos, 0);
            string strTime;
            // Example with 30 minutes: the rows go "00:00/00:30" up to "23:30/00:00", 48 in all;
            // adding the last interval gives 24:00, whose Hours part is 0, so the end is written
            // "00:00", and 24:00 is past 23:59, which stops the loop. With 45 minutes the last row
            // is "23:15/00:00", giving 32 rows.
            while (time <= ultimaHora)
            {
                strTime = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00");
                time = time.Add(incremento);
                strTime += "/" + time.Hours.ToString("00") + ":" + time.Minutes.ToString("00");
                dtHoras.Rows.Add(new object[] { strTime });
                // The line that moves the loop forward is the assignment two lines above.
                time.Add(incremento);
            }

            // Saved in session so that grdSalas_RowDataBound can bind every row's slot list to
            // this same table.
            SetSessionObject("horas", dtHoras);
            StringBuilder script = new StringBuilder();
            script.Append("\n<script language='javascript'>\n");
            // Tells the client script how many slot cells each row has, for example 48 with a
            // 30-minute interval.
            script.Append(" numCeldas = " + dtHoras.Rows.Count + " ;");
            script.Append("</script>\n");
            //Registro del javascript
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", script.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Shows rooms only when both a building and a date are chosen; in every other case salas stays
    /// null and the grid is emptied.
    /// </summary>
    private void CargarSalas()
    {
        try
        {
            IQueryable salas = null;

            if (cboEdificio.SelectedValue != string.Empty)
            {                
                if(dpFechaInicio.Fecha.HasValue)
                {
                    int idEdificio = int.Parse(cboEdificio.SelectedValue);
                    DateTime fecha = dpFechaInicio.Fecha.Value;
                    // The business layer returns the rooms of the building that are available on
                    // that date.
                    salas = SALA.ListarSalasDisponibles(idEdificio, fecha);
                }                
            }

            grdSalas.DataSource = salas;
            grdSalas.DataBind();

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Fills the header and each data row of the rooms grid.
    /// </summary>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                // The header always shows hourly labels, so it uses a fixed step of 60 minutes,
                // not the configured interval: 24 labels from "00:00" to "23:00", each only the
                // start of the hour.
                case DataControlRowType.Header:

                    DataTable dtHoras = new DataTable("HORAS");
                    DataColumn dc = new DataColumn("hora", Type.GetType("System.String"));
                    dtHoras.Columns.Add(dc);
                    TimeSpan time = new TimeSpan(0, 0, 0);
                    TimeSpan ultimaHora = new TimeSpan(23, 59, 0);
                    TimeSpan incremento = new TimeSpan(0, 60, 0);

                    string strTime;

                    while (time <= ultimaHora)
                    {
                        strTime = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00");
                        time = time.Add(incremento);
                        dtHoras.Rows.Add(new object[] { strTime });
                        time.Add(incremento);
                    }

                    DataList dtlHoras = ( DataList ) e.Row.FindControl("dtlHoras");

                    dtlHoras.DataSource = dtHoras;
                    dtlHoras.DataBind();

                    break;
                // Data rows receive the hour and the minute of their start and end as separate
                // numbers and join them as "HH:mm"; for example hour "9" and minute "5" give
                // "09:05".
                case DataControlRowType.DataRow:
                    string idFila = e.Row.RowIndex.ToString();
                    Includes_Controles_RalsaraTexto txtSala = ( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtSala");

                    string horaIni = (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraIni")).Text;
                    string minIni = (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtMinIni")).Text;

                    // An empty hour means the row has no time to show; the text is then left
                    // empty, and rptHoras_ItemDataBound colors every slot of that row green.
                    if (horaIni != string.Empty)
                    {
                        (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraIni")).Text = int.Parse(horaIni).ToString("00") + ":" + int.Parse(minIni).ToString("00");
                    }
                    else
                    {
                        (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraIni")).Text = string.Empty;
                    }

                    // The end time is handled like the start time, and the two minute boxes must
                    // hold numbers whenever their hour boxes are not empty.
                    string horaFin = (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraFin")).Text;
                    string minFin = (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtMinFin")).Text;

                    if (horaFin != string.Empty)
                    {
                        (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraFin")).Text = int.Parse(horaFin).ToString("00") + ":" + int.Parse(minFin).ToString("00");
                    }
                    else
                    {
                        (( Includes_Controles_RalsaraTexto ) e.Row.FindControl("txtHoraFin")).Text = string.Empty;
                    }

                    // Recogemos la tabla de horas
                    DataTable horas = ( DataTable ) GetSessionObject("horas");
                    // Ponemos el enlace entre la tabla y el datalist
                    (( DataList ) e.Row.FindControl("rptHora")).DataSource = horas;
                    (( DataList ) e.Row.FindControl("rptHora")).DataBind();                    
                    // The slot list is bound only after both times have been rewritten, so when
                    // each slot item binds it reads the times already in "HH:mm" form.
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Runs when a room row is selected: validates the form, saves the room, date and hours in the
    /// reservation, and closes the modal.
    /// </summary>
    protected void grdSalas_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // ValidarDatos returns true or throws a BusinessException, which the catch below shows
            // to the user as an error message, leaving the modal open.
            if (ValidarDatos())
            {
                // The room id is read from a hidden text control in the selected row.
                string idSala = (( Includes_Controles_RalsaraTexto ) grdSalas.SelectedRow.FindControl("txtIdSala")).Text;

                if (idSala != string.Empty)
                {
                    RESERVA reserva = ( RESERVA ) GetSessionObject("RESERVA");
                    //Actualizamos la sala con el valor introducido
                    SALA sala2 = new SALA(int.Parse(idSala));

                    // A new SALA is filled field by field from the one loaded by id; the building
                    // id is taken from the combo, not from the loaded room.
                    SALA sala = new SALA();

                    sala.ID_SALA = int.Parse(idSala);
                    sala.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
                    sala.DESC_SALA = sala2.DESC_SALA;
                    sala.CAPACIDAD = sala2.CAPACIDAD;
                    sala.EMAIL_RESPONSABLE = sala2.EMAIL_RESPONSABLE;
                    sala.IMAGEN = sala2.IMAGEN;
                    sala.OBSERVACIONES = sala2.OBSERVACIONES;
                    sala.PREFERENCIAS = sala2.PREFERENCIAS;
                    sala.REPETICION_DIAS = sala2.REPETICION_DIAS;
                    sala.REPETICION_VECES = sala2.REPETICION_VECES;
                    sala.EDIFICIO = sala2.EDIFICIO;
                    sala.BAJA = sala2.BAJA;
                    sala.RESERVA = sala2.RESERVA;
                    sala.RESERVA_REPETICION = sala2.RESERVA_REPETICION;
                    sala.RESERVABLE = sala2.RESERVABLE;
                    sala.RESERVABLE_FIN_DE_SEMANA = sala2.RESERVABLE_FIN_DE_SEMANA;
                    sala.SALA_TIPO_RECURSO = sala2.SALA_TIPO_RECURSO;
                    sala.TIPO_SALA = sala2.TIPO_SALA;
                    sala.UBICACION = sala2.UBICACION;

                    // Guardamos la sala en la reserva
                    reserva.SALA = sala;
                    // The MinValue values written below are the "not set" marks that RellenaCampos
                    // checks when the page is opened again.
                    if (dpFechaInicio.Fecha.HasValue)
                    {
                        reserva.FECHA_INI = dpFechaInicio.Fecha.Value;
                    }
                    else
                    {
                        reserva.FECHA_INI = DateTime.MinValue;
                    }
                    if (txtHoraInicio.Hora.HasValue)
                    {
                        reserva.HORA_INI = txtHoraInicio.Hora.Value;
                    }
                    else
                    {
                        reserva.HORA_INI = TimeSpan.MinValue;
                    }
                    if (txtHoraFin.Hora.HasValue)
                    {
                        reserva.HORA_FIN = txtHoraFin.Hora.Value;
                    }
                    else
                    {
                        reserva.HORA_FIN = TimeSpan.MinValue;
                    }
                    // The changed reservation is written back to session for the parent page to
                    // read.
                    SetSessionObject("RESERVA", reserva);
                }                                


                // When the row has no room id, nothing is saved, but the modal is still closed.
                StringBuilder script = new StringBuilder();

                //Cierra la Ventana Modal
                script.Append("\n<script language='javascript'>\n");
                script.Append("function setMensaje() {");
                // Unlike Salir, this script calls the parent's Actualizar, not ActualizarDatos.
                script.Append("  window.parent.Actualizar();");
                script.Append("  window.parent.$.modal.close();");
                script.Append("}");
                script.Append("window.setTimeout('setMensaje()', 1);\n");
                script.Append("</script>\n");

                //Registro del javascript
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", script.ToString(), false);                
            }
        }
        catch (BusinessException ex1)
        {
            MostrarMensajeError(ex1.Message);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Registers a script that moves the horizontal scroll of the grid to the current hour when
    /// rooms are shown.
    /// </summary>
    private void MoverBarraScroll()
    {
        if (grdSalas.Rows.Count > 0)
        {
            TimeSpan tiempo = DateTime.Now.TimeOfDay;
            int horaActual = tiempo.Hours;
            int IntervaloMinutos = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            int widthCelda = 250;

            StringBuilder script = new StringBuilder();

            script.Append("\n<script language='javascript'>\n");
            // Each hour is taken as 250 pixels wide, so at 14:xx the position passed is 14 × 250 =
            // 3500.
            script.Append(" CalcularHorizontalScroll(" + (horaActual * widthCelda) + ");");
            script.Append("</script>\n");

            //Registro del javascript
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "_Cerrar", script.ToString(), false);
        }
    }
    /// <summary>
    /// Checks that the date and both hours are filled in and that the start is not later than the
    /// end, building one HTML list with a line for each rule that fails.
    /// </summary>
    private bool ValidarDatos()
    {
        try
        {
            bool error = false;
            StringBuilder strError = new StringBuilder();

            if (dpFechaInicio.Fecha == null)
            {
                // The "<UL>" tag is added only before the first error, and "</UL>" is added once
                // at the end when there is any error.
                if (!error)
                {
                    error = true;
                    strError.Append("<UL>");
                }

                strError.Append("<LI>" + Resource.Val_FechaInicio + "</LI>");
            }
            if (txtHoraInicio.Hora == null)
            {
                if (!error)
                {
                    error = true;
                    strError.Append("<UL>");
                }

                strError.Append("<LI>" + Resource.Val_HoraInicio + "</LI>");
            }

            if (txtHoraFin.Hora == null)
            {
                if (!error)
                {
                    error = true;
                    strError.Append("<UL>");
                }

                strError.Append("<LI>" + Resource.Val_HoraFin + "</LI>");
            }

            if (txtHoraInicio.Hora != null)
            {
                if (txtHoraFin.Hora != null)
                {
                    // Equal start and end hours are accepted; only a start later than the end is
                    // an error.
                    if (txtHoraInicio.Hora > txtHoraFin.Hora)
                    {
                        if (!error)
                        {
                            error = true;
                            strError.Append("<UL>");
                        }

                        strError.Append("<LI>" + Resource.Val_HoraInicioMayorHoraFin + "</LI>");
                    }
                }
            }
            if (error)
            {
                strError.Append("</UL>");
            }

            if (error)
            {
                // Errors are never reported with a false return; the caller gets a
                // BusinessException whose message is the HTML list.
                throw new BusinessException(strError.ToString());
            }
            else
            {
                return true;
            }
        }
        catch (BusinessException ex1)
        {
            throw new BusinessException(ex1.Message);
        }
    }
    /// <summary>
    /// Styles one slot of a row's slot list: red when it overlaps the row's start and end times,
    /// green otherwise, with a width and hour borders that depend on the configured interval.
    /// </summary>
    protected void rptHoras_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        try
        {
            //Red,Green
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // The slot list's BindingContainer is the grid row, whose time boxes
                // grdSalas_RowDataBound has already rewritten as "HH:mm", so TimeSpan.Parse can
                // read them.
                string horaIni = (( Includes_Controles_RalsaraTexto ) e.Item.Parent.BindingContainer.FindControl("txtHoraIni")).Text;
                string horaFin = (( Includes_Controles_RalsaraTexto ) e.Item.Parent.BindingContainer.FindControl("txtHoraFin")).Text;

                Label hora = ( Label ) e.Item.FindControl("lblHora");
                // The slot label still holds its "start/end" text for the overlap check, but it is
                // not shown.
                hora.Style.Add("display", "none");

                string horas = hora.Text;

                // If either time or the slot text is empty, the slot is colored green.
                if (horaIni != string.Empty && horaFin != string.Empty && horas != string.Empty)
                {
                    TimeSpan hi = TimeSpan.Parse(horaIni);
                    TimeSpan hf = TimeSpan.Parse(horaFin);
                    // The slot text is split on "/" into its start and end, for example
                    // "10:00/10:30".
                    TimeSpan ih = TimeSpan.Parse(horas.Split('/').ElementAt(0).ToString());
                    TimeSpan fh = TimeSpan.Parse(horas.Split('/').ElementAt(1).ToString());

                    // La franja se solapa con la reserva (la última franja acaba a las 00:00 del día siguiente)
                    if (ih < hf && (fh > hi || fh == TimeSpan.Zero))
                    {
                        (( Panel ) e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Red;
                        (( Label ) e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Red;
                        (( Label ) e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Red;

                    }
                    else
                    {
                        (( Panel ) e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Green;
                        (( Label ) e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Green;
                        (( Label ) e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Green;
                    }
                }
                else
                {
                    (( Panel ) e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Green;
                    (( Label ) e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Green;
                    (( Label ) e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Green;
                }

                (( Label ) e.Item.FindControl("lbl")).Style.Add("horizontal-align", "center");

                (( Panel ) e.Item.FindControl("pnl")).Attributes.Add("onmousedown", "Principio('" + (( Panel ) e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                (( Panel ) e.Item.FindControl("pnl")).Attributes.Add("onmouseup", "Final('" + (( Panel ) e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                (( Panel ) e.Item.FindControl("pnl")).Attributes.Add("onmouseover", "marcarCelda('" + (( Panel ) e.Item.FindControl("pnl")).ClientID.ToString() + "');");

                // Widths follow the interval so that one hour takes about the same space: four
                // 14-pixel cells for 15 minutes, two 28-pixel cells for 30, one 60-pixel cell for
                // 60 or any other value.
                int IntervaloMinutos = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
                switch (IntervaloMinutos)
                {
                    case 15:
                        (( Panel ) e.Item.FindControl("pnl")).Width = 14;
                        (( Label ) e.Item.FindControl("lbl")).Width = 14;

                        // For 15 minutes the border is drawn after every fourth cell (indexes 3,
                        // 7, 11 and so on), which closes each hour; the ItemIndex > 0 test skips
                        // the first cell.
                        if (e.Item.ItemIndex > 0)
                        {
                            if ((e.Item.ItemIndex + 1) % 4 == 0)
                            {
                                (( Panel ) e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                            }
                        }
                        break;
                    case 30:
                        (( Panel ) e.Item.FindControl("pnl")).Width = 28;
                        (( Label ) e.Item.FindControl("lbl")).Width = 28;

                        if (e.Item.ItemIndex > 0)
                        {
                            // For 30 minutes the border is drawn after every second cell (indexes
                            // 1, 3, 5 and so on).
                            if ((e.Item.ItemIndex + 1) % 2 == 0)
                            {
                                (( Panel ) e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                            }
                        }
                        break;
                    // A 45-minute interval does not split hours evenly, so no hour borders are
                    // drawn.
                    case 45:
                        (( Panel ) e.Item.FindControl("pnl")).Width = 43;
                        (( Label ) e.Item.FindControl("lbl")).Width = 43;
                        break;
                    // In the default case each cell is a whole hour, so every cell gets a right
                    // border.
                    default:
                        (( Panel ) e.Item.FindControl("pnl")).Width = 60;
                        (( Label ) e.Item.FindControl("lbl")).Width = 60;
                        (( Panel ) e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        break;
                }

            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    #endregion

}
