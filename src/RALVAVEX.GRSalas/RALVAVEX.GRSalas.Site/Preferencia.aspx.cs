using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC;

public partial class Preferencia : PageBase
{
    protected Includes_Toolbar ToolbarEdicion;
    protected Includes_Controles_RalsaraTexto txtUsuario;
    protected DropDownList cboPais;
    protected DropDownList cboEdificio;
    protected DropDownList cboSala;
    protected DropDownList cboZonaHoraria;
    protected DropDownList cboIdioma;

    #region Eventos de página

    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session has none of the session objects read below, so the user is sent away
        // before any of them is cast or dereferenced.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }
        CompruebaPermisos(Page.Request.RawUrl.ToString());
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            USUARIO curuser = (USUARIO)GetSessionObject("USUARIO_SESION");
            PREFERENCIAS pref = new PREFERENCIAS(curuser.EMAIL);
            // A null EMAIL_USUARIO on the loaded object means no stored preferences for this user.
            // A blank object carrying the user's email is put in session instead, so saves and
            // BuscaDatos always find one.
            if (pref == null || pref.EMAIL_USUARIO == null)
            {
                //El usuario no tiene preferencias por defecto. Deshabilitamos el boton de eliminar
                ToolbarEdicion.Eliminar = false;
                PREFERENCIAS nuevaPref = new PREFERENCIAS();
                nuevaPref.EMAIL_USUARIO = curuser.EMAIL;
                SetSessionObject("PREFERENCIAS", nuevaPref);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                SetSessionObject("PREFERENCIAS", pref);
            }

