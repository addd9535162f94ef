/*
 * Scores how close every dictionary word is to a secret word. The constructor gives each word id a
 * sparse vector of weights over other word ids, built from the secret words' group and own tags.
 * It then scales each entry by how rare that id is and normalizes the vector to unit length.
 * Parecido takes the dot product of two vectors and adds boosts for shared groups and direct
 * links. Calificar turns those raw values into integer points, lifting a chosen set of key words
 * into a band just under the exact match.
 */
using System;
using System.Collections.Generic;

namespace Termo {
    public class MedidorConceptos : ITabla {
        private const float PesoPropia         = 1.0f;
        private const float PesoGrupo          = 0.85f;
        private const float PesoSiMisma        = 1.2f;
        private const float PesoVecina         = 0.18f;
        private const float PesoDeVuelta       = 0.55f;
        private const float EmpujonDirecto     = 0.22f;

        private readonly Diccionario dic;
        /// <summary>
        /// One vector per word id, mapping another word id to its weight; sized once from Todas, so
        /// words added later get no vector.
        /// </summary>
        private readonly Dictionary<int, float>[] vectores;
        /// <summary>
        /// For each id, the secret words that carry it among their tags; each secret is listed at
        /// most once per id because Etiquetas yields each id once.
        /// </summary>
        private readonly List<Palabra>[] usan;

        public MedidorConceptos(Diccionario diccionario) {
            dic = diccionario;
            int n = dic.Todas.Count;
            vectores = new Dictionary<int, float>[n];
            for (int i = 0; i < n; i++) vectores[i] = new Dictionary<int, float>();

            usan = new List<Palabra>[n];
            for (int i = 0; i < n; i++) usan[i] = new List<Palabra>();
            // Filled before any vector is built, because both passes below read it.
            foreach (Palabra p in dic.Secretas)
                foreach (int c in Etiquetas(p)) usan[c].Add(p);

            // A secret's vector gets itself 1.2, group tags 0.85 and own tags 1.0, with Poner
            // keeping the larger weight for an id present in both. Every tag of each
            // secret-capable own tag adds 0.18. Secrets that list this word among their own tags
            // get 0.55.
            foreach (Palabra s in dic.Secretas) {
                Dictionary<int, float> v = vectores[s.Id];
                Poner(v, s.Id, PesoSiMisma);
                foreach (int h in s.Grupo) Poner(v, h, PesoGrupo);
                foreach (int h in s.Propias) Poner(v, h, PesoPropia);
                foreach (int h in s.Propias) {
                    Palabra otra = dic.Todas[h];
                    if (!otra.PuedeSerSecreta) continue;
                    foreach (int c in Etiquetas(otra)) Sumar(v, c, PesoVecina);
                }
                foreach (Palabra q in usan[s.Id])
                    if (q.Propias.Contains(s.Id)) Poner(v, q.Id, PesoDeVuelta);
            }

            // A word that can't be secret borrows the tags of the secrets that use it, each adding
            // 1/max(2.4, users). With 5 users each tag adds 0.2 and each user 0.16; with 1 user
            // the weight is about 0.417. Its own entry is then set to 1.8.
            foreach (Palabra e in dic.Todas) {
                if (e.PuedeSerSecreta) continue;
                Dictionary<int, float> v = vectores[e.Id];
                float peso = 1f / Math.Max(2.4f, usan[e.Id].Count);
                foreach (Palabra u in usan[e.Id]) {
                    foreach (int c in Etiquetas(u))
                        if (c != e.Id) Sumar(v, c, peso);
                    Sumar(v, u.Id, peso * 0.8f);
                }
                v[e.Id] = 1.8f;
            }

            // Se olvida de las muletillas.
            int[] usanTotal = new int[n];
            foreach (Palabra s in dic.Secretas) {
                usanTotal[s.Id]++;
                foreach (int c in Etiquetas(s)) usanTotal[c]++;
            }
            // Rarity weight is 0.08 + ln((S+1)/(u+1))/ln(S+1), where u counts the secrets that are
            // or tag an id. With S = 99, an unused id gets 1.08 and one used by all 99 gets 0.08.
            double maxIdf = Math.Log(dic.Secretas.Count + 1.0);
            float[] peso01 = new float[n];
            for (int i = 0; i < n; i++)
                peso01[i] = (float)(0.08 + Math.Log((dic.Secretas.Count + 1.0) / (usanTotal[i] + 1.0)) / maxIdf);
            for (int s = 0; s < n; s++) {
                var ks = new List<int>(vectores[s].Keys);
                double suma = 0;
                foreach (int k in ks) {
                    float cv = vectores[s][k] * peso01[k];
                    vectores[s][k] = cv;
                    suma += cv * cv;
                }
                // Vectors with no entries are left as they are; alternative names that aren't in
                // Secretas end up here, and Parecido reads their family head instead.
                if (suma <= 0) continue;
                float norma = (float)Math.Sqrt(suma);
                foreach (int k in ks) vectores[s][k] /= norma;
            }
        }

