using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.FC;
using RALVAVEX.GRSalas.BC.Servicios;
using System.IO;
using System.Text;
using Resources;

public partial class BuscarUsuarioGesusu : PageBase
{
    #region eventos
        
    /// <summary>
    /// Cuando recibe el Evento Fire, Fire Event Evalua el contenido.name = eventTarget 
    /// No puede tener el mismo nombre que los eventos de PageBase
    /// </summary>
    /// <param name="eventTarget"> Nombre del Evento </param>
    /// <param name="eventArg"> Parametors </param>
    public void ExecuteEvent(String eventTarget, string eventArg)
    {
        // A null target, when the fields are not posted, also passes this test and matches no
        // case.
        if (eventTarget != String.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    String idFila = eventArg;
                    SeleccionRegistro(idFila);
                break;
            }
        }
    } 


    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session lacks the user and token keys BuscarDatos reads. This overload of Redirect
        // ends the request, so nothing below runs.
        if (Session.IsNewSession)
            Response.Redirect("SessionTimeOut.aspx");

        CompruebaUsuario();
        EstablecerApariencia();
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
        if (!Page.IsPostBack)
        {
            BuscarDatos("nombre");        
        }                
    }
    #endregion

    #region Métodos Privados
    /// <summary>
    /// Este Método establece la apariencia de la página 
    /// </summary>
    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("BusquedaUsuarios");
        ToolbarBusqueda.Titulo = rmGlobal("BusquedaUsuarios");
        ToolbarBusqueda.LinkReservar.Visible = false;//Se debe esconder también el botón por los efectos al redimensionar la pantalla
        ToolbarBusqueda.BotonReservar.Visible = false; 
    }

    /// <summary>
    ///  Ajax.Call -> Función buscar
    /// </summary>
    /// <param name="idFila"> indice de la fila seleccionada </param>
    private void SeleccionRegistro(string idFila)
    {
        // idFila is the within-page RowIndex from the row's onclick. Each value is read from the
        // row's template TextBoxes by ID.
        string codigo = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;
        string nombre = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtDescripcion")).Text;
        string email = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtEmail")).Text;
        try
        {
            // Registro del Script            
            StringBuilder queryString = new StringBuilder();
            StringWriter queryStringWriter = new StringWriter(queryString);

            queryStringWriter.WriteLine("<script>");
            // Values are encoded because they sit inside single-quoted JavaScript strings: a name
            // such as O'Neill is written as O\'Neill.
            queryStringWriter.WriteLine("window.parent.ActualizaUsuario('" + HttpUtility.JavaScriptStringEncode(nombre) + "','" + HttpUtility.JavaScriptStringEncode(email) + "');");
            queryStringWriter.WriteLine("window.parent.$.modal.close();");
            queryStringWriter.WriteLine("</script>");

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptUser"))
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptUser", queryStringWriter.ToString(), false);
        }
        catch(Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Buscar Personas
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {
        try
        {            
             USUARIO usuario = (USUARIO)GetSessionObject("USUARIO_SESION");  
            DatoPersona[] Perfiles=null;


            // Session decides the path. A user with no cached people asks the service, cached
            // people are filtered in memory, and with neither nothing is searched or bound. An
            // empty token also leaves the grid as it was.
            if ((GetSessionObject("USUARIO_SESION") != null) && (GetSessionObject("PERSONAS_SESION")==null)) { 
            //Recoger la búsqueda en función del campo ecogido
                string token = GetSessionObject("ID_TOKEN_SESION").ToString();
              
                //Hay que recorrer todas las empresas a las que esta adscrito y recoger sus personas.                
                //Empresa por defecto

                string ID_EMPRESA = "34";
                //Si se ha creado el token llamar al servicio
                if (token != String.Empty)
                {
                    //Instancia dinamicamente la clase indicada en web.config, sólo si la aplicación utiliza servicios. 
                    Type miTipo = Type.GetType(System.Configuration.ConfigurationManager.AppSettings["Servicio"], true, true);
                    // The class name comes from the "Servicio" app setting. With throwOnError
                    // true, an unknown name fails here instead of returning null.
                    IServicios objServicioWcf = (IServicios)Activator.CreateInstance(miTipo);

                    // This first call looks up the signed-in user's own record by their name and
                    // email, to learn which companies their posts belong to.
                    DatoPersona[] personas = objServicioWcf.BuscaPersonas(token, "", usuario.NOMBRE,usuario.APELLIDO1, usuario.APELLIDO2, "", "", "", "", usuario.EMAIL);
                    if (personas != null && personas.FirstOrDefault() != null)
                    {
                        DatoPersona dp = personas.FirstOrDefault();
                        if (dp != null)
                        {
                            // Runs one search per post, using the form's name fields within that
                            // post's company. Results are merged with Union, which also drops
                            // items it treats as equal.
                            foreach (DatoPersonaPuesto dpp in dp.PERSONA_PUESTO)
                            {
                                ID_EMPRESA = dpp.ID_EMPRESA.ToString();
                                DatoPersona[] personas1 = objServicioWcf.BuscaPersonas(token, ID_EMPRESA, txtNombre.Text, txtApellido1.Text, txtApellido2.Text, "", "", "", "", usuario.EMAIL);
                                if (Perfiles != null)
                                {
                                    // A null result from one company adds nothing to the merged
                                    // list.
                                    Perfiles = Perfiles.Union(personas1 ?? new DatoPersona[0]).ToArray();
                                }
                                else
                                {
                                    Perfiles = personas1;
                                }
                            }
                        }
                        // Sin puestos (o sin personas en sus empresas) la lista queda vacía
                        Perfiles = Perfiles ?? new DatoPersona[0];
                        // Saved for paging and for the Excel export.
                        Session["ListadoUsuario"] = Perfiles;
                        // Fresh results start on page one. PageCount here still reflects the
                        // previous binding.
                        if (grdBuscar.PageCount > 0)
                        {
                            grdBuscar.PageIndex = 0;
                        }
                        grdBuscar.DataSource = Perfiles;
                        grdBuscar.DataBind();

                        lblNumRegistros.Text = string.Empty;
                        if (Perfiles.Count() > 0)
                        {
                            lblNumRegistros.Text = Resource.ResultadoBusqueda + " [" + Perfiles.Count().ToString() + "  " + Resource.Registros + "]";
                        }
                    }
                    else
                     {
                        //Buscamos en local
                         var ListadoUsuario = USUARIO.ListarParaBusquedas().Where(R => R.NOMBRE.ToLower().Contains(txtNombre.Text.ToLower()) && R.APELLIDO1.ToLower().Contains(txtApellido1.Text.ToLower()) && R.APELLIDO2.ToLower().Contains(txtApellido2.Text.ToLower())).ToList();
                        // The local list above is used when the service finds no record for the
                        // user. It is a case-insensitive substring match on the name and both
                        // surnames, so empty boxes match everyone. Email is not used and the
                        // result is not ordered.
                        Session["ListadoUsuario"] = ListadoUsuario;
                        grdBuscar.DataSource = ListadoUsuario;
                        grdBuscar.DataBind();

                        lblNumRegistros.Text = string.Empty;
                        if (ListadoUsuario.Count > 0)
                        {                            
                            lblNumRegistros.Text = Resource.ResultadoBusqueda + " [" + ListadoUsuario.Count.ToString() + "  " +Resource.Registros + "]";
                        }                        
                    }
                }
            } else //Ya se ha cargado la variable de sesión con los usuarios y es más rápido filtar por ahi
            { 

                if (GetSessionObject("PERSONAS_SESION") != null)
                {
                    Perfiles = (DatoPersona[])GetSessionObject("PERSONAS_SESION");

                    // Same substring rules as the local search, ordered by first name.
                    List<DatoPersona> datoordenado = Perfiles.Where(R => R.NOMBRE.ToLower().Contains(txtNombre.Text.ToLower()) && R.APELLIDO1.ToLower().Contains(txtApellido1.Text.ToLower()) && R.APELLIDO2.ToLower().Contains(txtApellido2.Text.ToLower())).OrderBy(R => R.NOMBRE).ToList();

                    grdBuscar.DataSource = datoordenado;
                    grdBuscar.DataBind();
                    lblNumRegistros.Text = string.Empty;
                    if (datoordenado.Count() > 0)
                    {
                        lblNumRegistros.Text = Resource.ResultadoBusqueda + " [" + datoordenado.Count().ToString() + "  " + Resource.Registros + "]";
                    }

                    
                    Session["ListadoUsuario"] = datoordenado;
                }

            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Eventos

    /// <summary>
    /// Evento que cierra el modalform
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        // Registro del Script            
        StringBuilder queryString = new StringBuilder();
        StringWriter queryStringWriter = new StringWriter(queryString);

        queryStringWriter.WriteLine("<script>");
        queryStringWriter.WriteLine("window.parent.$.modal.close();");
        queryStringWriter.WriteLine("</script>");

        if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptActualizaTareas", queryStringWriter.ToString(), false);
    }

    /// <summary>
    /// Evento que busca los datos
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Buscar_Click(object sender, EventArgs e)
    {
        //Uso este método para que no ordene la busqueda   
        BuscarDatos("Descripcion");
    }

    /// <summary>
    /// Exportar a Excel
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Excel_Click(object sender, EventArgs e)
    {

        // ListadoUsuario is written by the searches. Before any search the export is refused with
        // a message.
        if (GetSessionObject("ListadoUsuario") == null)
        {
            this.MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            return;
        }

        // Permite recimir los datos que se van a exportar a la página que realiza la exportación 
        Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoUsuario"));

        // Registrar apertura de nueva ventana para la exportación de los datos a Excel
        StringBuilder queryString = new StringBuilder();
        StringWriter queryStringWriter = new StringWriter(queryString);

        queryStringWriter.WriteLine("<script>");
        queryStringWriter.WriteLine("var Top = (screen.availHeight - 650) / 2;");
        queryStringWriter.WriteLine("var Left = (screen.availWidth - 900) / 2;");
        // Same centring as the other pages: with availWidth 1300, Left = (1300 - 900) / 2 = 200.
        queryStringWriter.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
        queryStringWriter.WriteLine("</script>");

        if(!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ScriptExcel", queryStringWriter.ToString(), false);
    }

    /// <summary>
    /// Buscar Por Columna del GridView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OrdenarPor(object sender, EventArgs e)
    {
        // Direction is stored with a leading space, e.g. " desc".
        string IsAscending = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            IsAscending = GetSessionObject("IsAscending").ToString();
        }

        // Obtener cuál sería el propio "campo" a partir del que se ordena y el último aplicado
        string OrdenadoPorAnterior = "";

        if (Request.Params["TipoBusqueda"] != null)
        {
            // Buscar de la memoria cuál fue la última columna que se aplicó la ordenación
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            else
                OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
        }
        else if(GetSessionObject("OrdenadoPorAnterior") != null)
            OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();

        // campo de la presente ordenación
        String OrderBy = ((LinkButton)sender).CommandName.ToString();

        // Establecer la ordenación los datos

        // Caso de que la ordenación actual sea descendente
        if (IsAscending.StartsWith(" desc"))
        {
            // establecer la ordenado para caso de nueva ordenación
            SetSessionObject("IsAscending", " asc");
            IsAscending = " asc"; // en este punto se cambiará la ordenació para el caso que proceda recargar los datos
        }
        else
        // en caso contrario efectuar una ordenación descendente para campo seleccionado como partida para caso de nuevas ordenaciones, 
        {
            // establecer la ordenado para caso de nueva ordenación
            SetSessionObject("IsAscending", " desc");
            IsAscending = " desc"; // en este punto se cambiará la ordenació para el caso que proceda recargar los datos
        }

        // en caso de que el campo de ordenacion sea distinto de la ordenación anterior 
        // se restablece la ordenación por ascendente futuras busquedas
        if (OrderBy.ToLower() != OrdenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            IsAscending = " asc";
        }

        // E.g. CommandName "nombre" after a flip gives "nombre desc".
        string Order = ((LinkButton)sender).CommandName.ToString() + IsAscending;

        BuscarDatos(Order);
    }

    /// <summary>
    /// Evento del GridView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex + ");");

                    //Cargamos en el nombre el apellido
                    string Apellido1 = ((TextBox)e.Row.FindControl("txtApellido1")).Text;
                    string Apellido2 = ((TextBox)e.Row.FindControl("txtApellido2")).Text;
                    TextBox Nombre = ((TextBox)e.Row.FindControl("txtDescripcion"));
                    string valor = Nombre.Text;
                    // Shows the full name in one cell. An empty second surname leaves a trailing
                    // space, e.g. "Ana Ruiz ".
                    Nombre.Text = valor + " " + Apellido1 + " " + Apellido2;

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Cambio de página en el grid de búsqueda
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdBuscar.PageIndex = e.NewPageIndex;  //Establecemos la página                
        if (grdBuscar.EditIndex != -1)         //Cancelamos cambios en la edicion del elemento (este paso no es necesario)
        {
            grdBuscar.EditIndex = -1;        
        }        
        // Session holds an array or a list depending on which search path ran, and GridView binds
        // either.
        grdBuscar.DataSource = Session["ListadoUsuario"];
        grdBuscar.DataBind();                 //Realizamos el databind
    }
    #endregion    
}
