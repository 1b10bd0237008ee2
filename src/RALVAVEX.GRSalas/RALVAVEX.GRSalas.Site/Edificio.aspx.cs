/*
 * Edits one building. On first load it takes the id that the search page left in session "ID" and
 * loads that building, or creates a new one with BAJA false when there is no id or the id is 0.
 * The building is kept in session "EDIFICIO" across postbacks. Save and delete copy the form
 * values back onto that session object before calling Guardar or Borrar, then return to
 * BuscarEdificio.aspx with existeFiltro=true so the search page restores its filter. Delete calls
 * ExisteRelaciones first; when relations exist, the browser asks the user, and a confirmation
 * comes back as "EliminarRegistro" through ExecuteEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using System.Linq.Dynamic;

public partial class Edificio : PageBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaPermisos(Page.Request.RawUrl.ToString());

        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            txtNombre.Focus();
            int ID;
            if (PageBase.GetSessionObject("ID") == null)
            {
                ID = 0;
            }
            else
            {
                ID = Convert.ToInt32(PageBase.GetSessionObject("ID"));
            }
            // The id is removed after being read, so it opens the building only once.
            Session.Remove("ID");

            if (ID == 0)
            {
                // A new building cannot be deleted, so the delete control is hidden.
                ToolbarEdicion.Eliminar = false;
                EDIFICIO Edificio = new EDIFICIO();
                Edificio.BAJA = false;
                PageBase.SetSessionObject("EDIFICIO", Edificio);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                EDIFICIO Edificio = new EDIFICIO(ID);
                PageBase.SetSessionObject("EDIFICIO", Edificio);
            }

            // The drop-down items must exist before BuscaDatos sets their SelectedValue.
            InicializarCampos();
            BuscaDatos();

        }
        EstablecerApariencia();
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        // Both delete controls ask for confirmation in the browser; when the user cancels,
        // returning false stops the postback.
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionEdificio + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionEdificio + "')");
    }

    private void InicializarCampos()
    {
        try
        {
            cboZonaHoraria.DataSource = TIME_ZONE.Listar();
            cboZonaHoraria.DataValueField = "Codigo";
            cboZonaHoraria.DataTextField = "Descripcion";
            cboZonaHoraria.DataBind();
            // The first item has an empty value, which ActualizaObjDatos maps to -1.
            cboZonaHoraria.Items.Insert(0, new ListItem(Resources.Resource.Seleccione.ToString(), ""));

            DatoPais[] DatosPais = (DatoPais[])PageBase.GetSessionObject("PAISES_SESION");
            if (DatosPais != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = DatosPais;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, "-1"));
            }

            EDIFICIO Edificio = (EDIFICIO)PageBase.GetSessionObject("EDIFICIO");
            // A building already marked as BAJA has its delete control hidden.
            if (Edificio.BAJA)
            {
                ToolbarEdicion.Eliminar = false;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("GestionEdificios");
        ToolbarEdicion.Titulo = rmGlobal("GestionEdificios");

        this.txtCodigo.Enabled = false;
    }

    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                // The confirmation script from BorraDatos sends this target, and the delete then
                // runs without checking relations again.
                case "EliminarRegistro":
                    EliminarRegistro();
                    break;

            }
        }
    }

    private void BuscaDatos()
    {
        EDIFICIO Edificio = ((EDIFICIO)PageBase.GetSessionObject("EDIFICIO"));
        if (Edificio != null)
        {
            // A new building keeps empty fields; only stored buildings fill the form.
            if (Edificio.ID_EDIFICIO == 0)
            {
                txtCodigo.Text = "";
            }
            else
            {
                txtCodigo.Text = Edificio.ID_EDIFICIO.ToString();
                chkBaja.Checked = Edificio.BAJA;
                txtNombre.Text = Edificio.DESC_EDIFICIO;
                txtDireccion.Text = Edificio.DIRECCION;
                
                if (Edificio.REPETICION_DIAS != null)
                    txtRepeticionDias.Numero = Edificio.REPETICION_DIAS.Value;
                else
                    txtRepeticionDias.Numero = null;

                if (Edificio.REPETICION_VECES != null)
                    txtRepeticionVeces.Numero = Edificio.REPETICION_VECES.Value;
                else
                    txtRepeticionVeces.Numero = null;

                if (cboPais.Items.Count > 0)
                {
                    cboPais.SelectedValue = Edificio.ID_PAIS.ToString();
                }

                if (cboZonaHoraria.Items.Count > 0)
                {
                    cboZonaHoraria.SelectedValue = Edificio.ID_TIME_ZONE.ToString();
                }
            }
        }
        else
        {
            Response.Redirect("BuscarUsuario.aspx?existeFiltro=true");
        }
    }

    /// <summary>
    /// Copies the form onto the building and stores it back in session. An empty code becomes id 0,
    /// and an empty country or time-zone selection becomes -1.
    /// </summary>
    private void ActualizaObjDatos(EDIFICIO obj)
    {
        if (txtCodigo.Text == "")
        {
            obj.ID_EDIFICIO = 0;
        }
        else
        {
            obj.ID_EDIFICIO = Convert.ToInt32(txtCodigo.Text);
        }

        obj.DESC_EDIFICIO = txtNombre.Text;
        obj.DIRECCION = txtDireccion.Text;
        obj.BAJA = chkBaja.Checked;

        if (txtRepeticionDias.Numero != null)
            obj.REPETICION_DIAS = int.Parse(txtRepeticionDias.Numero.Value.ToString());
        else
            obj.REPETICION_DIAS = null;

        if (txtRepeticionVeces.Numero != null)
            obj.REPETICION_VECES = int.Parse(txtRepeticionVeces.Numero.ToString());
        else
            obj.REPETICION_VECES = null;

        if (cboPais.SelectedValue != string.Empty)
        {
            obj.ID_PAIS = int.Parse(cboPais.SelectedValue);
        }
        else
        {
            obj.ID_PAIS = -1;
        }

        if (cboZonaHoraria.SelectedValue != string.Empty)
        {
            obj.ID_TIME_ZONE = int.Parse(cboZonaHoraria.SelectedValue);
        }
        else
        {
            obj.ID_TIME_ZONE = -1;
        }
        
        PageBase.SetSessionObject("EDIFICIO", obj);
    }

    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("BuscarEdificio.aspx?existeFiltro=true");
    }

    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    protected void Eliminar_Click(object sender, EventArgs e)
    {
        BorraDatos();
    }

    /// <summary>
    /// Copies the form onto the session building and saves it. Only a BusinessException is caught
    /// and shown as a message; any other exception propagates.
    /// </summary>
    private void GrabaDatos()
    {
        EDIFICIO Edificio = (EDIFICIO)PageBase.GetSessionObject("EDIFICIO");
        ActualizaObjDatos(Edificio);
        try
        {
            Edificio.Guardar();
            Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);
        }
        catch (BusinessException ex)
        {
            base.MostrarMensajeError(ex.Message);
        }
    }

    private void BorraDatos()
    {
        try
        {
            EDIFICIO Edificio = (EDIFICIO)PageBase.GetSessionObject("EDIFICIO");
            ActualizaObjDatos(Edificio);

            // A record that was never saved has no code, so there is nothing to delete; a notice
            // is shown instead.
            if (txtCodigo.Text == string.Empty)
            {
                base.MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                // When relations exist, a startup script asks for confirmation, and on yes calls
                // the client EliminarRegistro function, whose postback reaches ExecuteEvent.
                if (Edificio.ExisteRelaciones())
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("\n" + "<script language='javascript'>\n");
                    sb.Append("function setMensajeEliminar() {");
                    sb.Append("  if(confirm('" + Resources.Resource.ExistenRelacionesDeseaEliminarEdificio + "')){ EliminarRegistro();}else{return false;}");
                    sb.Append("}");
                    // The prompt runs through setTimeout after the startup script loads, rather
                    // than inline.
                    sb.Append("window.setTimeout('setMensajeEliminar()', 1);\n");
                    sb.Append("</script>\n");
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_setMensajeEliminar", sb.ToString(), false);
                }
                else
                {
                    Edificio.Borrar();
                    Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);
                }
            }
        }
        catch (BusinessException ex)
        {
            base.MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }

    /// <summary>
    /// Deletes the session building as updated by the earlier BorraDatos postback that asked for
    /// confirmation.
    /// </summary>
    private void EliminarRegistro()
    {
        try
        {
            EDIFICIO Edificio = (EDIFICIO)PageBase.GetSessionObject("EDIFICIO");
            Edificio.Borrar();
            Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);
        }
        catch (BusinessException ex)
        {
            base.MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }

}