        /// <summary>
        /// Yields group ids, then own ids not already in the group, so each id comes out once.
        /// </summary>
        private static IEnumerable<int> Etiquetas(Palabra p) {
            foreach (int c in p.Grupo) yield return c;
            foreach (int c in p.Propias) if (!p.Grupo.Contains(c)) yield return c;
        }

        private static void Poner(Dictionary<int, float> v, int idea, float peso) {
            float cual;
            if (!v.TryGetValue(idea, out cual) || cual < peso) v[idea] = peso;
        }

        private static void Sumar(Dictionary<int, float> v, int idea, float peso) {
            float cual;
            v.TryGetValue(idea, out cual);
            v[idea] = cual + peso;
        }

        /// <summary>
        /// Both words are replaced by their family heads, so alternative names score like their
        /// head. The smaller vector is iterated. Each boost closes part of the remaining gap: a
        /// total of 0.5 with MismoTipo 0.2 becomes 0.6, and a direct link then adds 0.4 × 0.22 for
        /// 0.688.
        /// </summary>
        public float Parecido(Palabra a, Palabra b) {
            a = a.Familia; b = b.Familia;
            if (a == b) return 1f;
            if (a.Id >= vectores.Length || b.Id >= vectores.Length) return 0f;
            Dictionary<int, float> va = vectores[a.Id], vb = vectores[b.Id];
            if (va.Count > vb.Count) { Dictionary<int, float> t = va; va = vb; vb = t; }
            float total = 0;
            foreach (var kv in va) { float b2; if (vb.TryGetValue(kv.Key, out b2)) total += kv.Value * b2; }
            if (total > 1f) total = 1f;
            if (a.PuedeSerSecreta && b.PuedeSerSecreta) total += (1f - total) * MismoTipo(a, b);
            if (a.Propias.Contains(b.Id) || b.Propias.Contains(a.Id)) total += (1f - total) * EmpujonDirecto;
            return total > 1f ? 1f : total;
        }

        /// <summary>
        /// Returns 0 when the groups share nothing, otherwise 0.05 + 0.15 times shared over
        /// combined group ids. One shared id out of three distinct ids gives 0.1.
        /// </summary>
        private static float MismoTipo(Palabra a, Palabra b) {
            int comun = 0;
            foreach (int x in a.Grupo) if (b.Grupo.Contains(x)) comun++;
            if (comun == 0) return 0f;
            float mitad = (float)comun / (a.Grupo.Count + b.Grupo.Count - comun);
            return 0.05f + 0.15f * mitad;
        }

        private const int MaximoLlaves = 8;
        private const int MinimoLlaves = 4;
        private const int IdeaComun = 12;
        private const int MinimoSustantivos = 4;

        /// <summary>
        /// Returns points indexed by word id, all zero if the secret's family has no vector. Base
        /// points come from Escala.Curva over Crudo and Visto, times 100, capped at
        /// Escala.TopeLejos.
        /// </summary>
        public int[] Calificar(Palabra secreta) {
            int n = vectores.Length;
            float[] crudo = new float[n];
            int[] puntos = new int[n];
            if (secreta.Familia.Id >= n) return puntos;
            for (int i = 0; i < n; i++) {
                Palabra p = dic.Todas[i];
                crudo[p.Id] = Parecido(p, secreta);
                puntos[p.Id] = Math.Min(Escala.TopeLejos, (int)Math.Round(Escala.Curva(crudo[p.Id], Crudo, Visto) * 100));
            }

            List<Palabra> llaves = ElegirLlaves(secreta, crudo);
            float mejor = 1, peor = 0;
            foreach (Palabra l in llaves) {
                mejor = Math.Min(mejor, crudo[l.Id]);
                peor = Math.Max(peor, crudo[l.Id]);
            }
            // Keys are spread linearly by raw value from 9520 up to 9980. A single key, or keys
            // with equal values, get 9750.
            foreach (Palabra l in llaves) {
                double f = peor > mejor ? (crudo[l.Id] - mejor) / (peor - mejor) : 0.5;
                puntos[l.Id] = 9520 + (int)Math.Round(460 * f);
            }

            // Runs after the keys are set, so an alternative name copies its head's final points,
            // and any word of the secret's family gets Escala.Sinonimo.
            for (int i = 0; i < n; i++) {
                Palabra p = dic.Todas[i];
                if (p.Familia == secreta.Familia) puntos[p.Id] = Escala.Sinonimo;
                else if (p.Familia != p) puntos[p.Id] = puntos[p.Familia.Id];
            }
            puntos[secreta.Id] = Escala.Exacta;
            return puntos;
        }

