/*
 * Runs a single-player guessing game: each accepted word is scored against the hidden word by the
 * medidor, recorded in Historial through Tablero, and the game ends when the hidden word is hit or
 * the player gives up. Normal and risky tries both pass through Tablero.Revisar and then Anotar.
 * Risky tries become available only once the best score reaches Escala.Umbral, and a miss costs
 * fichas. Hints are paid from the same fichas through Cobrar, and Ganar sets the final points from
 * the try count and the fichas left.
 */
using System;
using System.Collections.Generic;

namespace Termo
{
    /// <summary>Una partida de Termopalabra, pensada para un jugador.</summary>
    public class Partida
    {
        public readonly Diccionario Diccionario;
        public readonly IMedidor Medidor;
        public readonly Palabra Secreta;
        public readonly int FichasIniciales;

        public Registro Ultimo { get; private set; }
        public int Fichas { get; private set; }
        public int Intentos { get; private set; }
        public bool Terminada { get; private set; }
        public bool Adivinada { get; private set; }
        public bool PorArriesgo { get; private set; }
        public int Puntos { get; private set; }

        private int contador;
        private bool dioLetras, dioCategoria, dioInicial;
        private readonly Random azar;

        /// <summary>Palabras intentadas, empezando por la más cerca.</summary>
        public readonly List<Registro> Historial = new List<Registro>();

        /// <summary>Datos que se le han dado por fichas, en el orden en que se compraron.</summary>
        public readonly List<string> Datos = new List<string>();

        public Partida(Diccionario diccionario, IMedidor medidor, Palabra secreta,
                       Dificultad dificultad, int semilla = 0)
        {
            // The hidden word is validated before any field is set, so a rejected constructor
            // leaves nothing half-built.
            if (secreta == null || !secreta.PuedeSerSecreta)
            {
                throw new ArgumentException("Esa palabra no puede ser secreta");
            }
            Diccionario = diccionario;
            Medidor = medidor;
            Secreta = secreta;
            Fichas = FichasIniciales = Reglas.Fichas(dificultad);
            // A seed of 0 gives an unseeded Random; any other seed makes the choices in
            // BuscarCercana repeatable.
            azar = semilla == 0 ? new Random() : new Random(semilla);
        }

        /// <summary>La mejor temperatura conseguida hasta ahora.</summary>
        public int Mejor
        {
            // This reads the first entry, so it relies on Tablero.Insertar keeping the best score
            // in front; with an empty history it gives 0, which keeps Desbloqueado false.
            get { return Historial.Count > 0 ? Historial[0].Puntaje : 0; }
        }

        /// <summary>Están desbloqueados los pasos grandes.</summary>
        public bool Desbloqueado { get { return Mejor >= Escala.Umbral; } }

        public bool PuedeProbar { get { return !Terminada; } }

        /// <summary>
        /// Requiring at least the miss cost before a risky try means the deduction after a miss can
        /// never take Fichas below zero.
        /// </summary>
        public bool PuedeArriesgar { get { return !Terminada && Desbloqueado && Fichas >= Reglas.CostoFallarArriesgo; } }

        /// <summary>
        /// contador grows for every recorded entry, including words bought through PistaCercana, so
        /// Numero counts all entries while Intentos counts only tries.
        /// </summary>
        private Registro Anotar(Palabra p, Tipo tipo)
        {
            var r = new Registro
            {
                Numero = ++contador, Palabra = p,
                Puntaje = Medidor.Puntaje(p, Secreta), Tipo = tipo
            };
            Tablero.Insertar(Historial, r);
            Ultimo = r;
            return r;
        }

