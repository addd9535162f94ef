using System;
using System.Collections.Generic;
using System.Text;

namespace Termo
{
    // Normaliza y compara nombres: lo que el jugador escribe contra lo que hay en las listas.
    public static class Texto
    {
        public const int LargoDePalabra = 24;

        // Wikcionario indexa con artículo: "el queso", "la mesa"... Los quito al normalizar.
        private static readonly HashSet<string> Articulos = new HashSet<string>{ "el", "la", "los", "las", "un", "una", "unos", "unas" };

        // Una sola palabra, minúsculas, sin acentos visibles salvo la ñ. Vacío si no pasa.
        public static string UnaPalabra(string escrito)
        {
            if (string.IsNullOrEmpty(escrito)) return "";
            // Composing to FormC first turns a decomposed accent into a single char that EsLetra
            // accepts.
            var partes = escrito.Normalize(NormalizationForm.FormC).ToLowerInvariant().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // One leading article is allowed, so "la mesa!" gives "mesa" while "gato negro" gives
            // empty. Trailing . , ! ? are trimmed, then 2 to 24 letters are required, and accents
            // are kept.
            int desde = partes.Length == 2 && Articulos.Contains(partes[0]) ? 1 : 0;
            if (partes.Length != desde + 1) return "";
            var palabra = partes[desde].TrimEnd('.', ',', '!', '?');
            if (palabra.Length < 2 || palabra.Length > LargoDePalabra) return "";
            foreach (var c in palabra) if (!EsLetra(c)) return "";
            return palabra;
        }

        public static bool EsLetra(char c)
        {
            // Expects lowercase input, so uppercase letters are rejected.
            return (c >= 'a' && c <= 'z') || "ñáéíóúü".IndexOf(c) >= 0;
        }

        // "la_Mesa" -> "mesa": sin acentos, la ñ se conserva, sin artículo delante.
        public static string Normalizar(string escrito)
        {
            if (string.IsNullOrEmpty(escrito)) return "";
            var partes = new List<string>();
            var actual = new StringBuilder();
            foreach (var c in escrito.Normalize(NormalizationForm.FormC).ToLowerInvariant())
            {
                // Accents are dropped but ñ stays, since SinAcento does not map it. "Él_Niño"
                // gives "niño" once the leading article is removed.
                var limpio = SinAcento(c);
                if ((limpio >= 'a' && limpio <= 'z') || limpio == 'ñ') actual.Append(limpio);
                else if (char.IsWhiteSpace(limpio) || limpio == '_' || limpio == '-') Cerrar(partes, actual);
                // Lo demás (apóstrofos, puntos) se descarta sin separar.
            }
            Cerrar(partes, actual);
            // Wikcionario indexa con artículo ("el_bicho", "la_mariposa"). El género no importa:
            // el que escribe "bicho" tiene que contar también "el bicho" o "la bicho".
            if (partes.Count > 1 && Articulos.Contains(partes[0])) partes.RemoveAt(0);
            // Parts are joined with '_', so "la-mesa roja" gives "mesa_roja". A lone article stays
            // as it is: "el" gives "el".
            return string.Join("_", partes);
        }

        private static void Cerrar(List<string> partes, StringBuilder actual)
        {
            if (actual.Length == 0) return;
            partes.Add(actual.ToString());
            actual.Length = 0;
        }

        private static char SinAcento(char c)
        {
            switch (c)
            {
                // ü is also folded to u here.
                case 'á': case 'à': case 'ä': case 'â': return 'a';
                case 'é': case 'è': case 'ë': case 'ê': return 'e';
                case 'í': case 'ì': case 'ï': case 'î': return 'i';
                case 'ó': case 'ò': case 'ö': case 'ô': return 'o';
                case 'ú': case 'ù': case 'ü': case 'û': return 'u';
                default: return c;
            }
        }

        // Un intento "vale" para una palabra si es la misma, un diminutivo o cercana por ortografía.
        public static bool EsVariante(string escrito, string secreta)
        {
            var a = Normalizar(escrito);
            var b = Normalizar(secreta);
            // Empty input never counts as a variant.
            if (a.Length == 0 || b.Length == 0) return false;
            if (MismaRaiz(a, b)) return true;
            // Lo que el otro ofrece valida también el diminutivo de la palabra, y al revés.
            foreach (var v in SinDiminutivo(a)) if (v == b || v + "s" == b) return true;
            // Example: "gatitos" against "gatos". The s is stripped, "gatito" yields "gato", and
            // "gato" plus "s" matches.
            foreach (var v in SinDiminutivo(b)) if (v == a || v + "s" == a) return true;
            return false;
        }

