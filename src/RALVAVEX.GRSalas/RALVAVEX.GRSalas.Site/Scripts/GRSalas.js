// Funciones de cliente comunes de GRSalas.

// Envía un evento de cliente a la página por los campos __EVENTTARGET_FNC / __EVENTARGUMENT_FNC (ExecuteEvent).
function EjecutarEvento(destino, argumento) {
    var f = document.forms[0];
    f.__EVENTTARGET_FNC.value = destino;
    f.__EVENTARGUMENT_FNC.value = argumento == null ? '' : argumento;
    f.submit();
}

// Fila pulsada de una rejilla de búsqueda.
function FilaSeleccionada(fila) {
    EjecutarEvento('filaSeleccionada', fila);
}

// Abre una página en una ventana emergente (SimpleModal) de alto x ancho píxeles.
function AbrirEmergente(url, alto, ancho) {
    $.modal('<iframe src="' + url + '" style="border:0;width:' + ancho + 'px;height:' + alto + 'px"></iframe>');
}

// Mensaje (HTML) de aviso o de error devuelto por el servidor.
function MostrarMensaje(tipo, mensaje, ancho, alto) {
    $(function () {
        var div = $('<div class="mensaje mensaje-' + tipo + '"></div>').html(mensaje);
        div.append($('<input type="button" value="Aceptar" />').click(function () { $.modal.close(); }));
        $.modal(div, { containerCss: { width: ancho + 'px', minHeight: alto + 'px' } });
    });
}
