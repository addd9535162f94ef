/*
 * Drives a Torneo through its phases, from Sobres through Pistas, PistasCerradas and the guessing
 * turn to Resultado and finally Final. It uses a 23-word list, the concept measurer behind a cache
 * and fixed seeds, so the draw order and the envelopes repeat. Helpers build a game, choose
 * secrets in draw order, close hints by spending the full hint time, and play every remaining turn
 * until Final, failing after 200 steps. The tests cover envelope contents, hint rejection and
 * closing rules, buying a second answer, stage and round scoring, ties, players who leave, and how
 * a stub IJuez decides words the list lacks.
 */
using System;
using System.Linq;
using Xunit;

namespace Termo.Pruebas
{
    // El torneo: sobres, pistas, adivinanza, puntos por etapa y ronda, los que se van y el final.
    public class TorneoTests
    {
        // 20 palabras que pueden ir en un sobre, y tres que no: nombre propio, corta y de dos.
        internal const string Lista = "! rápido\n[Animales] animal\ngato: bigote ratón maullido garra\nperro: hueso\n"
            + "vaca:\noveja:\ncaballo: rápido\n[Frutas] fruta\nmanzana:\nnaranja:\nlimón:\nuva:\npera:\n[Cosas] objeto\n"
            + "mesa:\nsilla:\ncama:\nlámpara:\nreloj:\nlibro:\npuerta:\ncoche:\nbarco:\navión:\nmarte:\nté:\noso_polar:\n";

        /// <summary>
        /// Timer lengths in seconds from ReglasOficiales, fed to Pasar to move the clock.
        /// </summary>
        private const float Pistas = ReglasOficiales.SegundosDePistas, Turno = ReglasOficiales.SegundosDeAdivinar;

        private static Torneo Nuevo(int jugadores = 3, int semilla = 11, bool porTurnos = true)
        {
            var dic = Diccionario.Cargar(Lista);
            // porTurnos true has guessers answer one after another; false is the online mode where
            // the guessing clock runs out for everyone at once.
            return new Torneo(dic, new MedidorConCache(dic, new MedidorConceptos(dic)), jugadores, semilla: semilla, porTurnos: porTurnos);
        }

        // Cada jugador, en el orden del sorteo, elige la palabra que se le da.
        private static void Elegir(Torneo t, params string[] palabras)
        {
            // Orden is the drawn order, so the i-th word goes to the i-th player drawn, and each
            // choice must be accepted.
            for (int i = 0; i < palabras.Length; i++) Assert.True(t.ElegirPalabra(t.Orden[i], t.Diccionario.Buscar(palabras[i])));
        }

        private static Torneo EnPistas(bool porTurnos = true)
        {
            var t = Nuevo(porTurnos: porTurnos);
            Elegir(t, "gato", "perro", "vaca");
            return t;
        }

        // Cierra las pistas por tiempo y empieza la adivinanza.
        private static void Cerrar(Torneo t)
        {
            // Spending the whole hint time closes hints even when none was given, after which
            // EmpezarAdivinanza must succeed.
            t.Pasar(Pistas);
            Assert.True(t.EmpezarAdivinanza());
        }

        private static void Adivinar(Torneo t, params string[] respuestas)
        {
            Cerrar(t);
            // Each answer must be accepted, and after the last one the stage must sit in
            // Resultado.
            foreach (var r in respuestas) Assert.True(t.Responder(r));
            Assert.Equal(Fase.Resultado, t.Fase);
        }

        private static void JugarHastaElFinal(Torneo t, bool aciertan)
        {
            // Resultado continues; in Sobres each player tries envelope slots 0 to 4 until one is
            // accepted, skipping words already used; any other phase is closed by time and every
            // guesser answers, right or empty.
            for (int paso = 0; t.Fase != Fase.Final; paso++)
            {
                // The 200-step cap turns a stuck state machine into a failure instead of a hang.
                Assert.True(paso < 200, "la partida no avanza");
                if (t.Fase == Fase.Resultado) t.Continuar();
                else if (t.Fase == Fase.Sobres) foreach (var j in t.Orden) for (int i = 0; i < 5 && !t.ElegirDe(j, i); i++) { }
                else
                {
                    Cerrar(t);
                    while (t.QuienAdivina != null) t.Responder(aciertan ? t.Secreta.Nombre : "");
                }
            }
        }

