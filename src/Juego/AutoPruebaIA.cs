/*
 * Installs a JuezIA built on app.Servidor as the judge and plays the tournament start against it.
 * A proper name must be refused as a hidden word, an unlisted word must be accepted, and two clues
 * must get a score. The judge answers over time, so most waits go through Esperar, which polls
 * until a condition holds or about 25 seconds pass. The check after each wait decides pass or
 * fail. At the end the report is written and the app quits with code 0 only if nothing failed and
 * no error or exception was logged.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Termo.Juego
{
    /// <summary>
    /// Prueba del juez de IA: que rechaza un nombre propio, acepta una
    /// palabra nueva y califica las pistas. Deja el informe y cierra la
    /// aplicación.
    /// </summary>
    public class AutoPruebaIA : MonoBehaviour
    {
        readonly StringBuilder informe = new StringBuilder();
        readonly List<string> errores = new List<string>();

        App app;
        string archivo;
        int mal;

        public void Empezar(App aplicacion, string donde)
        {
            app = aplicacion; archivo = donde;
            Application.logMessageReceived += (texto, pila, tipo) =>
            {
                // Only Error and Exception entries are collected here, not Assert.
                if (tipo == LogType.Error || tipo == LogType.Exception)
                    errores.Add(texto + "\n" + pila);
            };
            app.Juez = new JuezIA(app.Servidor);
            StartCoroutine(Probar());
        }

        void Si(bool bien, string que)
        {
            informe.AppendLine((bien ? "bien  " : "MAL   ") + que + (bien ? "" : " [" + app.Pantalla + "]"));
            if (!bien) mal++;
        }

        IEnumerator Esperar(System.Func<bool> listo)
        {
            // Polls every 0.2 real seconds for up to 25 seconds, then returns whether or not the
            // condition held.
            for (float t = 0f; t < 25f && !listo(); t += 0.2f) yield return new WaitForSecondsRealtime(0.2f);
        }

        IEnumerator Escribir(string palabra)
        {
            app.Escribir("oculta", palabra);
            app.Tocar("confirmar");
            yield return null;
        }

        IEnumerator Probar()
        {
            yield return null;
            app.TorneoInicio();
            app.Tocar("j3");
            yield return null;
            app.Tocar("empezar");
            yield return null;
            app.Tocar("seguir");                        // a la tapada
            yield return null;
            app.Tocar("seguir");                        // el primero al sobre
            yield return null;

            Si(app.Pantalla == "sobre", "sala del crupier");
            Jugador primero = app.Torneo.QuienElige;
            yield return Escribir("guadalupe");
            // A fixed 8-second wait for the judge's answer to "guadalupe"; after it the screen
            // must still be the envelope, with no word used.
            yield return new WaitForSecondsRealtime(8f);
            Si(app.Pantalla == "sobre" && primero.Usadas.Count == 0, "rechaza un nombre propio");

            // "sacacorchos" must be missing from the dictionary, so its acceptance can only come
            // from the judge.
            Si(app.Diccionario.Buscar("sacacorchos") == null, "sacacorchos no venía en el diccionario");
            yield return Escribir("sacacorchos");
            yield return Esperar(() => primero.Usadas.Count == 1);
            Si(primero.Palabra != null && primero.Palabra.Nombre == "sacacorchos",
               "la IA acepta una palabra nueva");
            // The other two players also write "sacacorchos", and each waits until its own word is
            // recorded.
            for (int i = 1; i < 3; i++)
            {
                yield return Esperar(() => app.Pantalla == "tapada");
                app.Tocar("seguir");
                yield return null;
                Jugador quien = app.Torneo.QuienElige;
                yield return Escribir("sacacorchos");
                yield return Esperar(() => quien.Usadas.Count == 1);
            }

            yield return Esperar(() => app.Pantalla == "tapada" && app.Torneo.Fase == Fase.Pistas);
            app.Tocar("seguir");
            yield return null;
            Si(app.Pantalla == "creador", "pantalla del creador");

            // cada pista espera a que la anterior esté calificada antes de dar la siguiente
            string[] pistas = { "vino", "nube" };
            for (int i = 0; i < pistas.Length; i++)
            {
                string pista = pistas[i];
                // Stops early if an earlier clue already ended the clue phase; each clue waits for
                // the list to grow before its score is read.
                if (app.Torneo.Fase != Fase.Pistas) break;
                int antes = app.Torneo.Pistas.Count;
                app.Escribir("pista", pista);
                app.Tocar("dar_pista");
                yield return Esperar(() => app.Torneo.Pistas.Count > antes);
                Registro r = app.Torneo.UltimaPista;
                Si(app.Torneo.Pistas.Count == antes + 1 && r != null,
                   "la IA califica «" + pista + "»: " + (r == null ? "sin respuesta" : Escala.Texto(r.Puntaje)));
            }

            var dadas = app.Torneo.Pistas;
            // The first clue, "vino", must have scored at least 5000 against the hidden word.
            Si(dadas.Count > 0 && dadas[0].Palabra.Nombre == "vino" && dadas[0].Puntaje >= 5000, "vino queda alto para sacacorchos");

            foreach (var e in errores) informe.AppendLine("ERROR " + e);
            informe.Insert(0, "RESULTADO IA: " + mal + " mal, " + errores.Count + " errores\n\n");
            System.IO.File.WriteAllText(archivo, informe.ToString(), Encoding.UTF8);
            Application.Quit(mal == 0 && errores.Count == 0 ? 0 : 1);
        }
    }
}
