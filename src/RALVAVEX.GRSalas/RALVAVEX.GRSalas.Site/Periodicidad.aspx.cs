/*
 * Edits the recurrence of a room reservation kept in session under "RESERVA". The recurrence can
 * be daily, weekly on chosen weekdays, or monthly on either a day of the month or an nth weekday,
 * and the page shows the resulting first and last dates. On the first request the controls are
 * filled from the stored reservation and wired to client change handlers. Later requests arrive as
 * normal control events or as a custom target in __EVENTTARGET_FNC, which ExecuteEvent dispatches.
 * CalculaDatos recomputes the dates from the controls, handing the weekly case to CalculaDia and
 * the nth-weekday case to CalculaDiaMensual; when asked to store them, it turns each date into a
 * RESERVA_REPETICION through AgregarRepeticion. Saving copies the controls into the reservation
 * through ActualizaObjDatos, validates it, and registers a startup script that closes the parent's
 * modal dialog.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALVAVEX.GRSalas.BC;
using System.Text;
using System.Data.Linq;
using Resources;
using System.Threading;
using System.Globalization;
using System.Web.SessionState;

public partial class Periodicidad : PageBase, IRequiresSessionState
{
    /// <summary>
    /// Date pattern for the client date picker; InicializarCampos replaces this initial value on
    /// the first request with either a month-first or a day-first pattern.
    /// </summary>
    private string formatoFechaDTPicker = "dd/MM/yyyy";

    #region Eventos

    /// <summary>
    /// Page_Load runs before postback control events such as Guardar_Click, so a custom event
    /// dispatched here is handled before them, and it is handled on every request, not only on
    /// postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Se carga el culture info y El UICulture en cada llamada
        Resources.Resource.Culture = new System.Globalization.CultureInfo(Session["IDIOMA"].ToString());
        // Request returns null for a field that was not posted, as on the first GET, and
        // ExecuteEvent then dispatches nothing.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
        // Filling the controls from the session reservation only on the first request keeps later
        // postbacks from replacing what the user has typed.
        if (!this.Page.IsPostBack)
        {
            InicializarCampos();
            BuscarDatos();

            // The start date picker calls only CalcularDatos, while the numeric fields, combos and
            // day checkboxes first call ValorDefecto on themselves; either way, every edit
            // refreshes the computed dates on the client.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularDatos();");
            txtIntervaloDias.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloSemanas.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtInteravaloMeses.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtNumeroRepeticiones.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");

            txtDiaMes.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloMesesElDia.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");

            cboOrdenMes.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            cboDiasSemana.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");

            chkDomingo.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkLunes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMartes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMiercoles.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkJueves.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkViernes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkSabado.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
        }
    }

    /// <summary>
    /// Sets the thread culture and UI culture from the session language, picks the picker pattern
    /// from that culture's short date pattern, and hides the toolbar's reservation buttons. The
    /// thread cultures are set only here, so only on the first request.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());

            formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();

            // Month-first short patterns map to "mm/dd/yyyy" and every other pattern to
            // "dd/mm/yyyy"; for example en-US (M/d/yyyy) gets the month-first form, while es-ES
            // (dd/MM/yyyy) falls to the default.
            switch (formatoFecha)
            {
                case "M/d/yyyy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                default:
                    this.formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }
            // Ocultamos los botones de Reservar
            ToolbarEdicion.LinkReservar.Visible = false;
            ToolbarEdicion.BotonReservar.Visible = false;

        }
        catch (Exception ex)
        {
            // Rethrowing as a new Exception keeps only the message; the original exception type
            // and stack trace are not carried on.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Dispatches the custom client events. calcularDatos recomputes the dates without storing
    /// repetitions. GuardarSalir copies the controls into the session reservation, validates it and
    /// closes the dialog when it is valid. Unlike GrabaDatos, GuardarSalir does not run the weekend
    /// check, so it serves as the path after that warning has been accepted.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        try
        {
            // Null and empty targets are both skipped, and an unrecognised target falls to the
            // default case and does nothing.
            if (eventTarget != String.Empty && eventTarget != null)
            {
                switch (eventTarget)
                {
                    case "calcularDatos":
                        CalculaDatos(false);
                        break;
                    case "GuardarSalir":
                            RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                            // ActualizaObjDatos also rebuilds the repetition list with storing
                            // enabled, so Validar sees dates built from the current controls.
                            ActualizaObjDatos(objReserva);
                            if (objReserva.Validar(false))
                            {
                                // Passing true makes the closing script ask the parent window to
                                // refresh its data before the dialog closes.
                                Salir(true);
                            }
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            // Business rule failures are shown to the user through MostrarMensajeError instead of
            // propagating.
            this.MostrarMensajeError(ex.Message, "605", "405");
        }
        catch (Exception ex)
        {
            // A BusinessException raised inside ActualizaObjDatos or CalculaDatos has already been
            // rewrapped as a plain Exception by their own handlers, so it lands here rather than
            // in the catch above.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Copies the session reservation into the controls and leaves them untouched when there is no
    /// session object. Hours and dates still at their MinValue count as not set and are skipped,
    /// and a null repetition count shows as 1.
    /// </summary>
    private void BuscarDatos()
    {
        RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");

        if (objReserva != null)
        {
            if (objReserva.HORA_INI > TimeSpan.MinValue)
                txtHoraInicio.Hora = objReserva.HORA_INI;
            if (objReserva.HORA_FIN > TimeSpan.MinValue)
                txtHoraFin.Hora = objReserva.HORA_FIN;

            // The end date is shown as text in the thread culture's short format, and
            // ActualizaObjDatos later parses that same text back.
            if (objReserva.FECHA_FIN > DateTime.MinValue)
                txtFechaFin.Text = objReserva.FECHA_FIN.ToShortDateString();

            if (objReserva.FECHA_INI > DateTime.MinValue)
                dpFechaInicio.Fecha = objReserva.FECHA_INI.Date;

            if (objReserva.REPETICIONES != null)
                txtNumeroRepeticiones.Numero = int.Parse(objReserva.REPETICIONES.Value.ToString());
            else
                txtNumeroRepeticiones.Numero = 1;

            if (objReserva.TIPO_FRECUENCIA != null)
            {
                cboFrecuencia.SelectedValue = objReserva.TIPO_FRECUENCIA.Value.ToString();
                // The panel for the stored frequency is made visible before its fields are filled.
                CargarCamposFrecuencia();
                // Each frequency fills its own fields and resets the fields of the other modes to
                // 1 or unchecked, so switching frequency later starts from those defaults.
                switch (cboFrecuencia.SelectedValue.ToUpper())
                {
                    case "D":
                        if (objReserva.INTERVALO != null)
                            txtIntervaloDias.Numero = objReserva.INTERVALO.Value;
                        else
                            txtIntervaloDias.Numero = 1;
                        chkDomingo.Checked = false;
                        chkJueves.Checked = false;
                        chkLunes.Checked = false;
                        chkMartes.Checked = false;
                        chkMiercoles.Checked = false;
                        chkSabado.Checked = false;
                        chkViernes.Checked = false;
                        txtDiaMes.Numero = 1;
                        break;
                    // A null weekday flag leaves that checkbox as it was instead of clearing it.
                    case "S":
                        if (objReserva.INTERVALO != null)
                            txtIntervaloSemanas.Numero = objReserva.INTERVALO.Value;
                        else
                            txtIntervaloSemanas.Numero = 1;

                        if (objReserva.DIAS_SEMANA_SU != null)
                            chkDomingo.Checked = objReserva.DIAS_SEMANA_SU.Value;
                        if (objReserva.DIAS_SEMANA_TH != null)
                            chkJueves.Checked = objReserva.DIAS_SEMANA_TH.Value;
                        if (objReserva.DIAS_SEMANA_MO != null)
                            chkLunes.Checked = objReserva.DIAS_SEMANA_MO.Value;
                        if (objReserva.DIAS_SEMANA_TU != null)
                            chkMartes.Checked = objReserva.DIAS_SEMANA_TU.Value;
                        if (objReserva.DIAS_SEMANA_WE != null)
                            chkMiercoles.Checked = objReserva.DIAS_SEMANA_WE.Value;
                        if (objReserva.DIAS_SEMANA_SA != null)
                            chkSabado.Checked = objReserva.DIAS_SEMANA_SA.Value;
                        if (objReserva.DIAS_SEMANA_FR != null)
                            chkViernes.Checked = objReserva.DIAS_SEMANA_FR.Value;
                        txtDiaMes.Numero = 1;
                        break;
                    case "M":
                        // A stored ORDEN_MES selects the nth-weekday option; otherwise the
                        // reservation is read as day-of-month. The shared INTERVALO goes to the
                        // interval box of the chosen option, and the other box gets 1.
                        if (objReserva.ORDEN_MES != null)
                        {
                            rdbMensualOpcion2.Checked = true;
                            rdbMensualOpcion1.Checked = false;

                            if (objReserva.INTERVALO != null)
                                txtInteravaloMeses.Numero = objReserva.INTERVALO.Value;
                            else
                                txtInteravaloMeses.Numero = 1;
                            txtIntervaloMesesElDia.Numero = 1;

                            if (objReserva.ORDEN_MES != null)
                                cboOrdenMes.SelectedValue = objReserva.ORDEN_MES.Value.ToString();
                        }
                        else
                        {
                            rdbMensualOpcion2.Checked = false;
                            rdbMensualOpcion1.Checked = true;
                            if (objReserva.DIA_MES != null)
                                txtDiaMes.Numero = objReserva.DIA_MES.Value;
                            if (objReserva.INTERVALO != null)
                                txtIntervaloMesesElDia.Numero = objReserva.INTERVALO.Value;
                            else
                                txtIntervaloMesesElDia.Numero = 1;
                            txtInteravaloMeses.Numero = 1;
                        }
                        chkDomingo.Checked = false;
                        chkJueves.Checked = false;
                        chkLunes.Checked = false;
                        chkMartes.Checked = false;
                        chkMiercoles.Checked = false;
                        chkSabado.Checked = false;
                        chkViernes.Checked = false;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the occurrence dates for the selected frequency from the controls, writes the
    /// last one to txtFechaFin, and may move the start picker onto the first real occurrence. With
    /// guardarRepeticiones false only the displayed dates change. With true, each date is also
    /// appended to the session reservation through AgregarRepeticion, whose numbering restarts from
    /// the emptied list. Nothing is computed without a start date.
    /// </summary>
    private void CalculaDatos(Boolean guardarRepeticiones)
    {
        try
        {
            RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
            // Limpiamos la lista de Repeticiones, para añadir los nuevos días
            objReserva.RESERVA_REPETICION = null;
            DateTime? fechaSeleccionada = dpFechaInicio.Fecha;
            if (fechaSeleccionada != null)
            {
                DateTime fechaInicio = fechaSeleccionada.Value;
                int intervalo = 1;
                int numeroRepeticiones = 1;
                

                // numeroRepeticiones keeps its default of 1 in the weekly branch, because
                // CalculaDia reads its own count from the controls.
                switch (cboFrecuencia.SelectedValue.ToLower())
                {
                    case "d":
                        // Daily mode: occurrences fall on the start, start+intervalo,
                        // start+2·intervalo and so on. With a start on 3 March, intervalo 2 and 4
                        // repetitions, they fall on 3, 5, 7 and 9 March.
                        intervalo = int.Parse(txtIntervaloDias.Numero.Value.ToString());
                        numeroRepeticiones = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
                        DateTime fechaInicioInter = fechaSeleccionada.Value;

                        for (int i = 0; i < numeroRepeticiones; i++)
                        {
                            if(i==0)
                            {
                                fechaSeleccionada = fechaInicioInter;
                            }
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaInicioInter);

                            fechaInicioInter = fechaInicioInter.AddDays(intervalo);
                        }
                        // Both branches give the same end date when there is a single repetition;
                        // otherwise the end is start + intervalo × (repetitions − 1), so 3 + 2 × 3
                        // gives 9 March in the example above.
                        if (numeroRepeticiones == 1 && intervalo == 1)
                            txtFechaFin.Text = fechaSeleccionada.Value.ToShortDateString();
                        else
                            txtFechaFin.Text = fechaSeleccionada.Value.AddDays(intervalo * (numeroRepeticiones - 1)).ToShortDateString();

                        // In daily mode the start field is rewritten with the start date itself;
                        // the padded Month and Day strings parse back to the same numbers, so
                        // Fecha gets the date without its time part.
                        dpFechaInicio.TextBoxResultado.Text = fechaSeleccionada.Value.ToShortDateString();
                        dpFechaInicio.Fecha = new DateTime(fechaSeleccionada.Value.Year, int.Parse(fechaSeleccionada.Value.Month.ToString("00")), int.Parse(fechaSeleccionada.Value.Day.ToString("00")));

                        break;
                    case "s":
                        if (numeroRepeticiones <= 0)
                            txtFechaFin.Text = fechaSeleccionada.Value.ToShortDateString();
                        else
                        {
                            // The checkboxes are passed rotated so that the first argument is the
                            // start date's weekday and the k-th one lies k−1 days after it. A
                            // Wednesday start passes Wednesday through Tuesday, with Monday sixth,
                            // five days after the start.
                            switch (fechaSeleccionada.Value.DayOfWeek)
                            {
                                case DayOfWeek.Monday:
                                    CalculaDia(chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Tuesday:
                                    CalculaDia(chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Wednesday:
                                    CalculaDia(chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Thursday:
                                    CalculaDia(chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Friday:
                                    CalculaDia(chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Saturday:
                                    CalculaDia(chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Sunday:
                                    CalculaDia(chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, guardarRepeticiones);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "m":
                        // Day-of-month option: one occurrence every intervaloMes months on day
                        // diaMes, clamped to the month's length. Nothing is recalculated unless
                        // both the day field and the interval field hold a value.
                        if (rdbMensualOpcion1.Checked)
                        {
                            if (txtDiaMes.Numero != null && txtIntervaloMesesElDia.Numero !=null)
                            {
                                int diaMes = int.Parse(txtDiaMes.Numero.Value.ToString());
                                int intervaloMes = int.Parse(txtIntervaloMesesElDia.Numero.Value.ToString());
                                numeroRepeticiones = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
                                // dia is the start's day of the month, and it decides whether the
                                // first occurrence can stay in the start month.
                                int dia = fechaSeleccionada.Value.Day;
                                // En los meses más cortos que el día elegido, el último día del mes
                                DateTime fechaAnterior = new DateTime(fechaInicio.Year, fechaInicio.Month, Math.Min(diaMes, DateTime.DaysInMonth(fechaInicio.Year, fechaInicio.Month)));

                                // diaMayor is false only during the first pass; every later pass
                                // advances by intervaloMes months.
                                Boolean diaMayor = false;
                                // Solo repetimos el numero de veces que nos indican
                                for (int contRepeticion = 0; contRepeticion < numeroRepeticiones; contRepeticion++)
                                {
                                    // On the first pass, the start month's occurrence is used if
                                    // diaMes is not before the start day; otherwise the first
                                    // occurrence is intervaloMes months later. A start on 20
                                    // January with diaMes 15, interval 1 and 3 repetitions gives
                                    // 15 February, 15 March and 15 April.
                                    if (diaMes >= dia && diaMayor == false)
                                        fechaInicio = fechaAnterior;
                                    else
                                    {
                                        fechaAnterior = fechaAnterior.AddMonths(intervaloMes);
                                        // Rebuilding with diaMes after AddMonths restores a day
                                        // that a short month clamped. With diaMes 31 from 31
                                        // January 2024, February gives the 29th; the next step
                                        // gives 29 March, which is rebuilt as 31 March.
                                        fechaAnterior = new DateTime(fechaAnterior.Year, fechaAnterior.Month, Math.Min(diaMes, DateTime.DaysInMonth(fechaAnterior.Year, fechaAnterior.Month)));
                                        fechaInicio = fechaAnterior;
                                    }

                                    if (guardarRepeticiones)
                                        AgregarRepeticion(fechaInicio);

                                    // The start picker moves to the first occurrence only on the
                                    // first pass, so in the 20 January example it shows 15
                                    // February.
                                    if (diaMayor == false)
                                    {
                                        dpFechaInicio.TextBoxResultado.Text = fechaAnterior.ToShortDateString();
                                        dpFechaInicio.Fecha = new DateTime(fechaAnterior.Year, int.Parse(fechaAnterior.Month.ToString("00")), int.Parse(fechaAnterior.Day.ToString("00")));
                                    }
                                    diaMayor = true;
                                }
                                // After the loop fechaInicio holds the last occurrence, which
                                // becomes the end date.
                                txtFechaFin.Text = fechaInicio.ToShortDateString();
                            }

                        }
                        else
                        {
                            // The nth-weekday option works from the date currently in the start
                            // picker.
                            if (rdbMensualOpcion2.Checked)
                                CalculaDiaMensual(dpFechaInicio.Fecha.Value, guardarRepeticiones);
                        }
                        break;
                }
            }
            // Guardamos en session la lista de repeticiones de la reserva
            PageBase.SetSessionObject("RESERVA", objReserva);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Appends one occurrence to the session reservation's RESERVA_REPETICION list, taking the
    /// hours currently in the time fields, the reservation and room ids, and state 'P'.
    /// ID_REPETICION is the list size plus one, so repetitions are numbered 1, 2, 3 in call order,
    /// and the list must be emptied first for the numbering to restart.
    /// </summary>
    private void AgregarRepeticion(DateTime fecha)
    {
        try
        {
            RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
            int numeroRepeticion = 1; 

            if (objReserva.RESERVA_REPETICION != null && objReserva.RESERVA_REPETICION.Count > 0)
                numeroRepeticion = objReserva.RESERVA_REPETICION.Count + 1;

            RESERVA_REPETICION objReservaRepeticion = new RESERVA_REPETICION();
            objReservaRepeticion.FECHA = fecha;
            // A time field without a value leaves that hour as the new RESERVA_REPETICION was
            // created with.
            if (txtHoraInicio.Hora !=null)
                objReservaRepeticion.HORA_INI = txtHoraInicio.Hora.Value;
            if (txtHoraFin.Hora != null)
                objReservaRepeticion.HORA_FIN = txtHoraFin.Hora.Value;
            objReservaRepeticion.ID_RESERVA = objReserva.ID_RESERVA;
            objReservaRepeticion.ID_REPETICION = numeroRepeticion;
            objReservaRepeticion.ID_SALA = objReserva.ID_SALA;
            objReservaRepeticion.ESTADO = char.Parse("P");

            objReserva.RESERVA_REPETICION.Add(objReservaRepeticion);

            PageBase.SetSessionObject("RESERVA", objReserva);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Builds monthly occurrences on the ordenMes-th chosen weekday (cboDiasSemana, 1 Monday to 7
    /// Sunday) every intervalo months, starting from the month of fechaInicio. Each month is
    /// scanned from day 1, counting matches of the weekday until the count reaches ordenMes; an
    /// order beyond the month's matches ends the scan on the last match. It also flags the chosen
    /// weekday on the session reservation and stores the weekday under "DiaSemana".
    /// </summary>
    private void CalculaDiaMensual(DateTime fechaInicio, Boolean guardarRepeticiones)
    {
        try
        {
            DateTime fecha = fechaInicio;
            int intervalo = 1;
            int numeroRepeticiones = 1;
            int ordenMes = int.Parse(cboOrdenMes.SelectedValue);
            string dia = cboDiasSemana.SelectedValue;

            intervalo = int.Parse(txtInteravaloMeses.Numero.Value.ToString());
            numeroRepeticiones = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());

            Boolean fechaInicioMenor = false;
            // The scan starts on day 1 of the start month, and fecha is overwritten with each
            // matching day, so after the inner loop it holds the chosen occurrence.
            fecha = new DateTime(fecha.Year, fecha.Month, 1);
            DateTime? fechaInicioAnterior = null;

            for (int j = 0; j < numeroRepeticiones; j++)
            {
                // repeticion counts matches of the weekday within the current month and restarts
                // at 1 for each month.
                int repeticion = 1;

                if (j > 0)
                {
                    // The scan uses only the Year and Month of fecha, so a day clamped by
                    // AddMonths has no effect.
                    fecha = fecha.AddMonths(intervalo);
                }
                Boolean diaAgregado = false;

                for (int i = 1; i <= DateTime.DaysInMonth(fecha.Year, fecha.Month); i++)
                {
                    DateTime fechaFor = new DateTime(fecha.Year, fecha.Month, i);
                    // Último de ese día de la semana en el mes (orden "último")
                    bool ultimoDelMes = fechaFor.AddDays(7).Month != fechaFor.Month;
                    // Only the case for the chosen weekday does anything, and only on days of that
                    // weekday. The Monday case tests the first-month condition before updating the
                    // counter and the other cases test it after, but since diaAgregado is still
                    // false at that point, both give the same result for a given order.
                    switch (int.Parse(dia))
                    {
                        // Lunes
                        case 1:
                            if (fechaFor.DayOfWeek == DayOfWeek.Monday)
                            {
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                // In the first month, the first match that is either the
                                // ordenMes-th or the last of its weekday is recorded as
                                // fechaInicioAnterior. If that date falls before fechaInicio, the
                                // month is dropped and the scan stops.
                                if (j == 0 && fechaInicioAnterior == null && (repeticion == ordenMes || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        // fechaInicioMenor suppresses adding any repetition in
                                        // this call; the whole calculation is redone afterwards
                                        // from a later month.
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_MO = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Martes
                        case 2:
                            if (fechaFor.DayOfWeek == DayOfWeek.Tuesday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }
                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_TU = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Miercoles
                        case 3:
                            if (fechaFor.DayOfWeek == DayOfWeek.Wednesday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_WE = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Jueves
                        case 4:
                            if (fechaFor.DayOfWeek == DayOfWeek.Thursday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_TH = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Viernes
                        case 5:
                            if (fechaFor.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_FR = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Sabado
                        case 6:
                            if (fechaFor.DayOfWeek == DayOfWeek.Saturday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);

                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_SA = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                        // Domingo
                        case 7:
                            if (fechaFor.DayOfWeek == DayOfWeek.Sunday)
                            {
                                if (repeticion == ordenMes)
                                    diaAgregado = true;
                                else
                                    repeticion = repeticion + 1;
                                fecha = new DateTime(fecha.Year, fecha.Month, i);
                                if (j == 0 && fechaInicioAnterior == null && (diaAgregado || ultimoDelMes))
                                {
                                    fechaInicioAnterior = fecha;
                                    if (fechaInicioAnterior < fechaInicio)
                                    {
                                        fechaInicioMenor = true;
                                        diaAgregado = true;
                                        break;
                                    }
                                }

                                RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
                                objReserva.DIAS_SEMANA_SU = true;
                                PageBase.SetSessionObject("RESERVA", objReserva);
                            }
                            break;
                    }
                    // diaAgregado ends the scan of this month once the occurrence is found or the
                    // first month has been rejected.
                    if (diaAgregado)
                        break;
                }
                // Example: start 10 January 2024, second Tuesday, interval 1, 2 repetitions.
                // January's second Tuesday is the 9th, before the start, so nothing is added in
                // this call, and the recursion from 1 February produces 13 February and 12 March.
                if (!fechaInicioMenor)
                {
                    if (guardarRepeticiones)
                        AgregarRepeticion(fecha);
                }
            }

            // When recursion follows, the recursive call overwrites both the end date and the
            // start picker set here.
            txtFechaFin.Text = fecha.ToShortDateString();
            if (fechaInicioAnterior != null)
            {
                dpFechaInicio.TextBoxResultado.Text = fechaInicioAnterior.Value.ToShortDateString();
                dpFechaInicio.Fecha = new DateTime(fechaInicioAnterior.Value.Year, int.Parse(fechaInicioAnterior.Value.Month.ToString("00")), int.Parse(fechaInicioAnterior.Value.Day.ToString("00")));
            }
            PageBase.SetSessionObject("DiaSemana", dia);

            if (fechaInicioMenor)
            {
                // The retry starts on the 1st of the month that lies intervalo months after
                // fechaInicio. No occurrence in that month can come before its 1st, so the
                // recursion goes only one level deep.
                DateTime fechaNueva = fechaInicio.AddMonths(intervalo).Date;

                fechaNueva = new DateTime(fechaNueva.Year, fechaNueva.Month, 1);
                CalculaDiaMensual(fechaNueva, guardarRepeticiones);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Weekly mode: walks blocks of seven days from the start date, where the k-th checkbox stands
    /// for offset k−1 inside a block, and adds each checked day until numeroRepeticiones dates
    /// exist. Block n begins (n−1)·7·intervaloSemanas days after the start, so blocks follow the
    /// start's weekday rather than calendar weeks. The last date produced becomes the end date, and
    /// the first date of the first block becomes the new start.
    /// </summary>
    private void CalculaDia(CheckBox primerDia, CheckBox segundoDia, CheckBox tercerDia, CheckBox cuartoDia,
     CheckBox quintoDia, CheckBox sextoDia, CheckBox septimoDia, Boolean guardarRepeticiones)
    {
        try
        {
            DateTime? fechaInicio = dpFechaInicio.Fecha;
            DateTime fechaFin = fechaInicio.Value;
            int intervaloSemanas = int.Parse(txtIntervaloSemanas.Numero.Value.ToString());
            int numeroRepeticiones = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
            int numeroSemana = 1;
            int conRepeticion = 0;
            Boolean masRepeticiones = false;
            DateTime? fechaInicioAnterior = null;

            // At most numeroRepeticiones + 1 blocks are walked. With at least one box checked the
            // count is reached sooner; with none, the loop adds nothing and the end date stays at
            // the start.
            for (int i = 0; i <= numeroRepeticiones; i++)
            {
                if (primerDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            // Example: start Wednesday 10 January 2024, Wednesday and Monday
                            // checked, every 2 weeks, 3 repetitions. Block 1 gives 10 and 15
                            // January (offsets 0 and 5), and block 2 starts 14 days later and
                            // gives 24 January, where the count is reached and the end date is
                            // set.
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            // For the first block numeroSemana − 1 is 0, so this branch gives the
                            // same offset the other would.
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7));
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    // Once the count reaches numeroRepeticiones, break leaves the block loop at
                    // once, before numeroSemana advances.
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (segundoDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas + 1);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) + 1);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        
                        if (guardarRepeticiones)
                            AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (tercerDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana-1) * 7) * intervaloSemanas + 2);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana-1) * 7) + 2);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (cuartoDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas + 3);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) + 3);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (quintoDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas + 4);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) + 4);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                       
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (sextoDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas + 5);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) + 5);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                if (septimoDia.Checked)
                {
                    if (conRepeticion < numeroRepeticiones)
                    {
                        if (numeroSemana > 1)
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) * intervaloSemanas + 6);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        else
                        {
                            fechaFin = fechaInicio.Value.AddDays(((numeroSemana - 1) * 7) + 6);
                            if (i == 0 && fechaInicioAnterior == null)
                                fechaInicioAnterior = fechaFin;
                        }
                        
                            if (guardarRepeticiones)
                                AgregarRepeticion(fechaFin);
                    }
                    else
                    {
                        masRepeticiones = true;
                        break;
                    }
                    conRepeticion = conRepeticion + 1;
                    if ((conRepeticion + 1) > numeroRepeticiones)
                    {
                        masRepeticiones = true;
                        break;
                    }
                }
                // numeroSemana moves to the next block only after all seven boxes have been tried.
                numeroSemana = numeroSemana + 1;
                if (masRepeticiones)
                    break;
            }
            txtFechaFin.Text = fechaFin.ToShortDateString();

            // With no box checked in the first block, the start picker keeps its previous value.
            if (fechaInicioAnterior != null)
            {
                dpFechaInicio.TextBoxResultado.Text = fechaInicioAnterior.Value.ToShortDateString();
                dpFechaInicio.Fecha = new DateTime(fechaInicioAnterior.Value.Year, int.Parse(fechaInicioAnterior.Value.Month.ToString("00")), int.Parse(fechaInicioAnterior.Value.Day.ToString("00")));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Changing the frequency switches the visible panel and refreshes the displayed dates without
    /// touching the stored repetitions.
    /// </summary>
    protected void cboFrecuencia_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            CargarCamposFrecuencia();
            CalculaDatos(false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Only one of the three panels is visible at a time; a value other than d, s or m leaves
    /// visibility unchanged.
    /// </summary>
    private void CargarCamposFrecuencia()
    {
        try
        {
            switch (cboFrecuencia.SelectedValue.ToLower())
            {
                case "d":
                    divDiario.Visible = true;
                    divSemanal.Visible = false;
                    divMensual.Visible = false;
                    break;
                case "s":
                    divDiario.Visible = false;
                    divSemanal.Visible = true;
                    divMensual.Visible = false;
                    break;
                case "m":
                    divDiario.Visible = false;
                    divSemanal.Visible = false;
                    divMensual.Visible = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Cancel path: closes the dialog without asking the parent window to refresh.
    /// </summary>
    protected void Salir_Click(object sender, EventArgs e)
    {
        Salir(false);
    }

    /// <summary>
    /// Closes the dialog from the client. A startup script, run after a 1 ms timeout, optionally
    /// calls the parent window's ActualizarDatos and then closes the parent's jQuery modal. The
    /// script key ClientID + "_Cerrar" is the same key GrabaDatos uses for its confirmation, and
    /// only the first script registered under a given type and key in a request is emitted.
    /// </summary>
    private void Salir(Boolean actualizarDatos)
    {
        try
        {
            StringBuilder cadenaJS = new StringBuilder();
            cadenaJS.Append("\n<script language='javascript'>\n");
            cadenaJS.Append("function setMensaje() {");
            if (actualizarDatos)
                cadenaJS.Append("  window.parent.ActualizarDatos();");

            cadenaJS.Append("  window.parent.$.modal.close();");
            cadenaJS.Append("}");
            // The timeout defers the call until the current script block has finished running.
            cadenaJS.Append("window.setTimeout('setMensaje()', 1);\n");
            cadenaJS.Append("</script>\n");
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), ClientID + "_Cerrar", cadenaJS.ToString(), false);

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    /// <summary>
    /// Save path: copies the controls into the session reservation, which also regenerates its
    /// repetitions, then checks for weekend dates. If ValidarFinesSemanaNoReservables returns any
    /// text, the user must confirm the localized Val_PeriodicidadFinDeSemana message, and a yes
    /// calls the client GuardarSalir. Otherwise the reservation is validated and the dialog closes
    /// on success.
    /// </summary>
    private void GrabaDatos()
    {
        try
        {
            RESERVA objReserva = (RESERVA)PageBase.GetSessionObject("RESERVA");
            ActualizaObjDatos(objReserva);

            Boolean finesDeSemanaNoReservables = false;
            StringBuilder resultado = objReserva.ValidarFinesSemanaNoReservables(ref finesDeSemanaNoReservables);

            if(resultado !=null && resultado.Length>0)
            {
                 StringBuilder cadenaJS = new StringBuilder();
                    cadenaJS.Append("\n<script language='javascript'>\n");
                    cadenaJS.Append("function setMensaje() {");
                    cadenaJS.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                    cadenaJS.Append("GuardarSalir();}");
                    cadenaJS.Append("}");
                    cadenaJS.Append("window.setTimeout('setMensaje()', 1);\n");
                    cadenaJS.Append("</script>\n");
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), ClientID + "_Cerrar", cadenaJS.ToString(), false);
            }
            else
            {
                if (objReserva.Validar(false))
                {
                    Salir(true);
                }
            }
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            // Only BusinessException is handled here; other exceptions, including those rewrapped
            // by ActualizaObjDatos, propagate.
            this.MostrarMensajeError(ex.Message, "605", "405");
        }
    }
    /// <summary>
    /// Actualiza los datos del objeto de negocio en la sesión
    /// </summary>
    /// <param name="obj"></param>
    private void ActualizaObjDatos(RESERVA obj)
    {
        // Empty time, date and end-date fields leave the stored values as they were. The end date
        // is parsed with the current culture from the text that CalculaDatos wrote with
        // ToShortDateString.
        try
        {
            int ordenMes;
            if (txtHoraInicio.Hora != null)
                obj.HORA_INI = txtHoraInicio.Hora.Value;
            if (txtHoraFin.Hora != null)
                obj.HORA_FIN = txtHoraFin.Hora.Value;
            if (dpFechaInicio.Fecha != null)
                obj.FECHA_INI = dpFechaInicio.Fecha.Value;
            if (txtFechaFin.Text !=string.Empty)
                obj.FECHA_FIN = DateTime.Parse(txtFechaFin.Text);
            // char.Parse requires the frequency value to be exactly one character, such as D, S or
            // M.
            obj.TIPO_FRECUENCIA = char.Parse(cboFrecuencia.SelectedValue);

            // Each frequency clears the fields that belong to the other modes, so the stored
            // reservation describes a single pattern; INTERVALO comes from the interval box of the
            // active mode.
            switch (cboFrecuencia.SelectedValue.ToUpper())
            {
                case "D":
                    obj.INTERVALO = int.Parse(txtIntervaloDias.Numero.Value.ToString());
                    obj.DIAS_SEMANA_FR = null;
                    obj.DIAS_SEMANA_MO = null;
                    obj.DIAS_SEMANA_SA = null;
                    obj.DIAS_SEMANA_SU = null;
                    obj.DIAS_SEMANA_TH = null;
                    obj.DIAS_SEMANA_TU = null;
                    obj.DIAS_SEMANA_WE = null;
                    obj.ORDEN_MES = null;
                    obj.DIA_MES = null;
                    break;
                case "S":
                    obj.INTERVALO = int.Parse(txtIntervaloSemanas.Numero.Value.ToString());
                    obj.DIAS_SEMANA_SU = chkDomingo.Checked;
                    obj.DIAS_SEMANA_MO = chkLunes.Checked;
                    obj.DIAS_SEMANA_TU = chkMartes.Checked;
                    obj.DIAS_SEMANA_WE = chkMiercoles.Checked;
                    obj.DIAS_SEMANA_TH = chkJueves.Checked;
                    obj.DIAS_SEMANA_FR = chkViernes.Checked;
                    obj.DIAS_SEMANA_SA = chkSabado.Checked;
                    obj.ORDEN_MES = null;
                    obj.DIA_MES = null;
                    break;
                case "M":
                    obj.DIAS_SEMANA_FR = null;
                    obj.DIAS_SEMANA_MO = null;
                    obj.DIAS_SEMANA_SA = null;
                    obj.DIAS_SEMANA_SU = null;
                    obj.DIAS_SEMANA_TH = null;
                    obj.DIAS_SEMANA_TU = null;
                    obj.DIAS_SEMANA_WE = null;
                    if (rdbMensualOpcion1.Checked)
                    {
                        obj.DIA_MES = int.Parse(txtDiaMes.Numero.Value.ToString());
                        obj.INTERVALO = int.Parse(txtIntervaloMesesElDia.Numero.Value.ToString());
                        obj.ORDEN_MES = null;
                    }
                    else
                    {
                        ordenMes = int.Parse(cboOrdenMes.SelectedValue);
                        // Orders above 4 are stored as −1. CalculaDiaMensual still receives the
                        // combo's own value, so an order of 5 there lands on the month's last
                        // match.
                        if (ordenMes > 4)
                            obj.ORDEN_MES = -1;
                        else
                            obj.ORDEN_MES = ordenMes;
                        obj.DIA_MES = null;
                        obj.INTERVALO = int.Parse(txtInteravaloMeses.Numero.Value.ToString());
                    }
                    break;
            }
            obj.REPETICIONES = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
            // Runs after the weekday flags above are cleared; in nth-weekday mode
            // CalculaDiaMensual sets its weekday flag on the session reservation after that
            // clearing, while rebuilding the repetition list from the controls.
            CalculaDatos(true);
            // Guardamos en session la lista de repeticiones de la reserva
            PageBase.SetSessionObject("RESERVA", obj);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion
}
