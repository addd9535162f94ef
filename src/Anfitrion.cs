/*
 * Runs the host side of a networked tournament. While Torneo is null, guests join through Recibir
 * and see the lobby. Empezar builds the Torneo from the guests in join order. After that, requests
 * from local play and from the network both pass through Pedido. Each accepted change ends in
 * Revisar, which records the phase and calls Difundir to send every guest either the lobby list or
 * a per-player snapshot through the enviar callback. Pasar must be fed elapsed seconds to drive
 * the timers, including the host-side pause between closing clues and starting the guessing.
 */
using System;
using System.Collections.Generic;

namespace Termo
{
    // La cara de la red de un torneo: quien juega como anfitrión. No sabe de sockets ni de hilos:
    // recibe los mensajes ya hechos y le hace llegar a cada jugador lo que el Torneo le deja ver.
    public class Anfitrion
    {
        /// <summary>
        /// Null until Empezar succeeds, and most methods treat null as "still in the lobby".
        /// </summary>
        public Torneo Torneo { get; private set; }
        private readonly IJuez juez;
        private readonly Diccionario dic;
        private readonly IMedidor medidor;
        /// <summary>
        /// Called with a destination number and the message; destinations are guest numbers or
        /// Red.Control.
        /// </summary>
        private readonly Action<int, int[]> enviar;
        /// <summary>
        /// After Empezar, position i here matches Torneo.Jugadores[i]; entries are removed only
        /// while in the lobby, so Mirada can rely on that alignment.
        /// </summary>
        private readonly List<Invitado> invitados = new List<Invitado>();
        public int Piezas = ReglasOficiales.PiezasIniciales;
        /// <summary>
        /// Seconds left in the pause after clues close: Revisar sets it to Pausa on entering
        /// PistasCerradas and Pasar counts it down.
        /// </summary>
        public float Cierre { get; private set; }
        public float Pausa = 8f;
        /// <summary>
        /// Phase seen at the last Revisar, compared against the current one to detect the moment
        /// PistasCerradas begins.
        /// </summary>
        private Fase antes;

        public Anfitrion(Diccionario diccionario, IMedidor medidor, int apodoA, int apodoB, Action<int, int[]> mandar, IJuez ia = null)
        {
            juez = ia; dic = diccionario; this.medidor = medidor; enviar = mandar;
            // The host is guest number 0, and Recibir drops senders at or below zero, so no
            // network message can act as the host.
            invitados.Add(new Invitado { Numero = 0, A = apodoA, B = apodoB });
        }

        public int Cuantos => invitados.Count;
        public bool PuedeEmpezar => Torneo == null && invitados.Count >= ReglasOficiales.MinimoJugadores;

        // Recibe un mensaje de alguien. Del 900 en adelante son avisos; 1 saluda, lo demás son pedidos.
        public void Recibir(int[] m)
        {
            // A leave notice is handled first, taking the leaving guest's number from m[1]; then
            // notices (first value 900 or more) and messages with fewer than two values stop here.
            if (m == null || m.Length == 0) return;
            if (m[0] == Red.Sale && m.Length > 1) Salio(m[1]);
            if (m[0] >= 900 || m.Length < 2) return;
            var quien = m[0];
            var que = m[1];
            if (quien <= 0) return;
            var yo = invitados.Find(i => i.Numero == quien);
            // A greeting needs five values: sender, code, version, and the two nickname parts.
            if (que == Red.Hola && m.Length >= 5)
            {
                // The version is checked before the started check, and each failure sends a
                // notice. A repeated greeting or a full lobby is ignored without any reply.
                if (m[2] != Red.Version(dic)) { enviar(quien, new[] { Red.Aviso, Red.OtraVersion }); return; }
                if (Torneo != null) { enviar(quien, new[] { Red.Aviso, Red.YaEmpezo }); return; }
                if (yo == null && invitados.Count < ReglasOficiales.MaximoJugadores)
                {
                    invitados.Add(new Invitado { Numero = quien, A = m[3], B = m[4] });
                    Difundir();
                }
                return;
            }
            // Only known guests get through; their payload starts at index 2.
            if (yo != null) Pedido(quien, que, m, 2);
        }