        /// <summary>Una palabra normal: la temperatura y, si no es la buena, recargan las fichas.</summary>
        public Respuesta Probar(string escrito)
        {
            if (Terminada) return Respuesta.No("", 0);

            // When Revisar returns null it has already built the rejection in no, and that
            // rejection is returned without counting a try.
            Palabra p = Tablero.Revisar(Diccionario, Historial, escrito, out Respuesta no);
            if (p == null) return no;

            Intentos++;
            Registro r = Anotar(p, Tipo.Intento);

            // Ganar runs before the response is built, so Terminada is already true and the
            // message becomes the Final text.
            if (p == Secreta) Ganar(arriesgando: false);

            return new Respuesta
            {
                Valida = true, Registro = r,
                Mensaje = Terminada ? Final() : "«" + p.Nombre + "»: " + Escala.Texto(r.Puntaje)
            };
        }

        /// <summary>Un paso arriesgado: pierde fichas si no da.</summary>
        public Respuesta Arriesgar(string escrito)
        {
            if (Terminada) return Respuesta.No("", 0);
            // Before the unlock the call fails with an empty message; only a shortage of fichas
            // gets the explanatory text.
            if (!Desbloqueado) return Respuesta.No("", 0);
            if (!PuedeArriesgar)
            {
                return Respuesta.No("Para arriesgar necesitas " + Reglas.CostoFallarArriesgo + " fichas.", 0);
            }

            Palabra p = Tablero.Revisar(Diccionario, Historial, escrito, out Respuesta no);
            if (p == null) return no;

            Intentos++;
            Registro r = Anotar(p, Tipo.Arriesgo);

            // On a hit, Ganar scores the fichas as they stand, because the miss cost is charged
            // only in the else branch.
            if (p == Secreta) Ganar(true);
            else Fichas -= Reglas.CostoFallarArriesgo;

            string mensaje = Terminada
                ? Final()
                : "¡Fallaste! No es «" + p.Nombre + "» (" + Escala.Texto(r.Puntaje) + "). Pierdes "
                    + Reglas.CostoFallarArriesgo + " fichas.";
            return new Respuesta { Valida = true, Registro = r, Mensaje = mensaje };
        }

        /// <summary>
        /// Returns null when the charge succeeds and a rejection otherwise, and it deducts nothing
        /// if the game is over or the fichas are short.
        /// </summary>
        private Respuesta Cobrar(int costo)
        {
            if (Terminada) return Respuesta.No("", 0);
            if (Fichas < costo) return Respuesta.No("", 0);
            Fichas -= costo;
            return null;
        }

        // ---------- Pistas ----------

        public bool YaDioLetras { get { return dioLetras; } }
        public bool YaDioCategoria { get { return dioCategoria; } }
        public bool YaDioInicial { get { return dioInicial; } }

        private Respuesta Dato(string texto)
        {
            Datos.Add(texto);
            return new Respuesta { Valida = true, Mensaje = texto };
        }

        public Respuesta PistaLetras()
        {
            // The flag is checked before charging, so asking for the same hint again costs
            // nothing, and it is set only after a successful charge.
            if (dioLetras) return Respuesta.No("", 0);
            Respuesta no = Cobrar(Reglas.CostoLetras);
            if (no != null) return no;
            dioLetras = true;
            // Spaces are not counted: "agua viva" gives "Tiene 8 letras (en varias palabras)."
            int letras = Secreta.Nombre.Replace(" ", "").Length;
            return Dato("Tiene " + letras + " letras" + (Secreta.Nombre.Contains(" ") ? " (en varias palabras)." : "."));
        }

        public Respuesta PistaCategoria()
        {
            if (dioCategoria) return Respuesta.No("", 0);
            Respuesta no = Cobrar(Reglas.CostoCategoria);
            if (no != null) return no;
            dioCategoria = true;
            return Dato(Secreta.Categoria + ".");
        }

        public Respuesta PistaPrimeraLetra()
        {
            if (dioInicial) return Respuesta.No("", 0);
            Respuesta no = Cobrar(Reglas.CostoPrimeraLetra);
            if (no != null) return no;
            dioInicial = true;
            return Dato("Empieza con la letra " + char.ToUpperInvariant(Secreta.Nombre[0]) + ".");
        }

