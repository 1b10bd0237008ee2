/*
 * Code-behind for a room search page. On first load it fills the country, building and
 * resource-type filter lists, then runs a search sorted by description, and it can restore a
 * filter saved in session when the user returns from the room page with existeFiltro set. Session
 * keys carry the sort column, the sort direction (" asc" or " desc" with a leading space), the
 * last result list used for paging and Excel export, and the saved filter. When the request has
 * TipoBusqueda=lista, the page runs inside a parent window's modal: a row click and the exit
 * button send script to the parent instead of redirecting.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using RALVAVEX.GRSalas.BC;
using System.Text;
using System.IO;

public class BuscarSala : PageBase
    {
        /// <summary>
        /// Server control references, filled in by ASP.NET from the controls with the same IDs in
        /// the page markup; every method below reads the current filter values from them.
        /// </summary>
        protected Includes_Toolbar ToolbarBusqueda;
        protected Includes_Controles_RalsaraTexto txtSala;
        protected CheckBox chkBaja;
        protected DropDownList cboPais;
        protected DropDownList cboEdificio;
        protected DropDownList cboTipoRecurso;
        protected DropDownList cboTipoSala;
        protected DropDownList cboVideoAudio;
        protected Label lblNumRegistros;
        protected GridView grdBuscar;

        #region "Eventos Pagina"
        protected void Page_Load(object sender, EventArgs e)
        {
            // A new session has none of the session values this page reads (language, country
            // list, sort state), so it redirects before any of them is used; Redirect with one
            // argument ends the response here.
            if (Session.IsNewSession)
            {
                Response.Redirect("SessionTimeOut.aspx");
            }
            CompruebaUsuario();

            EstablecerApariencia();
            // Runs on every request, before the first-load initialisation, so a row click posted
            // back is handled against the grid rows rebuilt from view state. A missing target
            // comes in as null, which matches no case in the switch.
            ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
           

            
            // Initialisation and the first search run only on the first request; postbacks rely on
            // view state and on the grid events.
            if (!Page.IsPostBack)
            {
                /*20/06/2012 Se necesita recibir el parámetro "dentro de la SESSION"
                 de la cookie, ya que cuando se pasa en el request se pierde en la segunda recarga de la página*/

                if (Request.Params["TipoBusqueda"] != null)
                {
                    // In list mode the list-specific previous sort column starts as "descripcion",
                    // so the first click on a column whose CommandName is Descripcion in any
                    // casing counts as the same column and toggles to descending rather than
                    // resetting to ascending.
                    if (Request.Params["TipoBusqueda"].ToString() == "lista")
                    {
                        SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
                        
                    }
                }

                //Metodo para inicializar los campos de la página
                InicializarCampos();

                //Buscar los datos de acuerdo a los criterios definidos por el usuario
                BuscarDatos("Descripcion");

                //Si se pasa el valor de existeFiltro es que se ha activado la opción
                //"Mantener los criterios de búsqueda" 
                if (Request.Params["existeFiltro"] != null)
                {
                    // Any existeFiltro value other than "false" tries to restore the saved filter.
                    // That restore runs a second search after the default one above, so the grid
                    // ends with the restored criteria.
                    if (Request.Params["existeFiltro"].ToString() == "false")
                    {
                        //Reseteamos el filtro anterior de la sesión
                        SetSessionObject("FiltroAnterior", null);
                    }
                    else
                    {

                        //si existe algún filtro almacenado en la sesión entrara aquí
                        EstablecerFiltro();
                    }
                }
            }

        }
        #endregion

        #region "Metodos"
        /// <summary>
        /// Fills the resource-type and country lists and the building list that depends on the
        /// country, then resets the sort state to ascending with no previous column. Any exception
        /// is rethrown as a new Exception that keeps only the message.
        /// </summary>
        private void InicializarCampos()
        {
            try
            {
                //Tipo de Idioma
                string tIdioma =  GetSessionObject("IDIOMA").ToString();

                // Stays 0 unless the language lookup supplies an id, and that id is what the
                // resource-type list is fetched with.
                int id_IDIOMA = 0;

                IDIOMA idioma = new IDIOMA(tIdioma);
                if (idioma != null)
                {
                    id_IDIOMA = idioma.ID_IDIOMA;
                }


                cboTipoRecurso.DataSource = TIPO_RECURSO.Listar_LeftJoin(id_IDIOMA);
                cboTipoRecurso.DataValueField = "Codigo";
                cboTipoRecurso.DataTextField = "Descripcion";
                cboTipoRecurso.DataBind();
                cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Todos.ToString(), ""));


                // The country list is read from the session under PAISES_SESION, not from the
                // database. Row binding later reads the same array to turn country ids into names.
                DatoPais[] tempListaPaises = (DatoPais[])GetSessionObject("PAISES_SESION");
                    
                if (tempListaPaises != null)
                {
                    cboPais.Items.Clear();
                    cboPais.DataSource = tempListaPaises;
                    cboPais.DataValueField = "ID_PAIS";
                    cboPais.DataTextField = "DESC_PAIS";
                    cboPais.DataBind();
                    cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, ""));
                }
                else
                {
                    cboPais.Items.Clear();
                    cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, "-1"));
                    
                }
                //Relleno edificios
                RellenaEdificios(cboPais.SelectedValue);

                //Establecemos el sentido de ordenacion a ascendente
                SetSessionObject("IsAscending", " asc");
                // An empty previous column makes the grid header show no sort marker until the
                // user sorts by a column.
                SetSessionObject("OrdenadoPorAnterior", "");

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the building list for a country id given as a string. An empty id lists all
        /// buildings; any other value must parse as an int or int.Parse throws.
        /// </summary>
        private void RellenaEdificios(string idPais)
        {
            try
            {
                cboEdificio.Items.Clear();

                //Establecemos el filtrado de edificios segun el país
                if (idPais != string.Empty)
                {
                    // For a given country, the buildings come from EDIFICIO.ListarEdificios with
                    // an empty name, false, the parsed country id and null.
                    cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null); ;
                }
                else
                {
                    // With no country, the list binds straight to the whole EDIFICIO table, opened
                    // through a data context on the "conex" connection string.
                    DataLinqDataContext dlc = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());
                    cboEdificio.DataSource = dlc.EDIFICIO;
                }

                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Todos, ""));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Only refills the buildings. The grid keeps its results until the next search.
        /// </summary>
        protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
        {
            RellenaEdificios(cboPais.SelectedValue);
        }

        /// <summary>
        /// Sets the page title and the toolbar title to the same localised text, looked up through
        /// rmGlobal with the key BusquedaSalas.
        /// </summary>
        private void EstablecerApariencia()
        {
            Page.Title = base.rmGlobal("BusquedaSalas");

            ToolbarBusqueda.Titulo = base.rmGlobal("BusquedaSalas");

        }

        /// <summary>
        /// Event handler method for the server-side event.
        /// Handler for getting the event target and its parameter.
        /// </summary>
        /// <param name="eventTarget">Target of the Client Event that occurred.</param>
        /// <param name="eventArg">Argument passed along with this event.</param>
        public void ExecuteEvent(string eventTarget, string eventArg)
        {
            // A null target also passes this test, since null is not equal to an empty string, and
            // then matches no case.
            if (eventTarget != string.Empty)
            {
                //Se ha producido el evento asociado al control
                switch (eventTarget)
                {
                    // The argument for this target is a grid row index as text, the same value the
                    // row onclick handler writes out during row binding.
                    case "filaSeleccionada":
                        string fila = eventArg;
                        SeleccionRegistro(fila);
                        break;

                }
            }
        }

        /// <summary>
        /// Turns a clicked row into an action. In list mode with Fnc_Actualiza_Busqueda set, it
        /// sends the room id back to the parent window and closes the modal. In list mode without
        /// that parameter it does nothing. Otherwise it opens the room page.
        /// </summary>
        private void SeleccionRegistro(string idFila)
        {

            //Obtenemos el objeto SALA seleccionado
            string idSala = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

            // The row index and the hidden txtCodigo text box are read above, outside this try, so
            // a bad index or a missing control surfaces with its own exception type.
            try
            {
                if(Request.Params["TipoBusqueda"]!=null)
                {
                    if (Request.Params["TipoBusqueda"].ToString() == "lista")
                    {
                        if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            System.IO.StringWriter tw = new StringWriter(sb);
                            tw.WriteLine("<script>");
                            string tAccion = Request.Params["Fnc_Actualiza_Busqueda"].ToString();
                            switch (tAccion)
                            {
                              
                                // Only the ActualizaUsuario action adds a call to the parent. Any
                                // other action value still closes the modal, with no update call.
                                case "ActualizaUsuario":
                                    // The room id is written into the script unquoted, so the
                                    // parent function receives it as a JavaScript literal.
                                    tw.WriteLine("window.parent.ActualizaBusquedaAbogado(" + idSala + ",'ActualizaAbogado');");
                                    break;
                                
                            }

                            tw.WriteLine("window.parent.$.modal.close();");
                           

                            tw.WriteLine("</script>");
                            // Registration is skipped when a client script block with this key is
                            // already registered on the page.
                            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                            {
                                // A startup script is used so the script runs after the page, or
                                // the partial postback, has loaded in the frame.
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID +  "ScriptActualizaTareasBusq", tw.ToString(), false);
                            }
                        }

                    }
                    else
                    {
                        AbrirEdicion(idSala);
                    }
                }
                else
                {
                    AbrirEdicion(idSala);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }

        }

        /// <summary>
        /// Saves the current filter first, so Sala.aspx can send the user back with
        /// existeFiltro=true and EstablecerFiltro can restore the same criteria, sort and page.
        /// </summary>
        private void AbrirEdicion(string id)
        {
            try
            {
                //Guardar los filtros 
                GuardarFiltro();

                // The room page reads the selected room id from the session under the key ID
                // rather than from the query string.
                SetSessionObject("ID", id);

                //Redirigimos a la página de Edición/Consulta de la Sala
                Response.Redirect("Sala.aspx?existeFiltro=true", false);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Runs a search with the current filter controls and the given sort expression. It binds
        /// the grid, stores the result under ListadoSala for paging and Excel export, and shows the
        /// row count. It also resets the stored sort state to ascending with no column, so callers
        /// that want a different sort must set it again afterwards.
        /// </summary>
        private void BuscarDatos(string OrdenadoPor)
        {
            try
            {

                // Empty dropdown values become null, meaning "any". Non-empty values must parse,
                // so a room-type value must be exactly one character for char.Parse.
                int? idPais = null;
                if (cboPais.SelectedValue != string.Empty)
                {
                    idPais = int.Parse(cboPais.SelectedValue);
                }

                int? idEdificio = null;
                if (cboEdificio.SelectedValue != string.Empty)
                {
                    idEdificio = int.Parse(cboEdificio.SelectedValue);
                }

                char? idTipoSala = null;
                if (cboTipoSala.SelectedValue != string.Empty)
                {
                    idTipoSala = char.Parse(cboTipoSala.SelectedValue);
                }

                int? idTipoRecurso = null;
                if (cboTipoRecurso.SelectedValue != string.Empty)
                {
                    idTipoRecurso = int.Parse(cboTipoRecurso.SelectedValue);
                }

                bool? tVideo = null;
                bool? tAudio = null;

                // The value "a" sets only tVideo, and any other non-empty value sets only tAudio.
                // An empty value leaves both null.
                if (cboVideoAudio.SelectedValue != string.Empty)
                {
                    if (cboVideoAudio.SelectedValue.ToLower() == "a")
                    {
                        tVideo = true;    
                    }
                    else
                    {
                        tAudio = true;
                    }
                }



                //Establecemos el sentido de ordenacion a ascendente
                SetSessionObject("IsAscending", " asc");
                SetSessionObject("OrdenadoPorAnterior", "");


                // OrdenadoPor is handed to SALA.Listar as it is. It can be a bare column name such
                // as "Descripcion", or column plus direction as built by EstablecerFiltro and
                // OrdenarPor.
                var p = SALA.Listar(txtSala.Text, idPais, idEdificio, 
                                    idTipoSala,idTipoRecurso,chkBaja.Checked,
                                    tVideo,tAudio,OrdenadoPor);


                grdBuscar.DataSource = p;
                // Stored so that paging and the Excel export reuse this exact result set instead
                // of searching again.
                Session["ListadoSala"] = p; 

                // PageCount here still reflects the previous binding. Resetting to page 0 before
                // DataBind makes each new search start at the first page.
                if (grdBuscar.PageCount > 0)
                {
                    grdBuscar.PageIndex = 0;
                }

                grdBuscar.DataBind();

                lblNumRegistros.Text = String.Empty;
                // Count() is evaluated on the result twice. With no rows the label stays empty
                // instead of showing a count of zero.
                if (p.Count() > 0)
                {
                    lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + p.Count() + "  " + Resources.Resource.Registros + "]";
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }
        #endregion

        #region "Eventos Controles"
        /// <summary>
        /// In modal mode only the parent modal is closed, through a startup script. Otherwise the
        /// stored result list is dropped and the user goes to Default.aspx; Redirect with one
        /// argument ends the response.
        /// </summary>
        protected void Salir_Click(object sender, EventArgs e)
        {
            if(Request.Params["TipoBusqueda"]!=null)
            {
                StringBuilder sb = new StringBuilder();
                System.IO.StringWriter tw = new StringWriter(sb);
                tw.WriteLine("<script>");
                
                    tw.WriteLine("window.parent.$.modal.close();");
                  

                tw.WriteLine("</script>");
                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                {
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptActualizaTareas", tw.ToString(), false);
                }
            }
            else
            {
                //Eliminar la variable de session que almacena la lista de salas
                Session.Remove("ListadoSala");
                Response.Redirect("Default.aspx");    
            }
                
            
        }

        //Imagen -> Nueva busqueda
        protected void Buscar_Click(object sender, EventArgs e)
        {
            //Buscamos los datos con los criterios pasados por el usuario
            BuscarDatos("Descripcion");
        }

        //Botón Nuevo
        protected void Nuevo_Click(object sender, EventArgs e)
        {
            // The filter is saved before leaving, as with row selection, so a return with
            // existeFiltro=true restores it.
            GuardarFiltro();

            Response.Redirect("Sala.aspx?existeFiltro=true");
        }

        //Imagen Excel para exportar los resultados de la búsqueda
        protected void Excel_Click(object sender, EventArgs e)
        {
            // ListadoSala exists only after a search or sort in this session, so without it there
            // is nothing to export.
            if (GetSessionObject("ListadoSala") == null)
            {
                this.MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            }
            else
            {
                // The results are copied to a session key, and the popup page opened below can
                // read them from there.
                Session.Add("__dataToExportToExcel__", this.GetSessionObject("ListadoSala"));

                StringBuilder sb = new StringBuilder();
                System.IO.StringWriter tw = new StringWriter(sb);
                tw.WriteLine("<script>");


                // Centres a 900x650 popup. For example, with an available height of 1050 the top
                // is (1050 - 650) / 2 = 200.
                tw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
                tw.WriteLine("var Left = (screen.availWidth - 900) / 2;");

                tw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");

                tw.WriteLine("</script>");
                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
                {
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ScriptExcel", tw.ToString(), false);
                }


            }

        }

        /// <summary>
        /// Snapshots every filter control, the current sort column and direction, and the grid page
        /// into a FiltroSala object stored under FiltroAnterior. Empty dropdown values are stored
        /// as null for the numeric ids and as empty strings for room type and audio/video.
        /// </summary>
        private void GuardarFiltro()
        {
            try
            {
                FiltroSala tempFiltro = new FiltroSala();
                tempFiltro.NOMBRE_SALA = txtSala.Text;
                if (cboPais.SelectedValue != string.Empty)
                {
                    tempFiltro.ID_PAIS = int.Parse(cboPais.SelectedValue);
                }
                else
                {
                    tempFiltro.ID_PAIS = null;
                }

                if (cboEdificio.SelectedValue != string.Empty)
                {
                    tempFiltro.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
                }
                else
                {
                    tempFiltro.ID_EDIFICIO = null;
                }
                
                if (cboTipoRecurso.SelectedValue != string.Empty)
                {
                    tempFiltro.ID_TIPO_RECURSO = int.Parse(cboTipoRecurso.SelectedValue);
                }
                else
                {
                    tempFiltro.ID_TIPO_RECURSO = null;
                }
                tempFiltro.ID_TIPO_SALA = cboTipoSala.SelectedValue;
                tempFiltro.ID_VIDEO_AUDIOVISUAL = cboVideoAudio.SelectedValue;

                tempFiltro.BAJA = chkBaja.Checked;

                if (GetSessionObject("OrdenadoPorAnterior") != null)
                {
                    tempFiltro.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();
                }
                else
                {
                    tempFiltro.OrderColumn = "";
                }

                if (GetSessionObject("IsAscending") != null)
                {
                    // Any stored direction other than exactly " asc" is saved as " desc". A
                    // missing value defaults to ascending.
                    if (GetSessionObject("IsAscending").ToString() == " asc")
                    {
                        tempFiltro.OrderDirection = " asc";
                    }
                    else
                    {
                        tempFiltro.OrderDirection = " desc";
                    }
                }
                else
                {
                    tempFiltro.OrderDirection = " asc";
                }

                //Guardamos la página que esta activa
                tempFiltro.PageIndex = grdBuscar.PageIndex;

                // The same session key is cleared by Page_Load when existeFiltro=false and by
                // EstablecerFiltro after a restore, so a snapshot is used at most once.
                SetSessionObject("FiltroAnterior", tempFiltro);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Puts a saved FiltroSala back into the controls, searches with its sort, then moves to
        /// its saved page. The country must be selected and the buildings refilled before the
        /// building is selected, because the building list depends on the country.
        /// </summary>
        private void EstablecerFiltro()
        {
            try
            {
                //Nada mas entrar en la pagina se mira si el objeto de sesión FiltroAnterior
                //tiene algún valor, en caso afirmativo estableceremos dichos valores
                if (GetSessionObject("FiltroAnterior") != null)
                {
                    FiltroSala tempFiltro = (FiltroSala)GetSessionObject("FiltroAnterior");

                    // NOMBRE_SALA is dereferenced with ToString, so a saved filter with a null
                    // name throws here.
                    txtSala.Text = tempFiltro.NOMBRE_SALA.ToString();

                    if (tempFiltro.ID_PAIS.HasValue)
                    {
                        cboPais.SelectedValue = tempFiltro.ID_PAIS.Value.ToString();
                    }
                    else
                    {
                        cboPais.SelectedValue = "";
                    }
                    RellenaEdificios(cboPais.SelectedValue);

                    if (tempFiltro.ID_EDIFICIO.HasValue)
                    {
                        cboEdificio.SelectedValue = tempFiltro.ID_EDIFICIO.Value.ToString();
                    }
                    else
                    {
                        cboEdificio.SelectedValue = "";
                    }


                    if (tempFiltro.ID_TIPO_RECURSO.HasValue)
                    {
                        cboTipoRecurso.SelectedValue = tempFiltro.ID_TIPO_RECURSO.Value.ToString();
                    }
                    else
                    {
                        cboTipoRecurso.SelectedValue = "";
                    }

                    cboTipoSala.SelectedValue = tempFiltro.ID_TIPO_SALA;
                    cboVideoAudio.SelectedValue = tempFiltro.ID_VIDEO_AUDIOVISUAL;
                    
                    
                    chkBaja.Checked= tempFiltro.BAJA;
                    
                    // An empty saved column or direction falls back to "Descripcion" and " asc".
                    string tColumnaOrdenada = "Descripcion";
                    
                    if (tempFiltro.OrderColumn != string.Empty)
                    {
                        tColumnaOrdenada = tempFiltro.OrderColumn;
                    }

                    string tSentidoOrdenacion = " asc";
                    if (tempFiltro.OrderDirection != string.Empty)
                    {
                        tSentidoOrdenacion = tempFiltro.OrderDirection;
                    }

                    // The direction already starts with a space, so for example "Descripcion" with
                    // " desc" gives "Descripcion  desc", with two spaces.
                    tColumnaOrdenada = tColumnaOrdenada + " " + tSentidoOrdenacion;

                    // BuscarDatos resets the sort session values and the page index, so the lines
                    // after it must put the saved ones back.
                    BuscarDatos(tColumnaOrdenada);

                    //Establecemos que hay que ir a la misma página y ordenación
                    //que estabamos en el filtro anterior (BuscarDatos vuelve a la primera)
                    SetSessionObject("OrdenadoPorAnterior", tempFiltro.OrderColumn);
                    SetSessionObject("IsAscending", tSentidoOrdenacion);
                    // The grid still holds the data source bound by BuscarDatos, so rebinding
                    // shows the saved page of the same results.
                    grdBuscar.PageIndex = tempFiltro.PageIndex;
                    grdBuscar.DataBind();

                    //Dejamos de mantener la posición de búsqueda 
                    //(debido a que no sabemos desde que página de la aplicación vienen)
                    SetSessionObject("FiltroAnterior", null);

                }

            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }
        #endregion



        #region "Eventos GridView"
        //Eventos cuando se quiere ordenar por una columna un GridView
        public void OrdenarPor(object sender, System.EventArgs e)
        {

           string isAscending= " asc";
           if (GetSessionObject("IsAscending") != null)
           {
               isAscending = GetSessionObject("IsAscending").ToString();
           }


           string OrdenadoPorAnterior = "";
           // List mode keeps its previous column under a separate key, so sorting inside the modal
           // does not disturb the value the normal page uses.
           if (Request.Params["TipoBusqueda"] != null)
           {
               if (Request.Params["TipoBusqueda"].ToString() == "lista")
               {
                   OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
               }
               else
               {
                   OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
               }
           }
           else
           {
               if (GetSessionObject("OrdenadoPorAnterior") != null)
                {
                    OrdenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();

                }
           }
            
            // The column name comes from the clicked LinkButton's CommandName, so the sender must
            // be a LinkButton.
            string OrdenadoPor = ((LinkButton)sender).CommandName.ToString();


            if (isAscending.StartsWith(" desc"))
            {
                //Asignamos el valor a la variable de sesión "IsAscending" que va a definir el sentido de la ordenación
                SetSessionObject("IsAscending", " asc");
                isAscending = " asc";
            }
            else
            {
                //Asignamos el valor a la variable de sesión "IsAscending" que va a definir el sentido de la ordeanción
                SetSessionObject("IsAscending", " desc");
                isAscending = " desc";
            }

            // The comparison ignores case, so a CommandName of "Descripcion" matches the
            // "descripcion" set when list mode starts.
            if (OrdenadoPor.ToLower() != OrdenadoPorAnterior.ToLower())
            {
                //Asignamos el valor a la variable de sesión "IsAscending" que va a definir el sentido de la ordenación
                SetSessionObject("IsAscending", " asc");
                isAscending = " asc";
            }

            // Column plus direction, for example "Descripcion desc", since the direction starts
            // with a space.
            string ordenacion = ((LinkButton)sender).CommandName.ToString() + isAscending;

            

            int? idPais = null;
            if (cboPais.SelectedValue != string.Empty)
            {
                idPais = int.Parse(cboPais.SelectedValue);
            }

            int? idEdificio = null;
            if (cboEdificio.SelectedValue != string.Empty)
            {
                idEdificio = int.Parse(cboEdificio.SelectedValue);
            }

            char? idTipoSala = null;
            if (cboTipoSala.SelectedValue != string.Empty)
            {
                idTipoSala = char.Parse(cboTipoSala.SelectedValue);
            }

            int? idTipoRecurso = null;
            if (cboTipoRecurso.SelectedValue != string.Empty)
            {
                idTipoRecurso = int.Parse(cboTipoRecurso.SelectedValue);
            }

            // The column is stored after the direction is worked out, so the next click compares
            // against this one.
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    SetSessionObject("OrdenadoPorAnteriorLista", OrdenadoPor);
                }
                else
                {
                    SetSessionObject("OrdenadoPorAnterior", OrdenadoPor);
                }
            }
            else
            {
                SetSessionObject("OrdenadoPorAnterior", OrdenadoPor);
            }


           bool? tVideo = null;
           bool? tAudio = null;
           if (cboVideoAudio.SelectedValue != string.Empty)
           {
               if (cboVideoAudio.SelectedValue.ToLower() == "a")
               {
                   tVideo = true;    
               }
               else
               {
                   tAudio = true;
               }
           }


            // Unlike BuscarDatos, this does not reset the page index or update the record count
            // label. The grid stays on its current page.
            var p = SALA.Listar(txtSala.Text, idPais, idEdificio,
                    idTipoSala, idTipoRecurso, chkBaja.Checked,
                    tVideo, tAudio, ordenacion);

            grdBuscar.DataSource = p;
            Session["ListadoSala"] = p; 

            grdBuscar.DataBind();

        }

        /// <summary>
        /// Marks the sorted column in the header and dresses each data row. Data rows get hover
        /// colours and a click handler carrying the row index, country ids are replaced with "[id]
        /// name", and room-type codes are replaced with localised names.
        /// </summary>
        protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                switch (e.Row.RowType)
                {

                    case DataControlRowType.Header:


                        // Only the normal-mode column key is checked, so a sort stored under the
                        // list-mode key leaves the header unmarked.
                        if (GetSessionObject("OrdenadoPorAnterior") != null && GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                        {
                            for (int i = 0; i <= e.Row.Cells.Count - 1; i = i + 1)
                            {
                                // Every header cell must have a LinkButton at Controls[1], or the
                                // cast or the index fails.
                                string orderBy = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;

                                // Uses Contains rather than equality, so a stored column that is a
                                // substring of several CommandNames marks each of those columns.
                                if (orderBy.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
                                {
                                    // The stored direction is " asc" or " desc". Trimming and
                                    // lowercasing turns it into the CSS class name applied to the
                                    // cell.
                                    if (GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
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
                        e.Row.Style.Add("cursor", "hand");
                        e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                        // The row index written here is what ExecuteEvent receives as the
                        // filaSeleccionada argument and what SeleccionRegistro uses to index
                        // grdBuscar.Rows.
                        e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex + ");");

                         string idPais= ((TextBox)e.Row.FindControl("txtIdPais")).Text;
                         if (idPais != string.Empty)
                         {

                             DatoPais[] listadoPaises = (DatoPais[])GetSessionObject("PAISES_SESION");
                             

                             // With no country list in session, an empty array is searched
                             // instead, so the name is null and the text box shows only "[id]  ".
                             string tDescPais = (listadoPaises ?? new DatoPais[0]).Where(r => r.ID_PAIS == int.Parse(idPais)).Select(r => r.DESC_PAIS).FirstOrDefault();

                             ((TextBox)e.Row.FindControl("txtDescPais")).Text = "[" + idPais + "]  " + tDescPais;
                         }



                        string idTipoSala = ((TextBox)e.Row.FindControl("txtTipoSala")).Text;
                        // Codes N, F and E are replaced by localised names. Any other code is left
                        // as stored.
                        switch (idTipoSala)
                        {
                            case "N":
                                ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Normal;
                                break;
                            case "F":
                                ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Formacion;
                                break;
                            case "E":
                                ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Especial;
                                break;
                        }

                        break;


                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rebinds from the session list rather than searching again, so paging keeps the filter
        /// and sort of the last search or sort.
        /// </summary>
        protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            grdBuscar.PageIndex = e.NewPageIndex;

            if (grdBuscar.EditIndex != -1)
            {
                grdBuscar.EditIndex = -1;
            }

            // bind Grid
            grdBuscar.DataSource =  Session["ListadoSala"];
            grdBuscar.DataBind();

        }
        #endregion

        /// <summary>
        /// Picking a building selects that building's country. Single throws unless exactly one
        /// building has the id. The building list itself is not refilled.
        /// </summary>
        protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Obtén el valor seleccionado del DropDownList
            string valorSeleccionado = ((ListControl)sender).SelectedValue;

            // Si el valor seleccionado no está vacío -> "Todos"
            if (!string.IsNullOrEmpty(valorSeleccionado))
            {
                // Establece el valor en otro DropDownList
                DataLinqDataContext dlc = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

                EDIFICIO edificio = dlc.EDIFICIO.Single(s => s.ID_EDIFICIO == int.Parse(valorSeleccionado));
                
    
                cboPais.SelectedValue = edificio.ID_PAIS.ToString(); // Asigna el valor a otro DropDownList
            }

        }

        /// <summary>
        /// Typed access to the current request's profile, cast to DefaultProfile.
        /// </summary>
        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)Context.Profile;
            }
        }

        /// <summary>
        /// Returns the running application instance as the Global.asax type, or null if it is not
        /// of that type.
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return HttpContext.Current.ApplicationInstance as ASP.global_asax;
            }
        }
    }