        // Mismo código para jugar desde aquí o en red: cada pedido trae al jugador que lo hace.
        public void Pedido(int quien, int que, int[] m, int desde)
        {
            var yo = invitados.Find(i => i.Numero == quien);
            if (Torneo == null || yo == null || yo.Jugador == null) return;
            var j = yo.Jugador;
            string primera = null;
            string mensaje = null;
            // Every request except Comprar carries a text, and Responder carries a second one. A
            // truncated message makes Red.Leer run off the array, and the request is dropped.
            try
            {
                int h = desde;
                if (que != Red.Comprar) primera = Red.Leer(m, ref h);
                if (que == Red.Responder) mensaje = Red.Leer(m, ref h);
            }
            catch (IndexOutOfRangeException) { return; }
            if (que == Red.Comprar) { if (Torneo.ComprarSegundaDe(j)) Revisar(); return; }
            if (que == Red.Responder) { if (Torneo.ResponderDe(j, primera, mensaje)) Revisar(); return; }
            // The chosen word is checked asynchronously. Pensando stops the same guest from
            // starting a second check before the first one answers.
            if (que == Red.ElegirPalabra && Torneo.Fase == Fase.Sobres && !Torneo.YaEligio(j) && !yo.Pensando)
            {
                // The round is kept so that a late callback is discarded if the phase or round has
                // changed, or if the player already chose.
                var ronda = Torneo.Ronda;
                yo.Pensando = true;
                Torneo.RevisarOculta(dic, juez, primera, (palabra, motivo) =>
                {
                    yo.Pensando = false;
                    if (Torneo.Fase != Fase.Sobres || Torneo.Ronda != ronda || Torneo.YaEligio(j)) return;
                    // A word that passes the check but is already among this player's used words
                    // is still rejected, as OcultaUsada.
                    if (motivo == 0 && j.Usadas.Contains(palabra)) motivo = Motivos.OcultaUsada;
                    if (motivo != 0) { enviar(quien, new[] { Red.Aviso, motivo }); return; }
                    if (Torneo.ElegirPalabra(j, palabra)) Revisar();
                });
                return;
            }
            // Only the current creator may give a clue, and only during Pistas; a missing text is
            // passed as an empty string.
            if (que == Red.Pista && Torneo.Fase == Fase.Pistas && Torneo.Creador == j && !yo.Pensando)
            {
                yo.Pensando = true;
                Torneo.PistaConJuez(juez, primera ?? "", r =>
                {
                    yo.Pensando = false;
                    if (r.Valida) Revisar();
                    else enviar(quien, new[] { Red.Aviso, r.Motivo });
                });
            }
        }

        public bool Empezar(int semilla = 0)
        {
            if (!PuedeEmpezar) return false;
            var nombres = new List<string>();
            foreach (var i in invitados) nombres.Add(Apodos.Nombre(i.A, i.B));
            // Players are created in guest order, with names built from each nickname pair.
            // Red.Control receives {1} before the first snapshot goes out.
            Torneo = new Torneo(dic, medidor, invitados.Count, Piezas, semilla, nombres, false);
            for (int i = 0; i < invitados.Count; i++) invitados[i].Jugador = Torneo.Jugadores[i];
            enviar(Red.Control, new[] { 1 });
            Difundir();
            return true;
        }

        public bool Siguiente()
        {
            // Broadcasts only when the Torneo actually advanced.
            if (Torneo == null || !Torneo.Continuar()) return false;
            Revisar();
            return true;
        }

        public void CambiarPiezas(int cuantas)
        {
            // Clamped to 0..20, so 25 becomes 20 and -3 becomes 0. Only the lobby is told, because
            // a running Torneo already took its value.
            Piezas = Math.Max(0, Math.Min(20, cuantas));
            if (Torneo == null) Difundir();
        }

        public void Pasar(float segundos)
        {
            if (Torneo == null) return;
            if (Torneo.Fase == Fase.PistasCerradas)
            {
                // If the phase reached PistasCerradas without Revisar seeing it, this tick only
                // starts the countdown. With Pausa 8 and ticks of 0.5 s, the sixteenth tick brings
                // Cierre to 0 and starts the guessing.
                if (antes != Fase.PistasCerradas) { Revisar(); return; }
                Cierre -= segundos;
                if (Cierre > 0) return;
                Torneo.EmpezarAdivinanza();
                Revisar();
            }
            else if (Torneo.Pasar(segundos)) Revisar();
        }

        private void Salio(int quien)
        {
            var i = invitados.Find(k => k.Numero == quien);
            // Guest 0 cannot leave. During a game the guest stays in the list, keeping the index
            // alignment, and only the Torneo marks the player.
            if (i == null || quien == 0) return;
            if (Torneo == null) { invitados.Remove(i); Difundir(); }
            else { Torneo.Salio(i.Jugador); Revisar(); }
        }

        private void Revisar()
        {
            // The countdown is reset only on entry into the phase, so repeated Revisar calls
            // during the pause do not restart it.
            if (Torneo.Fase == Fase.PistasCerradas && antes != Fase.PistasCerradas) Cierre = Pausa;
            antes = Torneo.Fase;
            Difundir();
        }

        public void Difundir()
        {
            for (int i = 0; i < invitados.Count; i++)
                enviar(invitados[i].Numero, Torneo == null ? EnSala(i) : Mirada(invitados[i].Jugador));
        }