        [Fact]
        public void Los_sobres_traen_cinco_palabras_distintas_y_se_elige_en_orden()
        {
            var t = Nuevo(4);
            // With 4 players the 20 envelope slots hold exactly the 20 eligible words, each once;
            // marte, té and oso polar never appear.
            Assert.All(t.Jugadores, j => Assert.Equal(5, j.Sobre.Count));
            var validas = t.Diccionario.Secretas.Where(p => p.Nombre != "marte" && p.Nombre != "té" && p.Nombre != "oso polar");
            Assert.Equal(validas, t.Jugadores.SelectMany(j => j.Sobre).OrderBy(p => p.Id));
            // Seeds 1 to 5 must produce at least two different draw orders, so the seed shapes
            // Orden.
            Assert.True(Enumerable.Range(1, 5).Select(s => string.Concat(Nuevo(4, s).Orden.Select(j => j.Numero))).Distinct().Count() > 1);
            // Only player counts from 3 to 8 are accepted; 2 and 9 throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => Nuevo(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => Nuevo(9));

            Assert.Same(t.Orden[0], t.QuienElige);
            // Slot 5 lies past the envelope, so it is refused; after a pick, the same player
            // cannot pick again and the turn moves to the next player in Orden.
            Assert.False(t.Elegir(5));
            Assert.True(t.Elegir(0));
            Assert.False(t.ElegirDe(t.Orden[0], 1));
            Assert.Same(t.Orden[1], t.QuienElige);
            while (t.QuienElige != null) Assert.True(t.Elegir(0));
            Assert.Equal(Fase.Pistas, t.Fase);
            // Once everyone has chosen, the first secret played belongs to the first picker.
            Assert.Same(t.Orden[0].Sobre[0], t.Secreta);
        }

        [Fact]
        public void Las_pistas_rechazan_lo_que_no_vale_y_se_cierran_al_llegar_al_95()
        {
            var t = EnPistas();
            // gatitos gives away gato, qwerty is unknown, rápido is not a noun, perro is accepted
            // with motive 0, and perros repeats perro.
            var motivos = new[] { "gatitos", "qwerty", "rápido", "perro", "perros" }.Select(p => t.DarPista(p).Motivo);
            Assert.Equal(new[] { Motivos.Delata, Motivos.Desconocida, Motivos.NoSustantivo, 0, Motivos.Repetida }, motivos);
            Assert.Equal(Fase.Pistas, t.Fase);
            // bigote reaches 9500, which sets Cruzo and closes hints at once; Intentos is 2
            // because rejected hints do not count, and later hints get Cerrada.
            Assert.True(t.DarPista("bigote").Registro.Puntaje >= 9500);
            Assert.True(t.Cruzo);
            Assert.Equal(Fase.PistasCerradas, t.Fase);
            Assert.Equal(2, t.Intentos);
            Assert.Equal(Motivos.Cerrada, t.DarPista("hueso").Motivo);
        }

        [Fact]
        public void Diez_pistas_o_el_reloj_cierran_las_pistas_y_el_reloj_la_adivinanza()
        {
            var t = EnPistas();
            // Ten accepted hints close the hint phase without crossing 9500.
            foreach (var p in new[] { "perro", "vaca", "oveja", "caballo", "manzana", "naranja", "mesa", "silla", "cama", "libro" })
            {
                Assert.Equal(Fase.Pistas, t.Fase);
                Assert.True(t.DarPista(p).Valida);
            }
            Assert.Equal(Fase.PistasCerradas, t.Fase);
            Assert.False(t.Cruzo);

            var r = EnPistas();
            // One second short of the hint time leaves hints open, and the last second closes
            // them.
            Assert.False(r.Pasar(Pistas - 1));
            Assert.True(r.Pasar(1));
            Assert.True(r.SeAcaboElTiempo);
            Assert.Equal(Fase.PistasCerradas, r.Fase);
            // En línea el reloj de la adivinanza se acaba para todos a la vez.
            var juntos = EnPistas(porTurnos: false);
            Cerrar(juntos);
            // In online mode a single Pasar of the guessing time ends the stage for both guessers,
            // producing two deliveries.
            Assert.True(juntos.Pasar(Turno));
            Assert.Equal(2, juntos.Entregas.Count);
        }

