using System;
using System.Collections.Generic;

namespace Termo
{
    /// <summary>Reglas del juego de mesa oficial.</summary>
    public static class ReglasOficiales
    {
        public const int Rondas = 2;
        public const int Etapas = 3;
        public const int IntentosDePista = 10;
        public const float SegundosDePistas = 900f;
        public const float SegundosDeAdivinar = 300f;
        public const int PalabrasPorSobre = 5;
        public const int CostoSegundaRespuesta = 1;
        public const int PuntosPorAcertar = 1;
        public const int PiezasAlPrimero = 4;
        public const int MinimoJugadores = 3;
        public const int MaximoJugadores = 8;
        public const int PiezasIniciales = 5;
        /// <summary>Palabras que no pueden ser secretas.</summary>
        public static readonly string[] Propios = { "marte", "navidad", "halloween", "tierra" };

    }

    public class Jugador
    {
        public int Numero;
        public string Nombre;
        public int Puntos;
        public int Piezas;
        public bool Ausente;

        /// <summary>La palabra por la que se juega la etapa que toca.</summary>
        public Palabra Palabra;

        /// <summary>Las cinco palabras de su sobre.</summary>
        public readonly List<Palabra> Sobre = new List<Palabra>();

        /// <summary>Las palabras que ya ha usado entre las dos rondas.</summary>
        public readonly List<Palabra> Usadas = new List<Palabra>();

        public int Lugar;
        public string Destino = "";
    }

    public class Entrega
    {
        public Jugador Jugador;
        public string[] Respuestas;
        public bool Acerto;
    }

    /// <summary>Partida de Termopalabra entre varios jugadores, en el ritmo del juego de mesa.</summary>
    public class Torneo
    {
        public readonly Diccionario Diccionario;
        public readonly IMedidor Medidor;
        public readonly bool PorTurnos;

        public readonly List<Jugador> Jugadores = new List<Jugador>();
        /// <summary>El orden de la ronda uno; en la dos es el inverso.</summary>
        public readonly List<Jugador> Orden = new List<Jugador>();

        private int contador;

        public Fase Fase { get; private set; }
        public int Ronda { get; private set; }
        public int Turno { get; private set; }
        public int Etapa { get; private set; }
        public float Reloj { get; private set; }
        public int Intentos { get; private set; }
        public Registro UltimaPista { get; private set; }

        /// <summary>Si la pista del último intento cruzó el «!».</summary>
        public bool Cruzo { get; private set; }

        /// <summary>Si el tiempo se acabó de verdad, y no porque se cerrara a la fuerza.</summary>
        public bool SeAcaboElTiempo { get; private set; }

        public readonly List<Registro> Pistas = new List<Registro>();
        public readonly List<Entrega> Entregas = new List<Entrega>();
        public bool Adivinada { get; private set; }
        public bool TurnoTerminado { get; private set; }
        public int PuntosDelCreador { get; private set; }
        public List<Jugador> Clasificacion { get; private set; }
        public bool HuboEmpate { get; private set; }

        private readonly List<Jugador> adivinadores = new List<Jugador>();
        private readonly HashSet<Jugador> compraron = new HashSet<Jugador>();
        private readonly HashSet<Jugador> conSegunda = new HashSet<Jugador>();

        public Torneo(Diccionario diccionario, IMedidor medidor, int jugadores,
                      int piezas = ReglasOficiales.PiezasIniciales, int semilla = 0,
                      IList<string> nombres = null, bool porTurnos = true)
        {
            if (jugadores < ReglasOficiales.MinimoJugadores || jugadores > ReglasOficiales.MaximoJugadores)
            {
                throw new ArgumentOutOfRangeException("jugadores");
            }
            Diccionario = diccionario;
            Medidor = medidor;
            PorTurnos = porTurnos;

            var azar = semilla == 0 ? new Random() : new Random(semilla);
            var banco = new List<Palabra>();
            var propios = new HashSet<string>(ReglasOficiales.Propios);
            foreach (Palabra p in diccionario.Secretas)
            {
                if (p.Nombre.Length >= 3 && !p.Nombre.Contains(" ") && !propios.Contains(p.Clave)) banco.Add(p);
            }

            for (int i = 0; i < jugadores; i++)
            {
                string dado = nombres != null && i < nombres.Count ? (nombres[i] ?? "").Trim() : "";
                var j = new Jugador {
                    Numero = i, Nombre = dado.Length > 0 ? dado : Colores[i],
                    Piezas = Math.Max(0, piezas)
                };
                for (int k = 0; k < ReglasOficiales.PalabrasPorSobre; k++)
                {
                    int n = azar.Next(banco.Count);
                    j.Sobre.Add(banco[n]);
                    banco.RemoveAt(n);
                }
                Jugadores.Add(j);
            }
            Orden.AddRange(Jugadores);
            // El orden se sortea.
            for (int i = Orden.Count - 1; i > 0; i--)
            {
                int n = azar.Next(i + 1);
                Jugador t = Orden[i]; Orden[i] = Orden[n]; Orden[n] = t;
            }
            Ronda = 1;
            Fase = Fase.Sobres;
        }

