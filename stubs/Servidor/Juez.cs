// Stand-in for the game's AI judge: answers /ia from word data of its own, scored with the game's
// own MedidorConceptos.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Termo.Servidor
{
    public class Juez
    {
        private readonly Diccionario dic;
        private readonly MedidorConCache medidor;
        private readonly HashSet<string> noAptas = new HashSet<string>();

        private Juez(Diccionario diccionario, IEnumerable<string> malas)
        {
            dic = diccionario;
            medidor = new MedidorConCache(dic, new MedidorConceptos(dic));
            foreach (var m in malas)
            {
                string clave = Texto.Normalizar(m);
                if (clave.Length > 0 && !m.TrimStart().StartsWith("//")) noAptas.Add(clave);
            }
        }

        // La lista del juego más la propia, cargadas como un solo diccionario.
        public static Juez Cargar(string datos)
        {
            string delJuego = File.ReadAllText(Path.Combine(datos, "palabras.txt"));
            string mas = File.ReadAllText(Path.Combine(datos, "mas_palabras.txt"));
            var dic = Diccionario.Cargar(delJuego + "\n" + mas);
            foreach (var a in dic.Avisos) Console.Error.WriteLine("Aviso de la lista: " + a);
            var juez = new Juez(dic, File.ReadAllLines(Path.Combine(datos, "no_aptas.txt")));
            Console.WriteLine("Juez listo: " + dic.Todas.Count + " palabras, " + juez.noAptas.Count + " no aptas.");
            return juez;
        }

        public IResult Responder(string palabra, string secreta)
        {
            if (string.IsNullOrWhiteSpace(palabra)) return Results.BadRequest();
            Palabra p = dic.Buscar(palabra);
            string clave = Texto.Normalizar(palabra);
            bool apta = !noAptas.Contains(clave) && (p == null || !noAptas.Contains(p.Clave));

            var salida = new MemoryStream();
            // Sin escapar los acentos: el lector del juego no acepta "\u00f3".
            using (var json = new Utf8JsonWriter(salida, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                json.WriteStartObject();
                json.WriteBoolean("sustantivo", p != null && p.EsSustantivo);
                json.WriteBoolean("apta", apta);
                json.WriteString("palabra", p != null ? p.Nombre : palabra.Trim());
                // Sin puntaje si la secreta no se conoce: el juego usa entonces su diccionario.
                Palabra s = string.IsNullOrWhiteSpace(secreta) ? null : dic.Buscar(secreta);
                if (s != null) json.WriteNumber("puntaje", p == null ? 0 : Math.Max(0, Math.Min(9999, medidor.Puntaje(p, s))));
                json.WriteEndObject();
            }
            return Results.Bytes(salida.ToArray(), "application/json; charset=utf-8");
        }
    }
}
