/*
 * Asks an HTTP endpoint whether a word is a noun, whether it is apt, and what it scores against
 * the secret, and caches answers by secret and word. The request runs on a pool task. The callback
 * and the cache write are queued and run only when Atender drains the queue, so the dictionary is
 * written only inside Atender. A cached answer calls back at once, inside Preguntar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Termo.Juego
{
    // El juez contra la IA: pregunta al servidor por cada palabra y recuerda lo que ya se preguntó.
    // Las respuestas llegan de otra tarea y se entregan al llamar Atender.
    public class JuezIA : IJuez
    {
        private readonly HttpClient web = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };
        private readonly string direccion;
        private readonly ConcurrentQueue<Action> listos = new ConcurrentQueue<Action>();
        private readonly Dictionary<string, Veredicto> recordados = new Dictionary<string, Veredicto>();

        public JuezIA(string servidor)
        {
            direccion = servidor.Replace("wss://", "https://").Replace("ws://", "http://").TrimEnd('/') + "/ia";
        }

        public void Preguntar(string palabra, string secreta, Action<Veredicto> listo)
        {
            // A null secret gives the key "|" + word, kept apart from any real secret's keys.
            string clave = secreta + "|" + palabra;
            if (recordados.TryGetValue(clave, out var hecho)) { listo(hecho); return; }
            var pregunta = direccion + "?palabra=" + Uri.EscapeDataString(palabra) + (secreta == null ? "" : "&secreta=" + Uri.EscapeDataString(secreta));
            _ = Task.Run(async () =>
            {
                Veredicto v;
                try { v = Leer(await web.GetStringAsync(pregunta), secreta != null); }
                catch (Exception) { v = new Veredicto(); }
                listos.Enqueue(() => { if (v.Responde) recordados[clave] = v; listo(v); });
            });
        }

        /// <summary>
        /// Scans the text with patterns instead of a full JSON parse. "sustantivo" and "apta" are
        /// required, and "puntaje" is required only when a secret was sent. The word form is
        /// optional (1–24 characters with no quote or backslash), and a score of at most 5 digits
        /// keeps int.Parse from overflowing.
        /// </summary>
        public static Veredicto Leer(string json, bool conPuntaje)
        {
            var sustantivo = Regex.Match(json, "\"sustantivo\"\\s*:\\s*(true|false)");
            var apta = Regex.Match(json, "\"apta\"\\s*:\\s*(true|false)");
            var forma = Regex.Match(json, "\"palabra\"\\s*:\\s*\"([^\"\\\\]{1,24})\"");
            var cuanto = Regex.Match(json, "\"puntaje\"\\s*:\\s*(\\d{1,5})");
            if (!sustantivo.Success || !apta.Success || (conPuntaje && !cuanto.Success)) return new Veredicto();
            return new Veredicto { Responde = true, Sustantivo = sustantivo.Groups[1].Value == "true", Apta = apta.Groups[1].Value == "true"
                , Palabra = forma.Success ? forma.Groups[1].Value : null, Puntaje = cuanto.Success ? int.Parse(cuanto.Groups[1].Value, CultureInfo.InvariantCulture) : 0 };
        }

        public void Atender()
        {
            while (listos.TryDequeue(out var llego)) llego();
        }
    }
}