        /// <summary>Cuánto vale un acierto en esta ronda: el doble en la segunda.</summary>
        public int Multiplicador { get { return Ronda == 2 ? 2 : 1; } }

        public bool YaEligio(Jugador j)
        {
            return j.Usadas.Count >= Ronda;
        }

        /// <summary>El siguiente que todavía tiene que elegir su palabra.</summary>
        public Jugador QuienElige
        {
            get
            {
                return Fase != Fase.Sobres ? null : Orden.Find(j => !YaEligio(j));
            }
        }

        public bool Elegir(int opcion) { return ElegirDe(QuienElige, opcion); }

        /// <summary>El jugador que toca pulsa una de sus cinco palabras.</summary>
        public bool ElegirDe(Jugador j, int opcion)
        {
            return j != null && opcion >= 0 && opcion < j.Sobre.Count && ElegirPalabra(j, j.Sobre[opcion]);
        }

        /// <summary>Para los sobres que traen palabras en vez de números.</summary>
        public bool ElegirPalabra(Jugador j, Palabra p)
        {
            if (Fase != Fase.Sobres || j == null || p == null || YaEligio(j) || j.Usadas.Contains(p)) return false;
            j.Palabra = p;
            j.Usadas.Add(j.Palabra);
            if (Orden.TrueForAll(YaEligio))
            {
                Turno = 0;
                EmpezarPalabra();
            }
            return true;
        }

        /// <summary>Revisa una palabra escrita que el resto no ve.
        /// Si el diccionario la conoce ya está lista; si no, la IA decide si es un sustantivo.</summary>
        public static void RevisarOculta(Diccionario dic, IJuez juez, string escrito, Action<Palabra, int> listo)
        {
            string a = Texto.UnaPalabra(escrito);
            if (a == "") { listo(null, Motivos.Formato); return; }

            Palabra conocida = dic.Buscar(a);
            if (conocida != null && Array.IndexOf(ReglasOficiales.Propios, conocida.Clave) >= 0)
            { listo(null, Motivos.NoApta); return; }
            if (conocida != null && conocida.PuedeSerSecreta && !conocida.Nombre.Contains(" "))
            {
                listo(conocida, 0);
                return;
            }
            if (juez == null) { listo(null, conocida == null ? Motivos.Desconocida : Motivos.OcultaNoVale); return; }

            juez.Preguntar(a, null, v => {
                if (!v.Responde) { listo(null, Motivos.SinIA); return; }
                if (!v.Apta) { listo(null, Motivos.NoApta); return; }
                if (!v.Sustantivo) { listo(null, Motivos.NoSustantivo); return; }
                // La forma de la IA se usa solo si es la misma palabra que la escrita.
                string d = v.Palabra != null && Texto.Normalizar(v.Palabra) == Texto.Normalizar(a) ? v.Palabra : a;
                Palabra nueva = dic.AgregarDeIA(d);
                nueva.EsSustantivo = true;   // la IA ya ha decidido que lo es
                listo(nueva, 0);
            });
        }

        public Jugador Creador { get { return Orden[Turno]; } }
        public Palabra Secreta { get { return Creador.Palabra; } }

        private void EmpezarPalabra()
        {
            Pistas.Clear();
            compraron.Clear();
            contador = 0;
            Etapa = 1;
            EmpezarPistas();
        }

        private void EmpezarPistas()
        {
            Fase = Fase.Pistas;
            Reloj = ReglasOficiales.SegundosDePistas;
            Intentos = 0;
            Cruzo = SeAcaboElTiempo = false;
            UltimaPista = null;
            Entregas.Clear();
            // Si el que toca se ha ido, nadie le da pistas: se pasa solo a la adivinanza.
            if (Creador.Ausente) Fase = Fase.PistasCerradas;
        }

