/*
 * Integration tests of the BC entities against the database. Each test creates its own rows
 * through the helpers below, saves them, reads them back through the id constructors and checks
 * fields, loaded parents and child lists. It then edits or deletes the rows and reads them again.
 * Most rows stay in the database afterwards, so every name carries the suffix from Unico, and
 * searches filtered by that suffix see only the rows of the current run. The Sitio collection
 * makes xUnit run these tests one at a time with the other classes in that collection, not in
 * parallel.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Dynamic;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests.BC
{
    /// <summary>
    /// Capa de datos: las entidades se guardan y se vuelven a leer de PostgreSQL con sus hijos; búsquedas y borrados.
    /// </summary>
    [Collection("Sitio")]
    public class DatosTests
    {
        /// <summary>
        /// Takes the first 10 of the 32 hex digits of a new GUID. Passed as the text filter of
        /// Listar, it matches only the rows named in the same test.
        /// </summary>
        private static string Unico() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// The time zone is the first entry of TIME_ZONE.Lista(), so at least one time zone must
        /// already exist. The building is saved before it is returned because callers read its
        /// ID_EDIFICIO.
        /// </summary>
        private static EDIFICIO NuevoEdificio(string nombre, int idPais = 34)
        {
            EDIFICIO e = new EDIFICIO { DESC_EDIFICIO = nombre, ID_PAIS = idPais, ID_TIME_ZONE = TIME_ZONE.Lista()[0].ID_TIME_ZONE };
            e.Guardar();
            return e;
        }

        private static SALA NuevaSala(string nombre, EDIFICIO edificio, params int[] tiposRecurso)
        {
            SALA s = new SALA { DESC_SALA = nombre, TIPO_SALA = 'N', RESERVABLE = true, CAPACIDAD = 8, EDIFICIO = new EDIFICIO { ID_EDIFICIO = edificio.ID_EDIFICIO } };
            foreach (int t in tiposRecurso)
            {
                s.SALA_TIPO_RECURSO.Add(new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = t, EMAIL_RESPONSABLE = "r" + t + "@grsalas.es" });
            }
            s.Guardar();
            return s;
        }

        private static TIPO_RECURSO NuevoTipoRecurso(string desc)
        {
            TIPO_RECURSO t = new TIPO_RECURSO { DESC_TIPO_RECURSO = desc };
            // Adds one description for each language in IDIOMA.ListaByID, as the description plus
            // a space plus the language code, such as "Cafe x en-GB". The tests below count these
            // descriptions and match their text.
            foreach (IDIOMA i in IDIOMA.ListaByID())
            {
                t.TIPO_RECURSO_IDIOMA.Add(new TIPO_RECURSO_IDIOMA { IDIOMA = i, DESC_TIPO_RECURSO = desc + " " + i.COD_IDIOMA });
            }
            t.Guardar();
            return t;
        }

        [Fact]
        public void Sala_SeGuardaConRecursosEImagen_YQuitarUnRecursoLoBorra()
        {
            string u = Unico();
            TIPO_RECURSO t1 = NuevoTipoRecurso("Proyector " + u), t2 = NuevoTipoRecurso("Pizarra " + u);
            SALA s = NuevaSala("Sala " + u, NuevoEdificio("Edificio " + u), t1.ID_TIPO_RECURSO, t2.ID_TIPO_RECURSO);
            // The room is saved a second time with an image to check that an update stores the
            // bytes.
            s.IMAGEN = new byte[] { 1, 2, 3 };
            s.Guardar();

            SALA leida = new SALA(s.ID_SALA);
            Assert.Equal("Sala " + u, leida.DESC_SALA);
            Assert.Equal('N', leida.TIPO_SALA);
            Assert.Equal(new byte[] { 1, 2, 3 }, leida.IMAGEN.ToArray());
            Assert.Equal("Edificio " + u, leida.EDIFICIO.DESC_EDIFICIO);
            Assert.NotNull(leida.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE);
            // Also checks that the resource types come back in the order they were added.
            Assert.Equal(new[] { t1.ID_TIPO_RECURSO, t2.ID_TIPO_RECURSO }, leida.SALA_TIPO_RECURSO.Select(r => r.ID_TIPO_RECURSO));

            // Removing the first child and saving must delete that row, so a fresh read leaves
            // only t2.
            leida.SALA_TIPO_RECURSO.RemoveAt(0);
            leida.Guardar();
            Assert.Equal(new[] { t2.ID_TIPO_RECURSO }, new SALA(s.ID_SALA).SALA_TIPO_RECURSO.Select(r => r.ID_TIPO_RECURSO));
            // Reading an id that has no row is expected not to throw and to leave ID_SALA at
            // int.MinValue.
            Assert.Equal(int.MinValue, new SALA(int.MinValue).ID_SALA);
        }

        [Fact]
        public void TipoRecurso_SeGuardaConDescripcionPorIdioma()
        {
            string u = Unico();
            TIPO_RECURSO t = NuevoTipoRecurso("Cafe " + u);
            IDIOMA ingles = new IDIOMA("en-GB");

            TIPO_RECURSO leido = new TIPO_RECURSO(t.ID_TIPO_RECURSO);
            // There is one description per language, and the en-GB entry loads its IDIOMA with the
            // description "English".
            Assert.Equal(IDIOMA.ListaByID().Count, leido.TIPO_RECURSO_IDIOMA.Count);
            Assert.Equal("English", leido.TIPO_RECURSO_IDIOMA.Single(d => d.ID_IDIOMA == ingles.ID_IDIOMA).IDIOMA.DESC_IDIOMA);
            Assert.Contains(TIPO_RECURSO.Listar_LeftJoin(ingles.ID_IDIOMA), f => f.Codigo == t.ID_TIPO_RECURSO && f.Descripcion == "Cafe " + u + " en-GB");
        }

        [Fact]
        public void Borrar_ConRelacionesDaDeBaja_SinRelacionesElimina()
        {
            string u = Unico();
            TIPO_RECURSO t = NuevoTipoRecurso("Tv " + u);
            EDIFICIO e = NuevoEdificio("Edificio " + u);
            SALA usada = NuevaSala("Usada " + u, e, t.ID_TIPO_RECURSO), libre = NuevaSala("Libre " + u, e);

            // t counts as related because the room usada uses it, and e because it holds rooms.
            // The room libre has no reservations or resources.
            Assert.True(t.ExisteRelacion());
            Assert.True(e.ExisteRelaciones());
            Assert.False(libre.ExisteRelaciones());
            libre.Borrar();
            // An unrelated room is really deleted: reading its id again gives an empty room whose
            // ID_EDIFICIO is 0.
            Assert.Equal(0, new SALA(libre.ID_SALA).ID_EDIFICIO);

            RESERVA r = new RESERVA { FECHA_INI = DateTime.Today, FECHA_FIN = DateTime.Today, HORA_INI = TimeSpan.FromHours(9), HORA_FIN = TimeSpan.FromHours(10), SALA = usada };
            r.RESERVA_REPETICION.Add(new RESERVA_REPETICION { ID_REPETICION = 1, FECHA = DateTime.Today, HORA_INI = r.HORA_INI, HORA_FIN = r.HORA_FIN, SALA = usada });
            // A reservation with one repetition in usada makes that room related. After that,
            // Borrar on the room and on the type only sets BAJA, as the asserts below check.
            r.GuardarDatos();
            Assert.True(usada.ExisteRelaciones());
            usada.Borrar();
            t.Borrar();
            Assert.True(new SALA(usada.ID_SALA).BAJA);
            Assert.True(new TIPO_RECURSO(t.ID_TIPO_RECURSO).BAJA);
        }

        [Fact]
        public void Reserva_SeGuardaConRepeticionesRecursosYConvocatoria()
        {
            string u = Unico();
            TIPO_RECURSO t = NuevoTipoRecurso("Catering " + u);
            SALA s = NuevaSala("Sala " + u, NuevoEdificio("Edificio " + u), t.ID_TIPO_RECURSO);
            RESERVA r = new RESERVA { DESCRIPCION = "Comité " + u, FECHA_INI = DateTime.Today, FECHA_FIN = DateTime.Today.AddDays(1), TIPO_FRECUENCIA = 'D',
                                      HORA_INI = new TimeSpan(9, 30, 0), HORA_FIN = new TimeSpan(11, 0, 0), SALA = new SALA(s.ID_SALA) };
            // Builds two daily repetitions, today and tomorrow. Each has one resource and one
            // attendee, and each shares the reservation's hours and room.
            for (int i = 1; i <= 2; i++)
            {
                RESERVA_REPETICION rep = new RESERVA_REPETICION { ID_REPETICION = i, FECHA = DateTime.Today.AddDays(i - 1), HORA_INI = r.HORA_INI, HORA_FIN = r.HORA_FIN, SALA = r.SALA };
                rep.RESERVA_REPETICION_TIPO_RECURSO.Add(new RESERVA_REPETICION_TIPO_RECURSO { ID_TIPO_RECURSO = t.ID_TIPO_RECURSO });
                rep.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(new RESERVA_REPETICION_CONVOCATORIA_ASISTENTE { EMAIL_ASISTENTE = "pepe@grsalas.es", NOMBRE_ASISTENTE = "Pepe" });
                r.RESERVA_REPETICION.Add(rep);
            }
            r.RESERVA_TIPO_RECURSO.Add(new RESERVA_TIPO_RECURSO { ID_TIPO_RECURSO = t.ID_TIPO_RECURSO });
            r.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();
            r.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Add(new RESERVA_CONVOCATORIA_ASISTENTE { EMAIL_ASISTENTE = "pepe@grsalas.es", NOMBRE_ASISTENTE = "Pepe" });
            r.GuardarDatos();

            RESERVA leida = new RESERVA(r.ID_RESERVA);
            Assert.Equal('D', leida.TIPO_FRECUENCIA);
            Assert.Equal(new TimeSpan(9, 30, 0), leida.HORA_INI);
            Assert.NotNull(leida.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE);
            Assert.Equal(new[] { 1, 2 }, leida.RESERVA_REPETICION.Select(x => x.ID_REPETICION));
            // Every loaded repetition must refer back to the same RESERVA instance, not to a copy.
            Assert.All(leida.RESERVA_REPETICION, x => Assert.Same(leida, x.RESERVA));
            // ESTADO is never set here, so 'P' is the value the save or the load gives a new
            // repetition.
            Assert.Equal('P', leida.RESERVA_REPETICION[1].ESTADO);
            Assert.Equal(s.ID_SALA, leida.RESERVA_REPETICION[1].SALA.ID_SALA);
            Assert.Single(leida.RESERVA_REPETICION[1].RESERVA_REPETICION_TIPO_RECURSO);
            Assert.Equal("Pepe", leida.RESERVA_REPETICION[1].RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Single().NOMBRE_ASISTENTE);
            // The convocatoria is saved without an id, so a non-empty ID_CONVOCATORIA shows that
            // one was generated.
            Assert.False(string.IsNullOrEmpty(leida.RESERVA_CONVOCATORIA.ID_CONVOCATORIA));
            Assert.Equal("pepe@grsalas.es", leida.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Single().EMAIL_ASISTENTE);

            leida.RESERVA_REPETICION.RemoveAt(1);
            // Setting the child list to null and saving removes its rows. The reload then gives an
            // empty list, not null, while a null convocatoria stays null.
            leida.RESERVA_TIPO_RECURSO = null;
            leida.RESERVA_CONVOCATORIA = null;
            leida.GuardarDatos();
            RESERVA otra = new RESERVA(r.ID_RESERVA);
            Assert.Single(otra.RESERVA_REPETICION);
            Assert.Empty(otra.RESERVA_TIPO_RECURSO);
            Assert.Null(otra.RESERVA_CONVOCATORIA);

            otra.Borrar();
            // After Borrar, reading the id gives int.MinValue as ID_SALA.
            Assert.Equal(int.MinValue, new RESERVA(r.ID_RESERVA).ID_SALA);
        }

        [Fact]
        public void BusquedaEdificios_FiltraPorPaisYOrdena_YSirveParaGridPaginado()
        {
            string u = Unico();
            NuevoEdificio("B " + u, 351);
            NuevoEdificio("A " + u, 351);
            NuevoEdificio("C " + u, 33);

            // Two buildings match country 351 and the suffix. Sorting "Descripcion desc" gives B
            // before A, and the result must be an ICollection, which the name ties to paginated
            // grids.
            IQueryable resultado = EDIFICIO.Listar(u, false, 351, null, "Descripcion desc");
            Assert.IsAssignableFrom<ICollection>(resultado);
            Assert.Equal(2, resultado.Count());
            Assert.Equal(new[] { "B " + u, "A " + u }, resultado.Cast<EDIFICIO.FILA_BUSQUEDA>().Select(f => f.Descripcion));
            // Country 0 applies no country filter, so all three buildings match, including the one
            // in country 33.
            Assert.Equal(3, EDIFICIO.Listar(u, false, 0, null, "Descripcion").Count());
        }

        [Fact]
        public void BusquedaSalas_FiltraPorRecursoYTipo()
        {
            string u = Unico();
            TIPO_RECURSO t = NuevoTipoRecurso("Altavoz " + u);
            EDIFICIO e = NuevoEdificio("Edificio " + u);
            SALA con = NuevaSala("Con " + u, e, t.ID_TIPO_RECURSO);
            NuevaSala("Sin " + u, e);

            // With room type 'N' and resource t, only the room that has t matches, and the result
            // is read through its Codigo.
            var conRecurso = SALA.Listar(u, null, e.ID_EDIFICIO, 'N', t.ID_TIPO_RECURSO, false, null, null, "Descripcion");
            Assert.Equal(con.ID_SALA, conRecurso.Single().Codigo);
            // The ordering string has two spaces before desc and still has to sort descending,
            // putting Sin before Con.
            Assert.Equal(new[] { "Sin " + u, "Con " + u }, SALA.Listar(u, null, e.ID_EDIFICIO, null, null, false, null, null, "Descripcion  desc").Select(f => f.Descripcion));
            // Both rooms are of type 'N', so filtering by 'F' must return nothing.
            Assert.Empty(SALA.Listar(u, null, e.ID_EDIFICIO, 'F', null, false, null, null, "Descripcion"));
        }

        [Fact]
        public void Preferencias_SeGuardanPorEmailYSeBorran()
        {
            string u = Unico(), email = u + "@grsalas.es";
            SALA s = NuevaSala("Sala " + u, NuevoEdificio("Edificio " + u));
            PREFERENCIAS p = new PREFERENCIAS(email);
            // Preferences of an email with no row load without error and leave EMAIL_USUARIO null.
            Assert.Null(p.EMAIL_USUARIO);

            p.EMAIL_USUARIO = email;
            p.EDIFICIO = new EDIFICIO { ID_EDIFICIO = s.ID_EDIFICIO };
            p.SALA = new SALA { ID_SALA = s.ID_SALA };
            p.IDIOMA = new IDIOMA("es-ES");
            p.Guardar();
            PREFERENCIAS leidas = new PREFERENCIAS(email);
            // The building, room and language are saved as ids only; reading them back loads their
            // descriptions. TIME_ZONE was never set and stays null.
            Assert.Equal("Edificio " + u, leidas.EDIFICIO.DESC_EDIFICIO);
            Assert.Equal("Sala " + u, leidas.SALA.DESC_SALA);
            Assert.Equal("es-ES", leidas.IDIOMA.COD_IDIOMA);
            Assert.Null(leidas.TIME_ZONE);

            leidas.Borrar();
            Assert.Null(new PREFERENCIAS(email).EMAIL_USUARIO);
        }

        [Fact]
        public void Usuario_EmailUnico_BusquedaYSoloActivosAlEntrar()
        {
            string u = Unico();
            USUARIO usuario = new USUARIO { NOMBRE = "Luis " + u, APELLIDO1 = "Pérez", EMAIL = u + "@grsalas.es", ACTIVO = false };
            usuario.Guardar();
            // The same address in upper case must be rejected with a BusinessException, so the
            // email check ignores case.
            Assert.Throws<BusinessException>(() => new USUARIO { NOMBRE = "Otro", EMAIL = u.ToUpper() + "@grsalas.es" }.Guardar());

            // An inactive user is not found by email, yet Listar still finds the user with a
            // lower-case "pérez" search against "Pérez".
            Assert.Null(USUARIO.BuscarPorEmail(u + "@grsalas.es"));
            Assert.Equal(usuario.ID_USUARIO, USUARIO.Listar(u, "pérez", "", false, "Descripcion asc").Cast<USUARIO.FILA_BUSQUEDA>().Single().Codigo);
            USUARIO leido = new USUARIO(usuario.ID_USUARIO);
            leido.ACTIVO = true;
            leido.Guardar();
            // Once active, the user is found with an upper-case address.
            Assert.Equal(usuario.ID_USUARIO, USUARIO.BuscarPorEmail(u.ToUpper() + "@GRSALAS.ES").ID_USUARIO);
            // This assertion depends on a user that the test does not create already being present
            // and active in the database.
            Assert.Equal("ana.garcia@grsalas.es", USUARIO.BuscarPorEmail("ana.garcia@grsalas.es").EMAIL);
        }
    }
}
