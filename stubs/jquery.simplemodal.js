// Stand-in del plugin jQuery SimpleModal (no servido por ningún registro): $.modal(contenido) muestra el contenido en una
// ventana modal sobre la página y $.modal.close() la cierra; solo lo que llama GRSalas.
(function ($) {
    $.modal = function (contenido, opciones) {
        $.modal.close();
        opciones = opciones || {};
        var fondo = $('<div id="simplemodal-overlay"></div>').css({ position: 'fixed', left: 0, top: 0, width: '100%', height: '100%', background: '#000', opacity: 0.5, zIndex: 1000 });
        var ventana = $('<div id="simplemodal-container"></div>').css({ position: 'fixed', left: '50%', top: '10%', transform: 'translateX(-50%)', background: '#fff', padding: '8px', zIndex: 1001, maxWidth: '95%' });
        ventana.css(opciones.containerCss || {});
        ventana.append(contenido);
        $('body').append(fondo, ventana);
    };
    $.modal.close = function () {
        $('#simplemodal-overlay, #simplemodal-container').remove();
    };
})(jQuery);
