using System;
using System.Collections.Generic;
using System.IO;

namespace Termo
{
    /// <summary>Vectores de palabras en bytes con signo, leídos de un archivo binario.</summary>
    public class Vectores
    {
        public int Tamaño { get; private set; }
        public readonly List<string> Nombres = new List<string>();
        private readonly Dictionary<string, sbyte[]> porNombre = new Dictionary<string, sbyte[]>();

        public static Vectores Cargar(string ruta)
        {
            using (var f = new BinaryReader(File.OpenRead(ruta)))
            {
                if (new string(f.ReadChars(4)) != "TVEC" || f.ReadInt32() != 1)
                {
                    throw new InvalidDataException("No es un archivo de vectores de Termopalabra");
                }
                var v = new Vectores();
                int n = f.ReadInt32();
                v.Tamaño = f.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    string nombre = f.ReadString();
                    byte[] bytes = f.ReadBytes(v.Tamaño);
                    if (bytes.Length != v.Tamaño) throw new InvalidDataException("Archivo de vectores cortado");
                    var sb = new sbyte[v.Tamaño];
                    Buffer.BlockCopy(bytes, 0, sb, 0, v.Tamaño);
                    v.Nombres.Add(nombre);
                    v.porNombre[nombre] = sb;
                }
                // Cada vector se guarda también con su nombre normalizado.
                foreach (string nombre in v.Nombres)
                {
                    string sin = Texto.Normalizar(nombre);
                    if (!v.porNombre.ContainsKey(sin)) v.porNombre[sin] = v.porNombre[nombre];
                }
                return v;
            }
        }

        /// <summary>El vector de una palabra: por el nombre de la lista (multipalabra con
        /// guión bajo) y, si no, por su forma canónica.</summary>
        public sbyte[] De(Palabra p)
        {
            sbyte[] v;
            if (porNombre.TryGetValue(p.Nombre.ToLowerInvariant().Replace(' ', '_'), out v)) return v;
            return porNombre.TryGetValue(p.Clave, out v) ? v : null;
        }

        /// <summary>Coseno entre dos vectores; 0 si alguno es nulo.</summary>
        public static double Coseno(sbyte[] a, sbyte[] b)
        {
            long dt = 0, a2 = 0, b2 = 0;
            for (int i = 0; i < a.Length; i++)
            {
                dt += a[i] * b[i];
                a2 += a[i] * a[i];
                b2 += b[i] * b[i];
            }
            return a2 == 0 || b2 == 0 ? 0d : dt / Math.Sqrt((double)a2 * b2);
        }
    }
}
