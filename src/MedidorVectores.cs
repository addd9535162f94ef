using System;
using System.Collections.Generic;

namespace Termo
{
    /// <summary>
    /// Medidor por vectores: ordena las palabras del diccionario por su cercanía a la
    /// secreta y asigna a cada una la nota de la curva según su lugar en el ranking.
    /// Las palabras sin vector conservan la nota del medidor de respaldo, sin pasar de 9499.
    /// </summary>
    public class MedidorVectores : ITabla
    {
        private readonly Diccionario dic;
        private readonly Vectores vectores;
        private readonly MedidorConceptos respaldo;
        public MedidorVectores(Diccionario diccionario, Vectores de, MedidorConceptos siFalta)
        {
            dic = diccionario;
            vectores = de;
            respaldo = siFalta;
        }

        // Peso con el que se juntan el coseno de los vectores y el parecido del respaldo.
        private const double PesoTextos = 0.5;

        // Nodos de la curva: lugar en el ranking y nota (0-100) que le corresponde.
        // La palabra más cercana nunca pasa de 99.9.
        private static readonly double[] Lugar = { 1, 8, 9, 30, 150, 800, 3000 };
        private static readonly double[] Visto = { 99.9, 95.01, 94.99, 85, 65, 40, 20 };
        public int[] Calificar(Palabra secreta)
        {
            // The fallback scores every word first, so words without a vector, and the secret's
            // own family, keep that score.
            int[] sal = respaldo.Calificar(secreta);
            sbyte[] direccion = vectores.De(secreta);
            if (direccion == null)
            {
                return sal; // sin vector de la secreta: queda la nota del respaldo
            }

            // ranking por coseno de vectores y parecido del respaldo
            var sims = new List<KeyValuePair<double, Palabra>>();
            for (int i = 0; i < sal.Length; i++)
            {
                Palabra palabra = dic.Todas[i];
                // Words of the secret's family stay out of the ranking and keep the fallback
                // score.
                if (ReferenceEquals(palabra.Familia, secreta.Familia)) { continue; }
                sbyte[] dirPalabra = vectores.De(palabra);
                if (dirPalabra != null)
                {
                    // Equal halves of vector cosine and fallback similarity.
                    double s = PesoTextos * Vectores.Coseno(direccion, dirPalabra) + PesoTextos * respaldo.Parecido(palabra, secreta);
                    sims.Add(new KeyValuePair<double, Palabra>(s, palabra));
                }
                else if (sal[palabra.Id] >= Escala.Umbral)
                {
                    // sin vector no llega a 95
                    sal[palabra.Id] = Escala.TopeLejos;
                }
            }
            // Highest first; equal scores fall back to Id so the order is the same on every run.
            sims.Sort((a, b) =>
            {
                if (a.Key == b.Key) { return a.Value.Id.CompareTo(b.Value.Id); } // total y determinista
                return b.Key.CompareTo(a.Key);
            });
            var lugar = new List<double>();
            var visto = new List<double>();
            // Only nodes placed before the last ranked word are kept. With 100 ranked words the
            // curve uses places 1, 8, 9 and 30.
            for (int k = 0; k < Lugar.Length && Lugar[k] < sims.Count; k++)
            {
                lugar.Add(Lugar[k]);
                visto.Add(Visto[k]);
            }
            if (lugar.Count == 0)   // diccionario diminuto: nota única
            {
                lugar.Add(1);
                visto.Add(Visto[0]);
            }
            // The last node gives 0 at the end of the ranking. Max keeps it past the previous
            // node: with one ranked word the places become 1 and 2.
            lugar.Add(Math.Max(sims.Count, lugar[lugar.Count - 1] + 1)); // diccionarios minúsculos
            visto.Add(0);
            // en el orden del ranking: solo los sustantivos que no son variantes de la
            // secreta avanzan el lugar en la curva
            int entrantes = 0;
            // Places 1 to 8 score at least 95.01, so only a noun among the first eight counts
            // reaches 9500.
            for (int k = 0; k < sims.Count; k++)
            {
                Palabra palabra = sims[k].Value;
                if (palabra.EsSustantivo && !Texto.EsVariante(palabra.Clave, secreta.Clave)) { entrantes++; }
                // Words ranked before the first counted noun share place 1. Scores are kept in
                // hundredths, so 99.9 becomes 9990.
                int nota = (int)Math.Round(Escala.Curva(Math.Max(1, entrantes), lugar.ToArray(), visto.ToArray()) * 100);
                // lo que no es sustantivo nunca llega a 95
                if (!palabra.EsSustantivo) { nota = Math.Min(nota, Escala.TopeLejos); }
                sal[palabra.Id] = nota;
            }
            return sal;
        }
    }
}