        [Fact]
        public void La_segunda_respuesta_se_compra_una_vez_por_palabra()
        {
            var t = EnPistas();
            // a and b are the two guessers of the first secret, which Orden[0] chose.
            Jugador a = t.Orden[1], b = t.Orden[2];
            Cerrar(t);
            // With no pieces, a, the current guesser, cannot buy.
            a.Piezas = 0;
            Assert.False(t.ComprarSegunda());
            // b buys once for this word, a second purchase is refused, and b's pieces drop to 4.
            Assert.True(t.ComprarSegundaDe(b));
            Assert.False(t.ComprarSegundaDe(b));
            Assert.Equal(4, b.Piezas);
            t.Responder("perro", "gato");
            t.Responder("perro", "vaca");
            // Only b's delivery keeps two answers.
            Assert.Equal(new[] { 1, 2 }, t.Entregas.Select(e => e.Respuestas.Length));
            // En la etapa siguiente de la misma palabra ya no puede; con la palabra siguiente, sí.
            t.Continuar();
            Cerrar(t);
            t.Responder("perro");
            Assert.False(t.ComprarSegundaDe(b));
            t.Responder("perro", "gato");
            Assert.Equal(new[] { 1, 1 }, t.Entregas.Select(e => e.Respuestas.Length));
            t.Continuar();
            Adivinar(t, "gato", "");
            t.Continuar();
            Cerrar(t);
            // Once gato is guessed the next word starts with b guessing first, so b can buy again
            // and drops to 3 pieces.
            Assert.Same(b, t.QuienAdivina);
            Assert.True(t.ComprarSegunda());
            Assert.Equal(3, b.Piezas);
        }

        [Fact]
        public void El_creador_gana_la_etapa_si_nadie_acierta_y_la_ronda_dos_vale_doble()
        {
            var t = Nuevo();
            Jugador o0 = t.Orden[0], o1 = t.Orden[1], o2 = t.Orden[2];
            Elegir(t, "gato", "perro", "vaca");
            // Three stages of gato where nobody hits give the creator 1, 2 and 3 points, and the
            // third stage ends the turn.
            for (int etapa = 1; etapa <= 3; etapa++)
            {
                Adivinar(t, "perro", "");
                Assert.Equal(etapa, t.PuntosDelCreador);
                Assert.Equal(etapa == 3, t.TurnoTerminado);
                t.Continuar();
            }
            // perros counts as a hit on perro, so that creator gets 0 and the turn ends at once.
            Adivinar(t, "mesa", "perros");
            Assert.Equal(new[] { false, true }, t.Entregas.Select(e => e.Acerto));
            Assert.Equal(0, t.PuntosDelCreador);
            Assert.True(t.TurnoTerminado);
            t.Continuar();
            Adivinar(t, "vaca", "Vacas");
            t.Continuar();
            // o0 has 6 as creator of gato (1 + 2 + 3) plus 1 each for hitting perro and vaca, o1
            // has 1 for vaca, and o2 has nothing.
            Assert.Equal(new[] { 6 + 1 + 1, 1, 0 }, new[] { o0.Puntos, o1.Puntos, o2.Puntos });

            Assert.Equal((2, Fase.Sobres), (t.Ronda, t.Fase));
            // gato, which o0 used in round 1, cannot be chosen again in round 2.
            Assert.False(t.ElegirPalabra(o0, t.Diccionario.Buscar("gato")));
            Elegir(t, "oveja", "caballo", "manzana");
            // A stage where everyone misses in round 2 gives the creator 2, double the round-1
            // value.
            Adivinar(t, "", "");
            Assert.Equal(2, t.PuntosDelCreador);
            t.Continuar();
            Adivinar(t, "oveja", "");
            // o1's 1 point grows by 2 for hitting oveja in round 2.
            Assert.Equal(1 + 2, o1.Puntos);
            JugarHastaElFinal(t, aciertan: true);
            // Playing on with every guess right ends at 14, 5 and 2.
            Assert.Equal(new[] { 8 + 2 + 2 + 2, 3 + 2, 0 + 2 }, new[] { o0.Puntos, o1.Puntos, o2.Puntos });
            Assert.Equal(new[] { o0, o1, o2 }, t.Clasificacion);
            // With three players the ranking maps to VIVIENDA, VIVIENDA, ELIMINADO.
            Assert.Equal(new[] { "VIVIENDA", "VIVIENDA", "ELIMINADO" }, t.Clasificacion.Select(j => j.Destino));
            // The winner gets PiezasAlPrimero on top of 5 pieces.
            Assert.Equal(5 + ReglasOficiales.PiezasAlPrimero, o0.Piezas);
            Assert.False(t.HuboEmpate);
        }