        /// <summary>
        /// Passed together to Escala.Curva; both tables have nine rising entries starting at 0.
        /// </summary>
        private static readonly double[] Crudo = { 0, 0.03, 0.1, 0.2, 0.32, 0.46, 0.62, 0.8, 1 };
        private static readonly double[] Visto = { 0, 6, 22, 40, 58, 72, 83, 90, 94.99 };

        /// <summary>
        /// Candidates are the target's own tags, minus those it blocks with "~" and spelling
        /// variants of the secret, sorted by raw value (highest first). Up to 8 are taken that link
        /// back to the target or are used by at most 12 secrets. If fewer than 4 are taken, the
        /// least-used candidates fill the gap. Then, until there are 4 nouns, nouns are added from
        /// the candidates, the secrets tagging the target, and the target's group. Because of this
        /// noun step the list can exceed 8.
        /// </summary>
        private List<Palabra> ElegirLlaves(Palabra secreta, float[] crudo) {
            Palabra objetivo = secreta.Familia;
            var candidatas = new List<Palabra>();
            foreach (int id in objetivo.Propias) {
                Palabra c = dic.Todas[id];
                if (objetivo.SinLlave.Contains(id) || Texto.EsVariante(c.Clave, secreta.Clave)) continue;
                candidatas.Add(c);
            }
            candidatas.Sort((a, b) => crudo[a.Id] != crudo[b.Id] ? crudo[b.Id].CompareTo(crudo[a.Id]) : a.Id.CompareTo(b.Id));
            var elegidas = new List<Palabra>();
            foreach (Palabra c in candidatas) {
                if (c.Propias.Contains(objetivo.Id) || usan[c.Id].Count <= IdeaComun) {
                    if (elegidas.Count < MaximoLlaves) elegidas.Add(c);
                }
            }
            // Re-sorts the same candidate list by fewest users, then by id; the noun step below
            // also reads it in this order.
            candidatas.Sort((a, b) => usan[a.Id].Count == usan[b.Id].Count ? a.Id.CompareTo(b.Id) : usan[a.Id].Count.CompareTo(usan[b.Id].Count));
            foreach (Palabra c in candidatas)
                if (elegidas.Count < MinimoLlaves && !elegidas.Contains(c)) elegidas.Add(c);

            int sustantivos = 0;
            foreach (Palabra l in elegidas) if (l.EsSustantivo) sustantivos++;
            var relacionadas = new List<Palabra>();
            foreach (int id in objetivo.Grupo) relacionadas.Add(dic.Todas[id]);
            relacionadas.Sort((a, b) => usan[a.Id].Count == usan[b.Id].Count ? a.Id.CompareTo(b.Id) : usan[a.Id].Count.CompareTo(usan[b.Id].Count));
            var orden = new List<Palabra>[] { candidatas, usan[objetivo.Id], relacionadas };
            foreach (List<Palabra> donde in orden) {
                foreach (Palabra l in donde) {
                    if (sustantivos >= MinimoSustantivos) break;
                    if (!l.EsSustantivo || elegidas.Contains(l) || objetivo.SinLlave.Contains(l.Id) || l.SinLlave.Contains(objetivo.Id) || Texto.EsVariante(l.Clave, secreta.Clave)) continue;
                    elegidas.Add(l);
                    sustantivos++;
                }
                if (sustantivos >= MinimoSustantivos) break;
            }
            return elegidas;
        }
    }
}
