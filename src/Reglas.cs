/*
 * Holds the rejection codes with their player-facing texts, fixed costs and starting token counts,
 * and the records for clues and answers. It also holds Tablero, which turns typed text into a
 * dictionary word or an explained error and keeps the clue history ordered by score.
 */
using System.Collections.Generic;

namespace Termo
{
    // Por qué no se aceptó algo, y el texto que se le muestra al jugador.
    public static class Motivos
    {
        public const int Delata = 11;
        public const int NoSustantivo = 12;
        public const int NoApta = 13;
        public const int Repetida = 14;
        public const int Desconocida = 15;
        public const int OcultaNoVale = 16;
        public const int OcultaUsada = 17;
        public const int Formato = 18;
        public const int SinIA = 19;
        public const int Cerrada = 20;

        /// <summary>
        /// Any unlisted code, including 0, falls back to a generic "could not" text.
        /// </summary>
        public static string Texto(int cual)
        {
            switch (cual)
            {
                case Delata: return "¡Esa delata la palabra! Escribe otra.";
                case NoSustantivo: return "No vale: tiene que ser un SUSTANTIVO.";
                case NoApta: return "Esa no se vale (nada de nombres propios ni groserías).";
                case Repetida: return "Esa ya salió. No cuenta.";
                case Desconocida: return "No conozco esa palabra. Revisa cómo está escrita.";
                case OcultaNoVale: return "Esa no sirve. Escribe una cosa, animal, lugar o persona.";
                case OcultaUsada: return "Esa ya la usaste. Escribe otra.";
                case Formato: return "Escribe UNA sola palabra, solo con letras.";
                case SinIA: return "La IA no contesta. Prueba otra vez o usa una palabra más común.";
                case Cerrada: return "La fase de pistas ya está cerrada.";
            }
            return "No se pudo.";
        }
    }

    public static class Reglas
    {
        public const int CostoLetras = 1;
        public const int CostoCategoria = 2;
        public const int CostoCercana = 2;
        public const int CostoPrimeraLetra = 3;
        public const int CostoFallarArriesgo = 3;
        public const int MultiplicadorArriesgo = 2;

        /// <summary>
        /// Normal gives 10 tokens, Facil 15, and any other difficulty 6.
        /// </summary>
        public static int Fichas(Dificultad d)
        {
            switch (d)
            {
                case Dificultad.Normal: return 10;
                case Dificultad.Facil: return 15;
            }
            return 6;
        }
    }

    public class Registro
    {
        public Palabra Palabra;
        public int Puntaje;
        public Tipo Tipo;
        public int Numero;
        public int Etapa;
    }

    public class Respuesta
    {
        public bool Valida;
        public int Motivo;
        public bool SinIA;
        public Registro Registro;
        public List<string> Sugerencias;
        public string Mensaje = "";

        /// <summary>
        /// Valida stays false, so every result built here is a rejection.
        /// </summary>
        public static Respuesta No(string mensaje, int motivo = 0)
        {
            return new Respuesta { Mensaje = mensaje, Motivo = motivo };
        }

        /// <summary>
        /// Builds the rejection with the standard text for that code.
        /// </summary>
        public static Respuesta Por(int motivo)
        {
            return No(Motivos.Texto(motivo), motivo);
        }
    }

    public static class Tablero
    {
        // La palabra del diccionario que corresponde a lo escrito, o null con el error que lo explica.
        public static Palabra Revisar(Diccionario dic, List<Registro> historial, string escrito, out Respuesta error)
        {
            // The checks run in order. Empty after normalizing gives Formato. Unknown to the
            // dictionary gives Desconocida, with up to three suggestions. A word already in the
            // history gives Repetida, quoting its earlier score.
            error = null;
            if (Texto.Normalizar(escrito).Length == 0)
            {
                error = Respuesta.No("Escribe una palabra.", Motivos.Formato);
                return null;
            }
            var palabra = dic.Buscar(escrito);
            if (palabra == null)
            {
                var sugerencias = dic.Sugerir(escrito, 3);
                var cola = sugerencias.Count > 0 ? " ¿Quisiste decir: " + string.Join(", ", sugerencias) + "?" : " Prueba con otra.";
                error = Respuesta.No("No conozco «" + escrito.Trim() + "»." + cola, Motivos.Desconocida);
                error.Sugerencias = sugerencias;
                return null;
            }
            foreach (var r in historial)
            {
                // Matching is by reference, so a repeat is caught only when the dictionary returns
                // the same instance for both spellings.
                if (ReferenceEquals(r.Palabra, palabra))
                {
                    error = Respuesta.No("«" + palabra.Nombre + "» ya salió: " + Escala.Texto(r.Puntaje) + ". No cuenta.", Motivos.Repetida);
                    return null;
                }
            }
            return palabra;
        }

        // Mete el registro detrás de todos los que tienen igual o más puntaje.
        public static void Insertar(List<Registro> historial, Registro r)
        {
            // With scores [9800, 9500, 9500] a new 9500 goes to index 3, after the equal ones, so
            // earlier entries keep their place.
            int i = 0;
            while (i < historial.Count && historial[i].Puntaje >= r.Puntaje) i++;
            historial.Insert(i, r);
        }
    }
}