        /// <summary>Comprueba una pista sin anotarla: el cliente lo usa para no gastar un
        /// viaje a la IA en una palabra que va a rechazarse.</summary>
        /// <returns>0 si se puede dar; si no, el código del motivo.</returns>
        public static int PrevisarPista(IEnumerable<Registro> pistas, Palabra secreta, string escrito)
        {
            string a = Texto.UnaPalabra(escrito);
            if (a == "") return Motivos.Formato;
            if (Texto.EsVariante(a, secreta.Clave)) return Motivos.Delata;
            string n = Texto.Normalizar(a);
            foreach (Registro r in pistas) if (r.Palabra.Clave == n) return Motivos.Repetida;
            return 0;
        }

        /// <summary>Anota una pista: si llega al «!» o se acaban los intentos, se cierran las pistas.</summary>
        public Respuesta DarPista(string escrito, Veredicto ia = null)
        {
            if (Fase != Fase.Pistas) return Respuesta.Por(Motivos.Cerrada);
            if (Texto.EsVariante(escrito, Secreta.Clave)) return Respuesta.Por(Motivos.Delata);   // la misma palabra no es una pista

            Palabra p;
            if (ia != null && ia.Responde)
            {
                // La IA ha decidido si vale: no se comprueba en el diccionario.
                if (!ia.Apta) return Respuesta.Por(Motivos.NoApta);
                if (!ia.Sustantivo) return Respuesta.Por(Motivos.NoSustantivo);
                p = Diccionario.AgregarDeIA(Texto.UnaPalabra(escrito));
                if (p == null) return Respuesta.Por(Motivos.Formato);
                foreach (Registro q in Pistas) if (q.Palabra == p) return Respuesta.Por(Motivos.Repetida);
            }
            else
            {
                p = Tablero.Revisar(Diccionario, Pistas, escrito, out Respuesta no);
                if (p == null) return no;
                if (!p.EsSustantivo) return Respuesta.No("«" + p.Nombre + "» no vale: la pista tiene que ser un SUSTANTIVO.", Motivos.NoSustantivo);
            }
            if (p == Secreta || Texto.EsVariante(p.Clave, Secreta.Clave)) return Respuesta.Por(Motivos.Delata);   // la misma palabra no es una pista

            // Si contestó la IA, su puntaje manda; si no, el del medidor.
            int centesimas = ia != null && ia.Responde
                ? Math.Max(0, Math.Min(Escala.Sinonimo, ia.Puntaje))
                : Medidor.Puntaje(p, Secreta);
            Registro r = new Registro { Palabra = p, Puntaje = centesimas, Tipo = Tipo.Pista, Numero = ++contador, Etapa = Etapa };
            Tablero.Insertar(Pistas, r);
            UltimaPista = r;
            Intentos++;

            string mensaje = "«" + p.Nombre + "»: " + Escala.Texto(r.Puntaje);
            if (r.Puntaje >= Escala.Umbral)
            {
                Cruzo = true;
                Fase = Fase.PistasCerradas;
            }
            else if (Intentos >= ReglasOficiales.IntentosDePista)
            {
                Fase = Fase.PistasCerradas;
            }
            return new Respuesta { Valida = true, Registro = r, Mensaje = mensaje };
        }

        /// <summary>Como <see cref="DarPista"/> pero pidiéndole el puntaje a la IA.</summary>
        public void PistaConJuez(IJuez juez, string escrito, Action<Respuesta> listo)
        {
            if (Fase != Fase.Pistas) { listo(Respuesta.Por(Motivos.Cerrada)); return; }
            int igual = PrevisarPista(Pistas, Secreta, escrito);
            if (juez == null || igual == Motivos.Formato && Diccionario.Buscar(escrito) != null)
            {
                listo(DarPista(escrito));
                return;
            }
            if (igual != 0) { listo(Respuesta.Por(igual)); return; }

            // Si al contestar la IA ya cambió la etapa, la respuesta no vale.
            int r = Ronda, t = Turno, e = Etapa;
            juez.Preguntar(Texto.UnaPalabra(escrito), Secreta.Nombre.ToLowerInvariant(), v => {
                if (Fase != Fase.Pistas || r != Ronda || t != Turno || e != Etapa)
                {
                    listo(Respuesta.Por(Motivos.Cerrada));
                    return;
                }
                if (v.Responde)
                {
                    listo(DarPista(escrito, v));
                    return;
                }
                // Sin la IA se juzga por el diccionario.
                if (Diccionario.Buscar(escrito) == null) { listo(Respuesta.Por(Motivos.SinIA)); return; }
                Respuesta s = DarPista(escrito);
                s.SinIA = true;
                if (s.Valida) s.Mensaje += "  (la IA no contestó: usé el diccionario)";
                listo(s);
            });
        }

