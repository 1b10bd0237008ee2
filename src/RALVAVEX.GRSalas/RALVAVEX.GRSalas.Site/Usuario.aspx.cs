/*
 * Edits one user through a USUARIO object kept in session under "USUARIO". The first load reads it
 * by the session "ID" or creates a new active user, and fills the form from it; Guardar and
 * Eliminar read the form back into that same object before saving or deleting. An expired session
 * sends the user to the time-out page, and leaving, or a successful save or delete, returns to the
 * user search page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC;

public partial class Usuario : PageBase
{
    #region " Atributos protegidos "

    protected Includes_Toolbar ToolbarEdicion;

    #region labels
    protected Includes_Controles_RalsaraTexto txtCodigo;
    #endregion

    #region check
    protected System.Web.UI.WebControls.CheckBox chkActivo;
    #endregion

    #region  Caja texto
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected Includes_Controles_RalsaraTexto txtApellido1;
    protected Includes_Controles_RalsaraTexto txtApellido2;
    protected Includes_Controles_RalsaraTexto txtEmail;
	protected Includes_Controles_RalsaraTexto txtObservaciones;
    #endregion

    #endregion

    #region Propiedades
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        //---------------------------------------------
        //COMPROBAR PERMISOS
        this.CompruebaPermisos(this.Page.Request.RawUrl.ToString());
        
        // Only a first load (not a postback) reads the session ID, so later postbacks keep working
        // on the stored user.
        if (!Page.IsPostBack)
        {
            txtNombre.Focus();

            int idUsuario;
            if ((PageBase.GetSessionObject("ID") == null))
            {
                idUsuario = 0;
            }
            else
            {
                idUsuario = Convert.ToInt32(PageBase.GetSessionObject("ID"));
            }
            // The ID is removed once read so a later visit does not reopen the same user.
            Session.Remove("ID");

            // ID 0 is a new user: active by default and not deletable yet.
            if (idUsuario == 0) 
            {
                ToolbarEdicion.Eliminar = false;
                USUARIO objDato = new USUARIO();
                objDato.ACTIVO = true;
                PageBase.SetSessionObject("USUARIO", objDato);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                USUARIO objDato = new USUARIO(idUsuario);
                PageBase.SetSessionObject("USUARIO", objDato);
            }
                      
            BuscaDatos();
        }
        
		EstablecerApariencia();
	}//Page_Load

    #region "Métodos Privados"

	private void EstablecerApariencia()
	{
        Page.Title = rmGlobal("GestionUsuarios");
        ToolbarEdicion.Titulo = rmGlobal("GestionUsuarios");
        txtCodigo.Enabled = false;
    }//EstablecerApariencia

    #endregion

    #region "Métodos de Búsqueda de Datos"

    /// <summary>
    /// Copies the session user into the controls; a new user only clears the code, and without a
    /// session user the page returns to the search page.
    /// </summary>
    private void BuscaDatos()
    {
        USUARIO OBJ = (USUARIO)PageBase.GetSessionObject("USUARIO");
        if (OBJ != null)
        {
            if (OBJ.ID_USUARIO == 0)
            {
                this.txtCodigo.Text = "";
            }
            else
            {
                this.txtCodigo.Text = OBJ.ID_USUARIO.ToString();
                this.txtNombre.Text = OBJ.NOMBRE;
                this.txtApellido1.Text = OBJ.APELLIDO1;
                this.txtApellido2.Text = OBJ.APELLIDO2;
                this.txtEmail.Text = OBJ.EMAIL;
                this.chkActivo.Checked = OBJ.ACTIVO;
                this.txtObservaciones.Text = OBJ.OBSERVACIONES;
            }
        }
        else
        {
            Response.Redirect(@"BuscarUsuario.aspx?existeFiltro=true");
        }//if else
    }//BuscaDatos
    #endregion

    #region "Metodos de Gestión"

    /// <summary>
    /// Actualiza las propiedades de la entidad del usuario con los datos proporcionados por los controles de la página
    /// </summary>
    /// <param name="obj">objeto del usuario</param>
    private void ActualizaObjDatos(RALVAVEX.GRSalas.BC.USUARIO obj)
    {
        if (txtCodigo.Text == "")
        {
            obj.ID_USUARIO = 0;
        }
        else 
        {
            obj.ID_USUARIO = System.Convert.ToInt32(txtCodigo.Text);
        }
                
        obj.NOMBRE = txtNombre.Text;
        obj.APELLIDO1 = txtApellido1.Text;
        obj.APELLIDO2 = txtApellido2.Text;
        obj.EMAIL = txtEmail.Text;
        obj.ACTIVO = chkActivo.Checked;
        
        // Observations longer than 500 characters are cut to their first 500 before storing; for
        // example, a 620-character text keeps 500.
        if(txtObservaciones.Text.Length>500)
        {
           obj.OBSERVACIONES = txtObservaciones.Text.Substring(0,500);
        }
        else
        {
            obj.OBSERVACIONES = txtObservaciones.Text;
        }
        
        PageBase.SetSessionObject("USUARIO", obj);
    }//ActualizaObjDatos
    #endregion

    #region "Métodos de Evento"

    protected void Salir_Click(object sender, System.EventArgs e)
    {
        Response.Redirect(@"BuscarUsuario.aspx?existeFiltro=true");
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
    /// ActualizaObjDatos runs outside the try; only a BusinessException from Guardar becomes a page
    /// message, and on success the redirect ends the request.
    /// </summary>
    private void GrabaDatos()
    {
        USUARIO OBJ = (USUARIO)PageBase.GetSessionObject("USUARIO");
        ActualizaObjDatos(OBJ);
        try
        {
            OBJ.Guardar();
            Response.Redirect(@"BuscarUsuario.aspx?existeFiltro=true", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }//try catch
    }//GrabaDatos

    /// <summary>
    /// An unsaved user only gets a warning, and delete is disabled. A saved one is deleted at once,
    /// with no relation check, and the page returns to the search page.
    /// </summary>
    private void BorraDatos()
    {
        try
        {
            USUARIO OBJ = (USUARIO)PageBase.GetSessionObject("USUARIO");
            ActualizaObjDatos(OBJ);
            if (txtCodigo.Text == string.Empty)
            {
                base.MostrarAviso(base.rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
                return;
            }
            
            OBJ.Borrar();
            Response.Redirect(@"BuscarUsuario.aspx?existeFiltro=true", true);
        }
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }//try catch
    }//BorraDatos
    #endregion
}
