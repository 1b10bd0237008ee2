// Selección de horas con el ratón en la rejilla de disponibilidad de salas (Reserva.aspx, SeleccionarSala.aspx).
//
// Marcado que espera: cada fila de la rejilla tiene un DataList con ID "rptHora" (se busca el antecesor cuyo id
// contiene "rptHora": Mono añade sufijos "_0" a los id); cada elemento del DataList tiene un <asp:Label ID="lblHora">
// con la franja "HH:mm/HH:mm" y, detrás (mismo padre), la celda <asp:Panel ID="pnl"> a la que el servidor pone
// onmousedown="Principio('id')", onmouseup="Final('id')" y onmouseover="marcarCelda('id')".
// El formulario lleva onmouseup="vaciarVariableComienzo();" y el servidor puede emitir "numCeldas = N ;" (celdas por fila).
// Al soltar el ratón sobre una celda de la misma fila se llama a la función que define la página:
//     SeleccionHoras(celdaInicio, celdaFin)    (id de la primera y de la última celda, en orden)
// que puede usar HoraCelda(id) → "HH:mm/HH:mm" y FilaCelda(id) → fila (jQuery) de la rejilla que contiene la celda.
// colorSeleccionHoras: color con que se marcan las celdas mientras se arrastra (la página puede cambiarlo).
// Necesita jQuery.

var numCeldas;
var colorSeleccionHoras = 'rgb(90, 140, 230)';
var celdaComienzo = null;

// DataList rptHora de la celda (Mono añade sufijos "_0" a los id: se buscan por contenido).
function listaCelda(id) {
    return $('#' + id).parents('[id*=rptHora]').first();
}

// Celdas de la fila de la celda indicada.
function celdasFila(id) {
    return listaCelda(id).find('[onmousedown^=Principio]');
}

// Franja "HH:mm/HH:mm" de la celda.
function HoraCelda(id) {
    return $.trim($('#' + id).prevAll('[id*=lblHora]').first().text());
}

// Fila de la rejilla de salas que contiene la celda.
function FilaCelda(id) {
    return listaCelda(id).closest('tr');
}

// Devuelve a las celdas de la fila su color original.
function restaurarCeldas(celdas) {
    celdas.each(function () {
        var c = $(this);
        if (c.data('color') !== undefined) { c.add(c.children()).css('background-color', c.data('color')); c.children().css('color', c.data('color')); }
    });
}

// Empieza la selección en la celda pulsada.
function Principio(id) {
    celdaComienzo = id;
    marcarCelda(id);
}

// Marca las celdas entre la de comienzo y la indicada, si están en la misma fila.
function marcarCelda(id) {
    if (celdaComienzo == null) return;
    var celdas = celdasFila(celdaComienzo), a = celdas.index($('#' + celdaComienzo)), b = celdas.index($('#' + id));
    if (b < 0) return;
    restaurarCeldas(celdas);
    celdas.slice(Math.min(a, b), Math.max(a, b) + 1).each(function () {
        var c = $(this);
        if (c.data('color') === undefined) c.data('color', c.css('background-color'));
        c.add(c.children()).css({ 'background-color': colorSeleccionHoras, 'color': colorSeleccionHoras });
    });
}

// Termina la selección en la celda donde se suelta el ratón y la entrega a la página.
function Final(id) {
    if (celdaComienzo == null) return;
    var celdas = celdasFila(celdaComienzo), a = celdas.index($('#' + celdaComienzo)), b = celdas.index($('#' + id));
    celdaComienzo = null;
    if (b < 0) { restaurarCeldas(celdas); return; }
    SeleccionHoras(celdas[Math.min(a, b)].id, celdas[Math.max(a, b)].id);
}

// Ratón soltado fuera de una celda: se anula la selección en curso.
function vaciarVariableComienzo() {
    if (celdaComienzo != null) restaurarCeldas(celdasFila(celdaComienzo));
    celdaComienzo = null;
}