        public Registro MejorPista { get { return Pistas.Count > 0 ? Pistas[0] : null; } }

        // ---------- Adivinanza ----------

        public bool EmpezarAdivinanza()
        {
            if (Fase != Fase.PistasCerradas) return false;
            Fase = Fase.Adivinanza;
            Reloj = ReglasOficiales.SegundosDeAdivinar;
            adivinadores.Clear();
            conSegunda.Clear();
            // Las respuestas se cuentan en orden de turno: empieza el de la izquierda.
            for (int d = 1; d < Orden.Count; d++) adivinadores.Add(Orden[(Turno + d) % Orden.Count]);
            Entregas.Clear();
            SaltarAusentes();
            return true;
        }

        public bool YaEntrego(Jugador j)
        {
            return Entregas.Exists(e => e.Jugador == j);
        }

        /// <summary>Si el jugador adivina esta palabra y todavía no ha entregado.</summary>
        public bool LeTocaAdivinar(Jugador j)
        {
            return Fase == Fase.Adivinanza && adivinadores.Contains(j) && !YaEntrego(j);
        }

        public Jugador QuienAdivina
        {
            get { return Fase == Fase.Adivinanza ? adivinadores.Find(j => !YaEntrego(j)) : null; }
        }

        /// <summary>Si al que adivina le sale una segunda respuesta por una ficha.</summary>
        public bool TieneSegunda { get { return TieneSegundaDe(QuienAdivina); } }
        public bool YaComproParaEstaPalabra { get { return YaCompro(QuienAdivina); } }
        public bool PuedeComprar { get { return PuedeComprarDe(QuienAdivina); } }

        public bool TieneSegundaDe(Jugador j) { return j != null && conSegunda.Contains(j); }
        public bool YaCompro(Jugador j) { return j != null && compraron.Contains(j); }
        public bool PuedeComprarDe(Jugador j)
        {
            return j != null && LeTocaAdivinar(j) && !compraron.Contains(j) && j.Piezas >= ReglasOficiales.CostoSegundaRespuesta;
        }

        public bool ComprarSegunda() { return ComprarSegundaDe(QuienAdivina); }

        public bool ComprarSegundaDe(Jugador j)
        {
            if (!PuedeComprarDe(j)) return false;
            j.Piezas -= ReglasOficiales.CostoSegundaRespuesta;
            compraron.Add(j);
            conSegunda.Add(j);
            return true;
        }

        /// <summary>En la versión por turnos, lo que escribe el jugador que adivina.</summary>
        public bool Responder(string primera, string segunda = null) { return ResponderDe(QuienAdivina, primera, segunda); }
        public bool ResponderDe(Jugador j, string primera, string segunda = null)
        {
            if (j == null || !LeTocaAdivinar(j)) return false;
            Guardar(j, primera, segunda);
            if (PorTurnos) Reloj = ReglasOficiales.SegundosDeAdivinar;
            SaltarAusentes();
            return true;
        }

        private void Guardar(Jugador j, string primera, string segunda)
        {
            var rs = new List<string> { (primera ?? "").Trim() };
            if (conSegunda.Contains(j)) rs.Add((segunda ?? "").Trim());
            Entregas.Add(new Entrega { Jugador = j, Respuestas = rs.ToArray() });
        }

        private void SaltarAusentes()
        {
            foreach (Jugador j in adivinadores)
            {
                if (j.Ausente && !YaEntrego(j)) Guardar(j, "", "");
            }
            if (adivinadores.TrueForAll(YaEntrego)) Revelar();
        }

        /// <summary>El jugador se va: en los sobres se elige por él; si es quien crea, o le toca
        /// adivinar, se cierra su turno para no dejar la partida parada.</summary>
        public void Salio(Jugador j)
        {
            j.Ausente = true;
            if (Fase == Fase.Sobres)
            {
                for (int i = 0; i < j.Sobre.Count; i++) if (ElegirDe(j, i)) return;
                return;
            }
            if (Fase == Fase.Pistas && Creador == j) Fase = Fase.PistasCerradas;
            else if (Fase == Fase.Adivinanza) SaltarAusentes();
        }