        private static bool MismaRaiz(string a, string b)
        {
            if (a == b) return true;
            var corta = a.Length <= b.Length ? a : b;
            var larga = a.Length <= b.Length ? b : a;
            if (larga == corta + "s" || larga == corta + "es") return true; // plural
            // Containment needs 4 letters, so "sol" inside "girasol" is not enough.
            if (corta.Length >= 4 && larga.Contains(corta)) return true;    // compuesto
            // For the shared prefix, the shorter word needs at least 5 letters with all but one in
            // common. So "perro" and "perra" match, but "gato" and "gata" do not.
            int comunes = 0;
            while (comunes < corta.Length && a[comunes] == b[comunes]) comunes++;
            return corta.Length >= 5 && comunes >= corta.Length - 1; // mismo tronco, un detalle
        }

        // Posibles formas sin diminutivo de "gatito", "ratoncito", "boquitas"...
        public static List<string> SinDiminutivo(string palabra)
        {
            var salida = new List<string>();
            var p = Normalizar(palabra);
            // One trailing s is dropped first, and the root must keep at least 2 letters. A word
            // can match several endings, so the list may hold repeats.
            if (p.EndsWith("s")) p = p.Substring(0, p.Length - 1);
            foreach (var d in new[] { "ecito", "ecita", "cito", "cita", "ito", "ita", "illo", "illa" })
            {
                if (p.EndsWith(d) && p.Length - d.Length >= 2)
                {
                    var raiz = p.Substring(0, p.Length - d.Length);
                    // Only endings starting with c or ec also offer the bare root: "ratoncito"
                    // gives "raton" as well as "ratono", "ratona" and "ratone".
                    if (d.StartsWith("c") || d.StartsWith("ec")) salida.Add(raiz); // "cito", no "ito"
                    var partes = new List<string>{ raiz };
                    if (raiz.EndsWith("qu")) partes.Add(raiz.Substring(0, raiz.Length - 2) + "c"); // boquita → boca
                    if (raiz.EndsWith("gu")) partes.Add(raiz.Substring(0, raiz.Length - 1));       // amiguito → amigo
                    if (raiz.EndsWith("c")) partes.Add(raiz.Substring(0, raiz.Length - 1) + "z");  // pedacito → pedazo
                    foreach (var parte in partes) foreach (var v in new[] { "o", "a", "e" }) salida.Add(parte + v);
                }
            }
            return salida;
        }

        // Distancia de edición clásica (inserción, borrado y cambio valen 1).
        public static int Distancia(string a, string b)
        {
            // Only two rows are kept, so memory grows with b's length, and after the last swap the
            // answer sits in fila. "gato" to "pato" gives 1.
            var fila = new int[b.Length + 1];
            var nueva = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) fila[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                nueva[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int costo = a[i - 1] == b[j - 1] ? 0 : 1;
                    int del = fila[j] + 1, ins = nueva[j - 1] + 1, sust = fila[j - 1] + costo;
                    nueva[j] = del < ins ? (del < sust ? del : sust) : (ins < sust ? ins : sust);
                }
                var tmp = fila; fila = nueva; nueva = tmp;
            }
            return fila[b.Length];
        }
    }

    public static class Escala
    {
        // La escala completa: Verde completo, Amarillo de 99.99 hacia abajo, Gris de 94.99 hacia abajo.
        public const int Exacta = 10000;
        public const int Sinonimo = 9999;
        public const int Umbral = 9500;
        public const int TopeLejos = 9499;
        /// <summary>
        /// Values are hundredths of a percent: 9500 prints "95.00 %" with a dot in every culture.
        /// </summary>
        public static string Texto(int centesimas) => (centesimas / 100.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " %";

        /// <summary>
        /// Piecewise linear map from crudo to visto, where crudo is ascending, both arrays have
        /// equal length and there are at least two points. Inputs beyond either end clamp to
        /// visto's end values, and equal neighbouring points give the upper value. Example: with
        /// crudo {0, 0.5, 1} and visto {0, 80, 100}, x 0.75 gives 90.
        /// </summary>
        public static double Curva(double x, double[] crudo, double[] visto)
        {
            int i = 1;
            while (i < crudo.Length - 1 && x > crudo[i]) i++;
            double rango = crudo[i] - crudo[i - 1];
            double t = rango <= 0 ? 1.0 : (x - crudo[i - 1]) / rango;
            t = Math.Max(0.0, Math.Min(1.0, t));
            return visto[i - 1] + t * (visto[i] - visto[i - 1]);
        }
    }
}