            this.InicializarCampos();
            this.BuscaDatos();
        }
        // Runs on every request, postbacks included, so the title and user text are reapplied each
        // time.
        this.EstablecerApariencia();
    }

    private void InicializarCampos()
    {
        try
        {
            List<DatoPais> paises = SALA.ListarPaisesConSalas((DatoPais[])GetSessionObject("PAISES_SESION"));
            if (paises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = paises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                // The placeholder's value is the empty string. RellenaEdificios, RellenaSalas and
                // ActualizaObjDatos all treat that value as "nothing chosen".
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

            //Inicializamos los edificios
            this.RellenaEdificios(cboPais.SelectedValue);

            //Inicializamos las salas
            this.RellenaSalas(cboEdificio.SelectedValue);

            cboZonaHoraria.Items.Clear();
            cboZonaHoraria.DataSource = TIME_ZONE.Lista();
            cboZonaHoraria.DataValueField = "ID_TIME_ZONE";
            cboZonaHoraria.DataTextField = "DESC_TIME_ZONE";
            cboZonaHoraria.DataBind();
            cboZonaHoraria.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));

            cboIdioma.Items.Clear();
            cboIdioma.DataSource = IDIOMA.Lista();
            cboIdioma.DataValueField = "ID_IDIOMA";
            cboIdioma.DataTextField = "DESC_IDIOMA";
            cboIdioma.DataBind();
            cboIdioma.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void RellenaEdificios(string idPais)
    {
        try
        {
            if (idPais != string.Empty)
            {
                cboEdificio.Items.Clear();
                // The value is parsed as an int, so country values must be numeric IDs. The same
                // applies to every combo value parsed in this page.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais));
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboEdificio.Items.Clear();
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void RellenaSalas(string idEdificio)
    {
        try
        {
            if (idEdificio != string.Empty)
            {
                cboSala.Items.Clear();
                cboSala.DataSource = SALA.ListarSalasEdificio(int.Parse(idEdificio));
                cboSala.DataValueField = "ID_SALA";
                cboSala.DataTextField = "DESC_SALA";
                cboSala.DataBind();
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboSala.Items.Clear();
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("PreferenciaUsuario");
        ToolbarEdicion.Titulo = rmGlobal("PreferenciaUsuario");

        USUARIO curuser = (USUARIO)GetSessionObject("USUARIO_SESION");
        txtUsuario.Text = curuser.NOMBRE + " " + curuser.APELLIDO1 + " (" + curuser.EMAIL + ")";
    }

    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
            }

        }

    }

    #endregion

    # region Handles Eventos Controles

    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.RellenaEdificios(cboPais.SelectedValue);
        // A new building list selects its placeholder, so the rooms are emptied too.
        this.RellenaSalas(cboEdificio.SelectedValue);
    }

    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.RellenaSalas(cboEdificio.SelectedValue);
    }

    #endregion

    # region Métodos Datos

    private void BuscaDatos()
    {
        // This is only null if the session lost the object set in Page_Load.
        PREFERENCIAS preferencias = (PREFERENCIAS)GetSessionObject("PREFERENCIAS");

        if (preferencias != null)
        {
            // Without a stored building nothing is preselected, and every combo keeps its
            // placeholder.
            if (preferencias.EMAIL_USUARIO != null && preferencias.EMAIL_USUARIO != string.Empty && preferencias.EDIFICIO != null)
            {

                //Rellenamos los paises
                if (cboPais.Items.Count > 0)
                {
                    // The count check only skips the assignment when the list is empty. It does
                    // not check that the value exists in the list.
                    cboPais.SelectedValue = preferencias.EDIFICIO.ID_PAIS.ToString();
                }

                //Rellenamos los edificios
                this.RellenaEdificios(preferencias.EDIFICIO.ID_PAIS.ToString());
                if (cboEdificio.Items.Count > 0)
                {
                    cboEdificio.SelectedValue = preferencias.ID_EDIFICIO.ToString();
                }

                //Rellenamos las salas
                this.RellenaSalas(cboEdificio.SelectedValue);
                if (cboSala.Items.Count > 0)
                {
                    cboSala.SelectedValue = preferencias.ID_SALA.ToString();
                }

                //Rellenamos la zona horaria
                if (cboZonaHoraria.Items.Count > 0)
                {
                    cboZonaHoraria.SelectedValue = preferencias.ID_TIME_ZONE.ToString();


                }

                if (cboIdioma.Items.Count > 0)
                {
                    cboIdioma.SelectedValue = preferencias.ID_IDIOMA.ToString();
                }

            }
        }
        else
        {
            Response.Redirect("Default.aspx");
        }

    }

    /// <summary>
    /// Copies the combo selections into obj and writes it back to session. An empty selection
    /// becomes a null reference, and a chosen one becomes a new object with only its ID set.
    /// </summary>
    private void ActualizaObjDatos(PREFERENCIAS obj)
    {
        if (cboEdificio.SelectedValue != string.Empty)
        {
            EDIFICIO edificio = new EDIFICIO();
            edificio.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);

            obj.EDIFICIO = edificio;
        }
        else
        {

            obj.EDIFICIO = null;
        }


        if (cboSala.SelectedValue != string.Empty)
        {
            SALA sl = new SALA();
            sl.ID_SALA = int.Parse(cboSala.SelectedValue);
            obj.SALA = sl;
        }
        else
        {
            obj.SALA = null;
        }

        if (cboZonaHoraria.SelectedValue != string.Empty)
        {
            TIME_ZONE tz = new TIME_ZONE();
            tz.ID_TIME_ZONE = int.Parse(cboZonaHoraria.SelectedValue);
            obj.TIME_ZONE = tz;
        }
        else
        {
            obj.TIME_ZONE = null;
        }

        if (cboIdioma.SelectedValue != string.Empty)
        {
            IDIOMA idioma = new IDIOMA();
            idioma.ID_IDIOMA = int.Parse(cboIdioma.SelectedValue);
            obj.IDIOMA = idioma;
        }
        else
        {
            obj.IDIOMA = null;
        }

        USUARIO curuser = (USUARIO)GetSessionObject("USUARIO_SESION");
        obj.EMAIL_USUARIO = curuser.EMAIL;
        SetSessionObject("PREFERENCIAS", obj);

    }
    

    #endregion

    # region Eventos Botones

    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("Default.aspx");
    }

    protected void Guardar_Click(object sender, EventArgs e)
    {
        this.GrabaDatos();
    }

    protected void Eliminar_Click(object sender, EventArgs e)
    {
        this.BorraDatos();
    }

    private void GrabaDatos()
    {
        PREFERENCIAS obj = (PREFERENCIAS)GetSessionObject("PREFERENCIAS");
        ActualizaObjDatos(obj);

        try
        {
            obj.Guardar();
            // With endResponse true the redirect ends the request by throwing
            // ThreadAbortException. Only BusinessException is caught below, so the redirect is not
            // swallowed.
            Response.Redirect("Default.aspx", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }
    }

    private void BorraDatos()
    {
        try
        {
            PREFERENCIAS obj = (PREFERENCIAS)GetSessionObject("PREFERENCIAS");
            this.ActualizaObjDatos(obj);
            // The object is refreshed from the combos first, so the delete carries the user's
            // email and current selections.
            obj.Borrar();
            Response.Redirect("Default.aspx", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }

    #endregion
}