        /// <summary>Lo llama el reloj. Devuelve true si se acabó el tiempo.</summary>
        public bool Pasar(float segundos)
        {
            if (Fase != Fase.Pistas && Fase != Fase.Adivinanza) return false;

            Reloj -= segundos;
            if (Reloj > 0f) return false;

            Reloj = 0f;
            if (Fase == Fase.Pistas)
            {
                SeAcaboElTiempo = true;
                Fase = Fase.PistasCerradas;
            }
            else if (PorTurnos)
            {
                ResponderDe(QuienAdivina, "", "");
            }
            else
            {
                foreach (Jugador j in adivinadores)
                {
                    if (!YaEntrego(j)) Guardar(j, "", "");
                }
                Revelar();
            }
            return true;
        }

        /// <summary>Si lo escrito vale como la palabra secreta.</summary>
        public bool EsLaPalabra(string respuesta)
        {
            return !string.IsNullOrEmpty(respuesta) && (Diccionario.Buscar(respuesta) == Secreta || Texto.Normalizar(respuesta) == Secreta.Clave);
        }

        private void Revelar()
        {
            conSegunda.Clear();
            // El orden en que se cuentan unas y otras: el del turno, empezando por la izquierda.
            Entregas.Sort((a, b) => adivinadores.IndexOf(a.Jugador).CompareTo(adivinadores.IndexOf(b.Jugador)));
            Adivinada = false;
            PuntosDelCreador = 0;
            foreach (Entrega entrega in Entregas)
            {
                entrega.Acerto = false;
                foreach (string r in entrega.Respuestas) if (EsLaPalabra(r)) entrega.Acerto = true;
                if (entrega.Acerto)
                {
                    Adivinada = true;
                    entrega.Jugador.Puntos += Multiplicador;
                }
            }

            if (!Adivinada)
            {
                // El que crea gana tantos puntos como etapa: más cuanto más tardaron.
                PuntosDelCreador = Etapa * Multiplicador;
                Creador.Puntos += PuntosDelCreador;
            }
            TurnoTerminado = Adivinada || Etapa >= ReglasOficiales.Etapas;
            Fase = Fase.Resultado;
        }

        public bool Continuar()
        {
            if (Fase != Fase.Resultado) return false;
            if (!TurnoTerminado)
            {
                Etapa++;
                EmpezarPistas();
            }
            else if (Turno + 1 < Orden.Count)
            {
                Turno++;
                EmpezarPalabra();
            }
            else if (Ronda < ReglasOficiales.Rondas)
            {
                Ronda++;
                Turno = 0;
                Fase = Fase.Sobres;
                foreach (Jugador j in Orden) if (j.Ausente) Salio(j);
            }
            else
            {
                Terminar();
            }
            return true;
        }

        private void Terminar()
        {
            Fase = Fase.Final;
            Clasificacion = new List<Jugador>(Jugadores);
            // Empates: manda quien más fichas tiene, y si no, el orden del sorteo.
            Clasificacion.Sort((a, b) => a.Puntos != b.Puntos ? b.Puntos.CompareTo(a.Puntos)
                : a.Piezas != b.Piezas ? b.Piezas.CompareTo(a.Piezas) : Orden.IndexOf(a).CompareTo(Orden.IndexOf(b)));
            for (int i = 0; i < Clasificacion.Count; i++)
            {
                var j = Clasificacion[i];
                if (i > 0 && Clasificacion[i - 1].Puntos == j.Puntos) HuboEmpate = true;
                j.Lugar = i + 1;
                j.Destino = Destino(j.Lugar, Clasificacion.Count);
            }
            // El ganador se lleva 4 fichas más.
            Clasificacion[0].Piezas += ReglasOficiales.PiezasAlPrimero;
        }

        public static string Destino(int lugar, int jugadores)
        {
            return lugar <= 2 ? "VIVIENDA" : lugar == jugadores ? "ELIMINADO" : "PRISIÓN";
        }

        public static readonly string[] Colores =
        {
            "ROJO", "AZUL", "VERDE", "AMARILLO", "MORADO", "NARANJA", "ROSA", "CELESTE"
        };
    }
}
