/*
 * Parses a line-based word list into Palabra records and answers lookups by typed text. Cargar
 * works in two passes: it first creates every secret-capable word and its alternative names,
 * keeping each line's tags as text. It then resolves those tags, creating plain words for unknown
 * ones, so a tag may name a word defined further down. Lookups use normalized keys in formas, plus
 * an exact-lowercase map for accented names whose key belongs to another word.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Termo {
    /// <summary>
    /// Id is the index in Todas. Familia is the head word for an alternative name and the word
    /// itself otherwise; Propias, Grupo and SinLlave hold head ids.
    /// </summary>
    public class Palabra {
        public int Id;
        public string Clave;
        public string Nombre;
        public bool PuedeSerSecreta;
        public Palabra Familia;
        public bool EsSustantivo = true;
        public string Categoria = "";
        public readonly HashSet<int> Propias = new HashSet<int>();
        public readonly HashSet<int> Grupo = new HashSet<int>();
        public readonly HashSet<int> SinLlave = new HashSet<int>();
    }

    public class Diccionario {
        public readonly List<Palabra> Todas = new List<Palabra>();
        public readonly List<Palabra> Secretas = new List<Palabra>();
        public readonly List<string> Avisos = new List<string>();

        private readonly Dictionary<string, Palabra> formas = new Dictionary<string, Palabra>();
        // Los nombres con acento no se pierden.
        private readonly Dictionary<string, Palabra> conAcento = new Dictionary<string, Palabra>();
        public int Base { get; private set; }

        /// <summary>
        /// Skips blank and "//" lines. A "!" line lists non-noun words, a "[category] tags" line
        /// sets the group for the lines after it, and any other line reads "name|other|other:
        /// tags".
        /// </summary>
        public static Diccionario Cargar(string contenido) {
            Diccionario d = new Diccionario();
            var lineas = new List<Linea>();
            string categoria = "";
            string[] grupo = new string[0];
            var noSustantivos = new List<string>();

            foreach (string original in contenido.Split('\n')) {
                string linea = original.Trim();
                if (linea.Length == 0 || linea.StartsWith("//")) continue;
                if (linea[0] == '!') { noSustantivos.AddRange(Partir(linea.Substring(1))); continue; }
                if (linea[0] == '[') {
                    int cierre = linea.IndexOf(']');
                    categoria = linea.Substring(1, cierre - 1);
                    grupo = Partir(linea.Substring(cierre + 1));
                    continue;
                }
                int dos = linea.IndexOf(':');
                if (dos < 0) { d.Avisos.Add("Línea sin dos puntos: " + linea); continue; }
                string[] quien = linea.Substring(0, dos).Trim().Split('|');
                string clave = Texto.Normalizar(quien[0]);
                Palabra principal;
                // A repeated head name reuses the existing word with a warning; its line still
                // goes into lineas, so its tags add to the same sets.
                if (!d.formas.TryGetValue(clave, out principal)) {
                    principal = d.Nueva(clave, quien[0].Trim());
                    principal.PuedeSerSecreta = true;
                    principal.Categoria = categoria;
                    d.Secretas.Add(principal);
                } else d.Avisos.Add("Palabra repetida: " + quien[0]);
                for (int i = 1; i < quien.Length; i++) {
                    string otra = Texto.Normalizar(quien[i]);
                    Palabra ya;
                    // A name whose key belongs to another family is kept only if its trimmed
                    // lowercase form differs from that key and from the other word's name. It is
                    // then reachable only through conAcento, since no clave is passed.
                    if (!d.formas.TryGetValue(otra, out ya)) d.OtroNombre(principal, otra, quien[i]);
                    else if (ya.Familia != principal) {
                        string sin = Minusculas(quien[i]);
                        if (sin != otra && sin != Minusculas(ya.Nombre)) d.conAcento[sin] = d.OtroNombre(principal, null, quien[i]);
                        else d.Avisos.Add("El nombre '" + quien[i] + "' ya es de '" + ya.Nombre + "'");
                    }
                }
                lineas.Add(new Linea { Palabra = principal, Grupo = grupo, Propias = Partir(linea.Substring(dos + 1)) });
            }

            foreach (Linea l in lineas) {
                foreach (string e in l.Grupo) d.Etiquetar(l.Palabra, l.Palabra.Grupo, e);
                foreach (string e in l.Propias) d.Etiquetar(l.Palabra, l.Palabra.Propias, e);
            }
            // Applied after all tags are resolved, and only to words that can't be secret.
            foreach (string n in noSustantivos) { Palabra p; if (d.formas.TryGetValue(Texto.Normalizar(n), out p) && !p.PuedeSerSecreta) p.EsSustantivo = false; }
            d.Base = d.Todas.Count;
            return d;
        }

        private class Linea { public Palabra Palabra; public string[] Grupo; public string[] Propias; }

        /// <summary>
        /// Splits on spaces, tabs and carriage returns, dropping empty pieces.
        /// </summary>
        private static string[] Partir(string s) { return s.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries); }

        private Palabra Nueva(string clave, string nombre) {
            Palabra p = Crear(clave, nombre);
            formas[clave] = p;
            return p;
        }

        private Palabra Crear(string clave, string nombre) {
            // Id is the next index in Todas, and underscores in the name become spaces.
            Palabra p = new Palabra { Id = Todas.Count, Clave = clave, Nombre = nombre.Trim().Replace('_', ' ') };
            p.Familia = p;
            Todas.Add(p);
            return p;
        }

        /// <summary>
        /// The alternative name gets its own Id and key but shares the head's category; it is
        /// stored in formas only when a clave is given.
        /// </summary>
        private Palabra OtroNombre(Palabra principal, string clave, string nombre) {
            Palabra p = Crear(Texto.Normalizar(nombre), nombre);
            p.Familia = principal;
            p.PuedeSerSecreta = true;
            p.Categoria = principal.Categoria;
            if (clave != null) formas[clave] = p;
            return p;
        }

        /// <summary>
        /// Buscar also tries variants, so a plural or "-a" form of an existing word is refused too.
        /// </summary>
        public bool AgregarDePrueba(string nombre) {
            string clave = Texto.Normalizar(nombre);
            if (clave.Length < 2 || Buscar(nombre) != null) return false;
            Palabra nueva = Nueva(clave, nombre);
            nueva.EsSustantivo = false;
            return true;
        }

        /// <summary>
        /// A leading "~" records the tag in the owner's SinLlave. The lookup tries the accented
        /// map, then the key, then singular forms that name a secret word; a plural found this way
        /// is then stored in formas for that word. Tags resolve to family heads, and self-tags are
        /// dropped from the set.
        /// </summary>
        private void Etiquetar(Palabra dueña, HashSet<int> donde, string etiqueta) {
            bool noMeLlama = etiqueta.StartsWith("~");
            if (noMeLlama) etiqueta = etiqueta.Substring(1);
            string clave = Texto.Normalizar(etiqueta);
            if (clave.Length == 0) return;
            Palabra p;
            if (!conAcento.TryGetValue(Minusculas(etiqueta), out p) && !formas.TryGetValue(clave, out p)) {
                // p is reset after each miss, so a singular that names a non-secret word doesn't
                // count as a match.
                foreach (string s in Singulares(clave)) { if (formas.TryGetValue(s, out p) && p.PuedeSerSecreta) break; p = null; }
                if (p == null) p = Nueva(clave, etiqueta);
                else formas[clave] = p;
            }
            p = p.Familia;
            if (p != dueña) donde.Add(p.Id);
            if (noMeLlama) dueña.SinLlave.Add(p.Id);
        }

        /// <summary>
        /// NFC composition makes composed and decomposed accents compare equal.
        /// </summary>
        private static string Minusculas(string s) { return s.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormC); }

        public Palabra Buscar(string escrito) {
            string clave = Texto.Normalizar(escrito);
            if (clave.Length == 0) return null;
            Palabra exacta;
            if (conAcento.TryGetValue(Minusculas(escrito), out exacta)) return exacta;
            foreach (string v in Variantes(clave)) { Palabra p; if (formas.TryGetValue(v, out p)) return p; }
            return null;
        }

        /// <summary>
        /// Returns the existing match, or a new plain word that keeps the noun default; null for
        /// keys shorter than 2.
        /// </summary>
        public Palabra AgregarDeIA(string nombre) {
            Palabra ya = Buscar(nombre);
            if (ya != null) return ya;
            string clave = Texto.Normalizar(nombre);
            return clave.Length < 2 ? null : Nueva(clave, nombre);
        }

        /// <summary>
        /// Tried in order: "ces" to "z", then drop "s", then drop "es"; "luces" gives "luz",
        /// "luce", "luc".
        /// </summary>
        private static List<string> Singulares(string c) {
            var r = new List<string>();
            if (c.Length > 3 && c.EndsWith("ces")) r.Add(c.Substring(0, c.Length - 3) + "z");
            if (c.Length > 2 && c.EndsWith("s")) r.Add(c.Substring(0, c.Length - 1));
            if (c.Length > 3 && c.EndsWith("es")) r.Add(c.Substring(0, c.Length - 2));
            return r;
        }

        /// <summary>
        /// Yields the key, its singulars, then each of those ending in "a" with "o" in its place:
        /// "gatas" gives "gatas", "gata", "gato".
        /// </summary>
        private static IEnumerable<string> Variantes(string c) {
            yield return c;
            var singulares = Singulares(c);
            foreach (string s in singulares) yield return s;
            singulares.Insert(0, c);
            foreach (string s in singulares)
                if (s.Length > 2 && s.EndsWith("a")) yield return s.Substring(0, s.Length - 1) + "o";
        }

        /// <summary>
        /// Tolerance is an edit distance of 1 for inputs up to 4 characters, else 2. Score is
        /// distance × 10, plus 1 for a non-secret word and 2 for a different first letter, so
        /// distance 1 with both penalties scores 13. Ties sort by the word's key, and names are
        /// returned without repeats.
        /// </summary>
        public List<string> Sugerir(string escrito, int cuantas) {
            var salida = new List<string>();
            string texto = Texto.Normalizar(escrito);
            if (texto.Length < 3) return salida;
            int tolerancia = texto.Length <= 4 ? 1 : 2;
            var mejores = new List<KeyValuePair<int, Palabra>>();
            foreach (var kv in formas) {
                if (Math.Abs(kv.Key.Length - texto.Length) > tolerancia) continue;
                int d = Texto.Distancia(texto, kv.Key);
                if (d > tolerancia) continue;
                int score = d * 10 + (kv.Value.PuedeSerSecreta ? 0 : 1) + (kv.Key[0] == texto[0] ? 0 : 2);
                mejores.Add(new KeyValuePair<int, Palabra>(score, kv.Value));
            }
            mejores.Sort((a, b) => a.Key == b.Key ? string.CompareOrdinal(a.Value.Clave, b.Value.Clave) : a.Key.CompareTo(b.Key));
            foreach (var kv in mejores) {
                if (!salida.Contains(kv.Value.Nombre)) salida.Add(kv.Value.Nombre);
                if (salida.Count == cuantas) break;
            }
            return salida;
        }
    }
}