        /// <summary>Dice la temperatura de una palabra cercana a la mejor, para orientar.</summary>
        public Respuesta PistaCercana()
        {
            // The search runs before the charge, so no fichas are spent when no candidate exists.
            Palabra p = BuscarCercana();
            if (p == null) return Respuesta.No("", 0);

            Respuesta no = Cobrar(Reglas.CostoCercana);
            if (no != null) return no;

            // The hint word goes into Historial and can raise Mejor, and with it Desbloqueado,
            // without increasing Intentos.
            Registro r = Anotar(p, Tipo.Pista);
            return new Respuesta
            {
                Valida = true, Registro = r,
                Mensaje = "Pista: «" + p.Nombre + "» está al " + Escala.Texto(r.Puntaje) + "."
            };
        }

        /// <summary>Una palabra más caliente que la mejor, elegida al azar entre las tres
        /// que más se acercan al objetivo.</summary>
        private Palabra BuscarCercana()
        {
            var vistas = new HashSet<Palabra>();
            foreach (var r in Historial) vistas.Add(r.Palabra);

            // No sirve cualquier palabra que dé muchos puntos: tiene que acercarle al jugador.
            // Y con la misma raíz que la suya solo le descubre la familia.
            int objetivo = Mejor >= 8500 ? Escala.Sinonimo : Mejor + (Escala.Sinonimo - Mejor) / 2;
            var mejores = new List<KeyValuePair<int, Palabra>>();
            foreach (Palabra p in Diccionario.Todas)
            {
                // Skipped words are those in the hidden word's family, words that are not their
                // own family head, words already in the history, and variants of the hidden word's
                // key.
                if (p.Familia == Secreta.Familia || p.Familia != p || vistas.Contains(p) || Texto.EsVariante(p.Clave, Secreta.Clave)) continue;
                int t = Medidor.Puntaje(p, Secreta);
                // Only words that score strictly above the current best qualify, and each is keyed
                // by its distance from the target.
                if (t > Mejor) mejores.Add(new KeyValuePair<int, Palabra>(Math.Abs(t - objetivo), p));
            }
            if (mejores.Count == 0) return null;

            // Ties are broken by Id so the order is fixed before the random pick among the first
            // three, or fewer if there are fewer candidates.
            mejores.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.Id.CompareTo(b.Value.Id));
            return mejores[azar.Next(Math.Min(3, mejores.Count))].Value;
        }

        private void Ganar(bool arriesgando)
        {
            Terminada = true;
            Adivinada = true;
            PorArriesgo = arriesgando;
            // Menos intentos dan más puntos; cada ficha que sobra da 50.
            int buenos = Math.Max(100, 1000 - 20 * (Intentos - 1));
            Puntos = (buenos + 50 * Fichas) * (arriesgando ? Reglas.MultiplicadorArriesgo : 1);
        }

        /// <summary>En jugador solo: se acaba el tiempo (o se rinde) y pierde.</summary>
        public void Rendirse()
        {
            // Giving up leaves Adivinada and PorArriesgo false, which tells a loss apart from a
            // win.
            if (Terminada) return;
            Terminada = true;
            Puntos = 0;
        }

        private string Final()
        {
            return "¡EXACTO! Era «" + Secreta.Nombre + "».";
        }

        /// <summary>Cómo le está yendo, en una sola palabra.</summary>
        public static string Temperatura(int centesimas)
        {
            // The thresholds are tested in this order, so a value that meets several of them gets
            // the first label listed.
            if (centesimas >= Escala.Exacta) return "¡EXACTO!";
            if (centesimas >= Escala.Umbral) return "¡Hirviendo!";
            if (centesimas >= 8000) return "¡Quemando!";
            if (centesimas >= 6000) return "Caliente";
            if (centesimas >= 4000) return "Tibio";
            if (centesimas >= 2000) return "Frío";
            return "Helado";
        }
    }
}