        [Fact]
        public void En_un_empate_mandan_las_fichas_y_luego_el_sorteo()
        {
            var t = Nuevo(4);
            // With every player on 9 points, Orden[2]'s 7 pieces put it first, and the other three
            // follow in draw order.
            t.Orden[2].Piezas = 7;
            JugarHastaElFinal(t, aciertan: true);
            Assert.All(t.Jugadores, j => Assert.Equal(9, j.Puntos));
            Assert.True(t.HuboEmpate);
            // The expected ranking is the richest player first, then the others in draw order.
            Assert.Equal(new[] { t.Orden[2], t.Orden[0], t.Orden[1], t.Orden[3] }, t.Clasificacion);
            Assert.Equal(new[] { "VIVIENDA", "VIVIENDA", "PRISIÓN", "ELIMINADO" }, t.Clasificacion.Select(j => j.Destino));
            Assert.Equal("PRISIÓN", Torneo.Destino(7, 8));
        }

        [Fact]
        public void Quien_se_va_en_cualquier_fase_no_para_la_partida()
        {
            var t = Nuevo(4);
            Jugador o0 = t.Orden[0], o1 = t.Orden[1], o2 = t.Orden[2], o3 = t.Orden[3];
            Elegir(t, "gato");
            // o2 leaves before choosing and is given the first word of its envelope.
            t.Salio(o2);
            Assert.Same(o2.Sobre[0], o2.Palabra);
            Assert.True(t.ElegirPalabra(o1, t.Diccionario.Buscar("perro")));
            Assert.True(t.ElegirPalabra(o3, t.Diccionario.Buscar("vaca")));
            // o0 leaving during the hint phase moves the game to PistasCerradas.
            t.Salio(o0);
            Assert.Equal(Fase.PistasCerradas, t.Fase);
            t.EmpezarAdivinanza();
            // o2 has left and already counts as delivered.
            Assert.True(t.YaEntrego(o2));
            t.Responder("perro");
            Assert.Same(o3, t.QuienAdivina);
            // o3 leaving as the last pending guesser ends the stage.
            t.Salio(o3);
            Assert.Equal(Fase.Resultado, t.Fase);
            t.Continuar();
            Assert.Equal(Fase.PistasCerradas, t.Fase);
            JugarHastaElFinal(t, aciertan: false);
            // o2's Usadas still holds two distinct words by the end.
            Assert.Equal(2, o2.Usadas.Distinct().Count());
        }

        // Un juez que contesta al momento lo que se le dice, o que se guarda la pregunta.
        private class Juez : IJuez
        {
            /// <summary>
            /// With Dice set, the callback fires at once; with null, it is kept in Pendiente for
            /// the test to fire later.
            /// </summary>
            public Veredicto Dice;
            public Action<Veredicto> Pendiente;

