/*
 * Drives the online host Anfitrion directly with integer-array messages and checks what it sends
 * back: room rules, word requests in each phase, and what each player of a three-player game may
 * see. The constructor callback keeps only the latest message per addressee in ultimo, so
 * assertions read whatever was sent last, and "no reply" is checked by clearing ultimo first. Host
 * 0 calls Pedido directly, players 5 and 6 go through Recibir, and VistaPartida.Leer turns a
 * stored message back into a view.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Termo.Pruebas
{
    // El anfitrión en línea: la sala, los pedidos y lo que ve cada jugador.
    public class AnfitrionTests
    {
        private readonly Diccionario dic = Diccionario.Cargar(TorneoTests.Lista);
        private readonly Dictionary<int, int[]> ultimo = new Dictionary<int, int[]>();
        private readonly Anfitrion anf;
        private readonly int version;

        public AnfitrionTests()
        {
            anf = new Anfitrion(dic, new MedidorConCache(dic, new MedidorConceptos(dic)), 1, 2, (a, m) => ultimo[a] = m);
            // Clients must greet with this number, computed from the same dictionary, or they are
            // answered with Red.OtraVersion.
            version = Red.Version(dic);
        }

        private void Saludar(int quien, int conVersion)
        {
            anf.Recibir(new[] { quien, Red.Hola, conVersion, quien, 0 });
        }

        // El anfitrión (0) pide directamente; los demás, por la red.
        private void Pedir(int quien, int que, params string[] palabras)
        {
            var m = new[] { quien, que }.Concat(Red.ConPalabras(palabras)).ToArray();
            // Both paths get the same array: sender and request code first, then the words as
            // Red.ConPalabras encodes them.
            if (quien == 0) anf.Pedido(0, que, m, 2);
            else anf.Recibir(m);
        }

        private Torneo Empezar3()
        {
            Saludar(5, version);
            Saludar(6, version);
            Assert.True(anf.Empezar(3));
            return anf.Torneo;
        }

        [Fact]
        public void La_sala_admite_hasta_ocho_y_rechaza_otra_version_o_llegar_tarde()
        {
            Assert.False(anf.Empezar());
            Saludar(5, version + 1);
            Assert.Equal(new[] { Red.Aviso, Red.OtraVersion }, ultimo[5]);
            Saludar(5, version);
            Assert.Equal(new[] { Red.Sala, 1, 5, 2, 1, 2, 5, 0 }, ultimo[5]);
            ultimo.Clear();
            // A repeat greeting from a player already seated and one claiming to be 0, the host,
            // both go unanswered.
            Saludar(5, version);
            anf.Recibir(new[] { 0, Red.Hola, version, 0, 0 });
            Assert.Empty(ultimo);

            // Host 0 plus players 5 to 11 makes eight, so 12 gets no reply at all.
            for (int n = 6; n <= 12; n++) Saludar(n, version);
            Assert.Equal(8, anf.Cuantos);
            Assert.False(ultimo.ContainsKey(12));
            // Only 8 to 11 leave, since a leave for 0 is ignored; 0, 5, 6 and 7 remain, and the
            // fourth entry of 5's latest message shows that same 4.
            foreach (int n in new[] { 11, 10, 9, 8, 0 }) anf.Recibir(new[] { Red.Sale, n });
            Assert.Equal(4, anf.Cuantos);
            Assert.Equal(4, ultimo[5][3]);

            Assert.True(anf.Empezar(3));
            Assert.Equal(new[] { 1 }, ultimo[Red.Control]);
            Saludar(12, version);
            Assert.Equal(new[] { Red.Aviso, Red.YaEmpezo }, ultimo[12]);
        }

        [Fact]
        public void Cada_uno_ve_su_sobre_y_la_secreta_solo_quien_debe()
        {
            var t = Empezar3();
            int[] num = { 0, 5, 6 };
            // Seat i maps to connection num[i]: seat 0 is the host, and seats 1 and 2 are players
            // 5 and 6.
            VistaPartida Vista(int i) => VistaPartida.Leer(ultimo[num[i]]);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((Fase.Sobres, i), (Vista(i).Fase, Vista(i).Yo));
                Assert.Null(Vista(i).Secreta);
                Assert.Equal(t.Jugadores[i].Sobre.Select(p => p.Nombre.ToLowerInvariant()), Vista(i).Sobre.Select(p => p.Nombre));
            }

            // La palabra oculta se pide en la fase de los sobres: rechazada, cortada, aceptada.
            Pedir(6, Red.ElegirPalabra, "bigote");
            Assert.Equal(new[] { Red.Aviso, Motivos.OcultaNoVale }, ultimo[6]);
            ultimo.Clear();
            // Both requests get no reply: the first gives a length of 4 but only two letters, and
            // the second comes from 7, who never joined.
            anf.Recibir(new[] { 6, Red.ElegirPalabra, 4, 'g', 'a' });
            anf.Recibir(new[] { 7, Red.ElegirPalabra, 4, 'g', 'a', 't', 'o' });
            Assert.Empty(ultimo);
            Pedir(0, Red.ElegirPalabra, "gato");
            Assert.Equal(new[] { true, false, false }, Vista(1).Jugadores.Select(j => j.Eligio));
            Pedir(5, Red.ElegirPalabra, "perro");
            Pedir(6, Red.ElegirPalabra, "vaca");
            Assert.Equal(Fase.Pistas, t.Fase);

            // En las pistas la secreta la ve solo quien la creó; las pistas, todos.
            string[] secretas = { "gato", "perro", "vaca" };
            int c = t.Creador.Numero;
            int[] otros = Enumerable.Range(0, 3).Where(i => i != c).ToArray();
            Assert.Equal(secretas[c], Vista(c).Secreta.Nombre);
            Assert.All(otros, i => Assert.Null(Vista(i).Secreta));
            // A clue from anyone but the creator is dropped.
            Pedir(num[otros[0]], Red.Pista, "mesa");
            Assert.Empty(t.Pistas);
            Pedir(num[c], Red.Pista, "mesa");
            Assert.All(num, n => Assert.Equal("mesa", Assert.Single(VistaPartida.Leer(ultimo[n]).Pistas).Palabra.Nombre));

            // Nadie acierta en la etapa uno: sigue oculta para los demás.
            anf.Pasar(ReglasOficiales.SegundosDePistas);
            Assert.Equal(Fase.PistasCerradas, Vista(0).Fase);
            anf.Pasar(anf.Pausa);
            Assert.Equal(Fase.Adivinanza, t.Fase);
            Pedir(num[otros[0]], Red.Responder, "mesa", null);
            Pedir(num[otros[1]], Red.Responder, "qwerty", null);
            Assert.Equal(Fase.Resultado, t.Fase);
            Assert.Equal(secretas[c], Vista(c).Secreta.Nombre);
            Assert.All(otros, i => Assert.Null(Vista(i).Secreta));
            // The unmatched "qwerty" is shown to others as "(otra palabra)"; sorting makes the
            // order of the two answers irrelevant.
            Assert.Equal(new[] { "(otra palabra)", "mesa" }, Vista(otros[0]).Entregas.Select(e => Assert.Single(e.Palabras)).OrderBy(s => s));

            // Acaba el turno: todos la ven.
            anf.Siguiente();
            anf.Pasar(ReglasOficiales.SegundosDePistas);
            anf.Pasar(anf.Pausa);
            foreach (int i in otros) Pedir(num[i], Red.Responder, secretas[c], null);
            Assert.True(t.TurnoTerminado);
            Assert.All(num, n => Assert.Equal(secretas[c], VistaPartida.Leer(ultimo[n]).Secreta.Nombre));
        }

        [Fact]
        public void Una_vista_cortada_se_lee_como_nada()
        {
            Empezar3();
            var m = ultimo[5];
            // A view cut by one element, or cut down to its first 30, must read as null rather
            // than as a partial view.
            Assert.Null(VistaPartida.Leer(m.Take(m.Length - 1).ToArray()));
            Assert.Null(VistaPartida.Leer(m.Take(30).ToArray()));
        }
    }
}