        private int[] EnSala(int yo)
        {
            // Layout: tag, receiver's position, Piezas, guest count, then one nickname pair per
            // guest.
            var m = new List<int> { Red.Sala, yo, Piezas, invitados.Count };
            foreach (var i in invitados) { m.Add(i.A); m.Add(i.B); }
            return m.ToArray();
        }

        // Lo que el jugador alcanza a ver: la secreta solo si es el creador o el turno ya terminó,
        // y de los sobres, solo el suyo.
        private int[] Mirada(Jugador yo)
        {
            var t = Torneo;
            // Header layout: tag, phase, round, turn, stage, clock, own number, player count. The
            // clock at index 5 is Cierre during the pause and the Torneo clock otherwise, rounded
            // up (2.1 becomes 3). VistaPartida.Leer zeroes that index for its Huella.
            var m = new List<int> { Red.Vista, (int)t.Fase, t.Ronda, t.Turno, t.Etapa,
                (int)Math.Ceiling(t.Fase == Fase.PistasCerradas ? Cierre : t.Reloj), yo.Numero, t.Jugadores.Count };
            foreach (var j in t.Jugadores)
            {
                // The nickname is found through the player's position, which relies on invitados
                // and Jugadores staying aligned.
                m.Add(invitados[t.Jugadores.IndexOf(j)].A); m.Add(invitados[t.Jugadores.IndexOf(j)].B);
                m.Add(j.Puntos); m.Add(j.Piezas); m.Add(j.Ausente ? 1 : 0);
                m.Add(t.Fase == Fase.Sobres && t.YaEligio(j) ? 1 : 0);
                m.Add(t.Fase == Fase.Adivinanza && t.YaEntrego(j) ? 1 : 0);
                m.Add(j.Lugar);
            }
            foreach (var j in t.Orden) m.Add(j.Numero);
            bool jugando = t.Fase != Fase.Sobres && t.Fase != Fase.Final;
            m.Add(t.Intentos);
            // One bit per flag; for example Cruzo plus Adivinada sends 1|4 = 5.
            m.Add((t.Cruzo ? 1 : 0) | (t.SeAcaboElTiempo ? 2 : 0) | (t.Adivinada ? 4 : 0) | (t.TurnoTerminado ? 8 : 0) | (t.HuboEmpate ? 16 : 0));
            m.Add(t.PuntosDelCreador);
            // The secret goes out only in playing phases, and only to the creator or to everyone
            // once the turn has ended in Resultado; otherwise a null text is written.
            bool mostrar = jugando && (yo == t.Creador || (t.Fase == Fase.Resultado && t.TurnoTerminado));
            Red.Poner(m, mostrar ? t.Secreta.Nombre : null);
            m.Add(jugando ? t.Pistas.Count : 0);
            if (jugando) foreach (var r in t.Pistas) { Red.Poner(m, r.Palabra.Nombre); m.Add(r.Puntaje); m.Add(r.Etapa); m.Add(r.Numero); }
            // Only the receiving player's own envelope is sent, each word with a used flag.
            m.Add(yo.Sobre.Count);
            foreach (var p in yo.Sobre) { Red.Poner(m, p.Nombre); m.Add(yo.Usadas.Contains(p) ? 1 : 0); }
            m.Add((t.PuedeComprarDe(yo) ? 1 : 0) | (t.TieneSegundaDe(yo) ? 2 : 0) | (t.Fase == Fase.Adivinanza && t.YaCompro(yo) ? 4 : 0));
            bool resultado = t.Fase == Fase.Resultado;
            m.Add(resultado ? t.Entregas.Count : 0);
            if (resultado) foreach (var e in t.Entregas)
            {
                m.Add(e.Jugador.Numero); m.Add(e.Acerto ? 1 : 0); m.Add(e.Respuestas.Length);
                foreach (var r in e.Respuestas)
                    if (r.Length == 0) m.Add(Red.SinPalabra);
                    else
                    {
                        // An empty answer becomes SinPalabra, and an answer equal to the secret is
                        // shown as the secret's name. Text the dictionary does not know is sent as
                        // Red.Oculta instead of the raw string.
                        var p = t.EsLaPalabra(r) ? t.Secreta : dic.Buscar(r);
                        if (p == null) m.Add(Red.Oculta); else Red.Poner(m, p.Nombre);
                    }
            }
            m.Add(t.Fase == Fase.Final ? t.Clasificacion.Count : 0);
            if (t.Fase == Fase.Final) foreach (var j in t.Clasificacion) m.Add(j.Numero);
            return m.ToArray();
        }