            public void Preguntar(string palabra, string secreta, Action<Veredicto> listo)
            {
                if (Dice == null) Pendiente = listo;
                else listo(Dice);
            }
        }

        private static Juez Dice(bool responde = true, bool apta = true, bool sustantivo = true, int puntaje = 0, string palabra = null)
        {
            return new Juez { Dice = new Veredicto { Responde = responde, Apta = apta, Sustantivo = sustantivo, Puntaje = puntaje, Palabra = palabra } };
        }

        [Fact]
        public void El_juez_decide_la_oculta_y_la_pista_que_la_lista_no_conoce()
        {
            var t = EnPistas();
            (Palabra P, int Motivo) Oculta(IJuez juez, string escrito)
            {
                (Palabra, int) r = (null, -1);
                // The result arrives through a callback, and r keeps (null, -1) if it never fires.
                Torneo.RevisarOculta(t.Diccionario, juez, escrito, (p, m) => r = (p, m));
                return r;
            }
            // Without a judge: two words is Formato, Marte is NoApta, a keyword like bigote is not
            // a valid secret, and jirafa is unknown; with a judge, silence gives SinIA and its
            // flags give NoApta or NoSustantivo.
            var ocultas = new (Juez, string, int)[] { (null, "dos palabras", Motivos.Formato), (null, "Marte", Motivos.NoApta),
                (null, "bigote", Motivos.OcultaNoVale), (null, "jirafa", Motivos.Desconocida), (Dice(responde: false), "jirafa", Motivos.SinIA),
                (Dice(apta: false), "jirafa", Motivos.NoApta), (Dice(sustantivo: false), "jirafa", Motivos.NoSustantivo) };
            Assert.Equal(ocultas.Select(c => c.Item3), ocultas.Select(c => Oculta(c.Item1, c.Item2).Motivo));
            // los gatos resolves to gato with motive 0.
            Assert.Equal((t.Diccionario.Buscar("gato"), 0), Oculta(null, "los gatos"));
            // A word the judge accepts but the list lacks comes back in the judge's spelling and
            // marked as a noun.
            var jirafa = Oculta(Dice(palabra: "Jirafa"), "jirafa").P;
            Assert.Equal("Jirafa", jirafa.Nombre);
            Assert.True(jirafa.EsSustantivo);

            Respuesta Pista(IJuez juez, string escrito)
            {
                Respuesta r = null;
                t.PistaConJuez(juez, escrito, x => r = x);
                return r;
            }
            // For a hint the list lacks, the judge's puntaje is used as it comes.
            Assert.Equal(4000, Pista(Dice(puntaje: 4000), "koala").Registro.Puntaje);
            // gatito gives away the secret, koala repeats the hint already accepted, and the
            // judge's flags or its silence give the rest.
            var pistas = new[] { (Dice(), "gatito", Motivos.Delata), (Dice(), "koala", Motivos.Repetida), (Dice(apta: false), "caca", Motivos.NoApta),
                (Dice(sustantivo: false), "correr", Motivos.NoSustantivo), (Dice(responde: false), "lince", Motivos.SinIA) };
            Assert.Equal(pistas.Select(c => c.Item3), pistas.Select(c => Pista(c.Item1, c.Item2).Motivo));
            // perro, a list word, still yields a Respuesta flagged SinIA when the judge is silent.
            Assert.True(Pista(Dice(responde: false), "perro").SinIA);
            // Una respuesta que llega cuando las pistas ya se cerraron no vale.
            var tarde = new Juez();
            // tarde keeps vaca's callback pending; tigre's 20000 is clamped to 9999 and closes
            // hints, so vaca's late reply is Cerrada and only koala, perro and tigre count.
            Respuesta tardia = null;
            t.PistaConJuez(tarde, "vaca", x => tardia = x);
            Assert.Equal(9999, Pista(Dice(puntaje: 20000), "tigre").Registro.Puntaje);
            tarde.Pendiente(Dice().Dice);
            Assert.Equal(Motivos.Cerrada, tardia.Motivo);
            Assert.Equal(3, t.Pistas.Count);
        }
    }
}
