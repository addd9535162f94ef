/*
 * Helpers for messages carried as lists of ints: constants for message kinds, rejection reasons
 * and recipients, word encoding, five-character room codes, and a fingerprint of the dictionary so
 * both ends can compare.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Termo {
    public static class Red {
        public const int Entra = 900;
        public const int Sale = 901;
        public const int Bienvenido = 902;
        public const int Rechazado = 903;
        public const int SeFueElAnfitrion = 904;

        public const int Hola = 1;
        public const int ElegirPalabra = 2;
        public const int Pista = 3;
        public const int Comprar = 4;
        public const int Responder = 5;
        public const int Sala = 20;
        public const int Vista = 10;
        public const int Aviso = 11;

        public const int NoExiste = 1;
        public const int Llena = 2;
        public const int CodigoOcupado = 3;
        public const int OtraVersion = 4;
        public const int YaEmpezo = 5;

        public const int Todos = -1;
        public const int Control = -2;

        /// <summary>
        /// Null becomes SinPalabra. Any other word is lowercased and cut to 40 characters, then
        /// sent as its length followed by one int per character: "Sol" becomes 3, 115, 111, 108.
        /// </summary>
        public static void Poner(List<int> m, string palabra) {
            if (palabra == null) { m.Add(SinPalabra); return; }
            string bajo = palabra.ToLowerInvariant();
            if (bajo.Length > 40) bajo = bajo.Substring(0, 40);
            m.Add(bajo.Length);
            foreach (char c in bajo) m.Add(c);
        }

        public const int SinPalabra = -1;
        public const int Oculta = -2;

        /// <summary>
        /// Reads from position k and moves k past the word. Oculta gives placeholder text. A length
        /// outside 0..40, or a character that isn't a space or a Texto.EsLetra letter no higher
        /// than 252, throws IndexOutOfRangeException.
        /// </summary>
        public static string Leer(int[] m, ref int k) {
            int n = m[k++];
            if (n == SinPalabra) return null;
            if (n == Oculta) return "(otra palabra)";
            if (n < 0 || n > 40) throw new IndexOutOfRangeException();
            var letras = new char[n];
            for (int i = 0; i < n; i++) {
                int c = m[k++];
                if (c != ' ' && (c > 252 || !Texto.EsLetra((char)c))) throw new IndexOutOfRangeException();
                letras[i] = (char)c;
            }
            return new string(letras);
        }

        public static int[] ConPalabras(params string[] palabras) {
            var m = new List<int>();
            foreach (string p in palabras) Poner(m, p);
            return m.ToArray();
        }

        public const string Letras = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        public const int LargoCodigo = 5;

        /// <summary>
        /// Each of the five characters is drawn from Letras.
        /// </summary>
        public static string CodigoNuevo(Random azar) {
            var s = new StringBuilder();
            for (int i = 0; i < LargoCodigo; i++) s.Append(Letras[azar.Next(Letras.Length)]);
            return s.ToString();
        }

        /// <summary>
        /// Uppercases the input, drops characters not in Letras, and returns "" unless exactly five
        /// remain: "ab-c d9" gives "ABCD9".
        /// </summary>
        public static string LimpiarCodigo(string escrito) {
            var s = new StringBuilder();
            foreach (char c in (escrito ?? "").ToUpperInvariant())
                if (Letras.IndexOf(c) >= 0) s.Append(c);
            return s.Length == LargoCodigo ? s.ToString() : "";
        }

        /// <summary>
        /// An FNV-1a style hash over the name and noun flag of the first Base words only, so words
        /// added after loading leave it unchanged. It is reduced mod 900000000 to stay a
        /// non-negative int.
        /// </summary>
        public static int Version(Diccionario d) {
            uint cuenta = 2166136261;
            for (int i = 0; i < d.Base; i++) {
                Palabra p = d.Todas[i];
                string n = p.Nombre;
                for (int j = 0; j < n.Length; j++) cuenta = (cuenta ^ n[j]) * 16777619u;
                cuenta = (cuenta ^ (uint)(p.EsSustantivo ? 2 : 1)) * 16777619u;
            }
            return (int)(cuenta % 900000000u);
        }
    }
}