        /// <summary>
        /// Numero is the network number (0 for the host) and A, B are the nickname parts. Jugador
        /// is filled by Empezar, and Pensando marks a pending asynchronous check.
        /// </summary>
        private class Invitado
        {
            public int Numero, A, B;
            public Jugador Jugador;
            public bool Pensando;
        }
    }

    // Lo que le toca ver a un jugador cuando la partida está en curso.
    public class VistaPartida
    {
        public class Otro
        {
            public string Nombre;
            public int Puntos, Piezas, Lugar;
            public bool Ausente, Eligio, Entrego;
        }
        public class Respuestas
        {
            public int Jugador;
            public bool Acerto;
            public List<string> Palabras = new List<string>();
        }

        public Fase Fase;
        public int Ronda, Turno, Etapa, Reloj, Yo, Intentos, PuntosDelCreador;
        public readonly List<Otro> Jugadores = new List<Otro>();
        public readonly List<int> Orden = new List<int>();
        public bool Cruzo, SeAcaboElTiempo, Adivinada, TurnoTerminado, HuboEmpate;
        public Palabra Secreta;
        public readonly List<Registro> Pistas = new List<Registro>();
        public readonly List<Palabra> Sobre = new List<Palabra>();
        public readonly List<bool> Usadas = new List<bool>();
        public bool PuedeComprar, TieneSegunda, YaCompre;
        public readonly List<Respuestas> Entregas = new List<Respuestas>();
        public readonly List<int> Clasificacion = new List<int>();
        // Lo que se ve de la partida: lo omite el reloj y nada más, para no repintar por los tictacs.
        public string Huella = "";

        /// <summary>
        /// Looks up the creator's number by turn position, so it throws if Turno is outside Orden.
        /// </summary>
        public int Creador => Orden[Turno];

        /// <summary>
        /// Reads the values in the same order Mirada writes them, starting at index 1 to skip the
        /// tag. It returns null on a truncated message, a player count outside 1..MaximoJugadores,
        /// or a null clue or envelope word. A null secret is allowed.
        /// </summary>
        public static VistaPartida Leer(int[] m)
        {
            try
            {
                int k = 1;
                Func<int> n = () => m[k++];
                // Words are rebuilt with Id -1 and a Clave normalized locally.
                Func<Palabra> palabra = () => { var s = Red.Leer(m, ref k); return s == null ? null : new Palabra { Id = -1, Nombre = s, Clave = Texto.Normalizar(s) }; };
                var v = new VistaPartida { Fase = (Fase)n(), Ronda = n(), Turno = n(), Etapa = n(), Reloj = n(), Yo = n() };
                int nj = n();
                if (nj < 1 || nj > ReglasOficiales.MaximoJugadores) return null;
                // C# evaluates initializer arguments left to right, so the n() calls consume
                // values in the order Mirada wrote them.
                for (int i = 0; i < nj; i++) v.Jugadores.Add(new Otro { Nombre = Apodos.Nombre(n(), n()), Puntos = n(), Piezas = n(), Ausente = n() == 1, Eligio = n() == 1, Entrego = n() == 1, Lugar = n() });
                for (int i = 0; i < nj; i++) v.Orden.Add(n());
                v.Intentos = n();
                int b = n();
                v.Cruzo = (b & 1) != 0; v.SeAcaboElTiempo = (b & 2) != 0; v.Adivinada = (b & 4) != 0;
                v.TurnoTerminado = (b & 8) != 0; v.HuboEmpate = (b & 16) != 0;
                v.PuntosDelCreador = n();
                v.Secreta = palabra();
                for (int i = n(); i > 0; i--) v.Pistas.Add(new Registro { Palabra = palabra(), Puntaje = n(), Etapa = n(), Numero = n(), Tipo = Tipo.Pista });
                for (int i = n(); i > 0; i--) { v.Sobre.Add(palabra()); v.Usadas.Add(n() == 1); }
                int c = n();
                v.PuedeComprar = (c & 1) != 0; v.TieneSegunda = (c & 2) != 0; v.YaCompre = (c & 4) != 0;
                for (int i = n(); i > 0; i--)
                {
                    var e = new Respuestas { Jugador = n(), Acerto = n() == 1 };
                    for (int j = n(); j > 0; j--) e.Palabras.Add(Red.Leer(m, ref k));
                    v.Entregas.Add(e);
                }
                for (int i = n(); i > 0; i--) v.Clasificacion.Add(n());
                if (v.Pistas.Exists(r => r.Palabra == null) || v.Sobre.Contains(null)) return null;
                // The copy has the clock zeroed, so two snapshots that differ only in the
                // countdown get the same Huella.
                var m2 = (int[])m.Clone();
                m2[5] = 0;
                v.Huella = string.Join(",", m2);
                return v;
            }
            catch (IndexOutOfRangeException) { return null; }
        }
    }
}
