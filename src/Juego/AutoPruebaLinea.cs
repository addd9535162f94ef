/*
 * Plays one online match unattended in a given role and records what it finds: "crear" hosts the
 * room, any other role joins it, and "desertor" also leaves after the first result. Empezar must
 * be called first. It stores the App, the report path, the role and the code, hooks Unity's log
 * and starts two coroutines. Jugar polls the App's screen name and view, pressing the buttons a
 * player would, while Reloj is a 200-second watchdog. Whichever reaches Terminar first writes the
 * report and quits, and the listo flag makes the later call do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Termo.Juego
{
    // Sonda del camino en línea: conduce una partida entera según su rol y deja un informe con
    // todo lo que halló. Cierra sola: código 1 si algo salió mal o hubo errores; si no, 0.
    public class AutoPruebaLinea : MonoBehaviour
    {
        private App app;
        private string archivo;
        private string rol, codigo;
        /// <summary>
        /// mal counts failed checks plus a watchdog timeout; the other counters count only actions
        /// the App accepted, and all of them go into the report's first line.
        /// </summary>
        private int mal, pistas, respuestas, compras, resultados;
        /// <summary>
        /// Lines accumulate here in order; Terminar prepends the summary line at the very end, once
        /// the counters are final.
        /// </summary>
        private readonly StringBuilder informe = new StringBuilder();
        private readonly List<string> errores = new List<string>();
        /// <summary>
        /// Set by the first Terminar so that the watchdog and the play loop cannot both write the
        /// file and quit.
        /// </summary>
        private bool listo;

        public void Empezar(App aplicacion, string donde, string miRol, string miCodigo)
        {
            app = aplicacion;
            archivo = donde;
            // A null role becomes "entrar"; any role other than "crear" follows the joining path.
            rol = miRol ?? "entrar";
            codigo = miCodigo;
            // Errors and exceptions logged anywhere while the probe runs are kept with their stack
            // trace; any one of them makes the exit code 1 even when every check passed.
            Application.logMessageReceived += (texto, pila, tipo) =>
            {
                if (tipo == LogType.Error || tipo == LogType.Exception)
                    errores.Add(texto + "\n" + pila);
            };
            StartCoroutine(Reloj());
            StartCoroutine(Jugar());
        }

        private IEnumerator Reloj()
        {
            // Real-time wait, so the 200-second limit does not depend on the game's time scale.
            yield return new WaitForSecondsRealtime(200f);
            mal++;
            // Records the screen where play stalled and a snapshot of the shared view with each
            // player's flags, to show which step was still pending.
            informe.AppendLine("MAL se atoró en " + app.Pantalla);
            var v = app.Vista;
            if (v != null)
            {
                informe.Append("fase " + v.Fase + " ronda " + v.Ronda + " turno " + v.Turno + " etapa " + v.Etapa + " yo " + v.Yo + " creador " + v.Creador + " intentos " + v.Intentos + " reloj " + v.Reloj + " |");
                for (int i = 0; i < v.Jugadores.Count; i++)
                    informe.Append(" " + i + (v.Jugadores[i].Entrego ? " entregó" : "") + (v.Jugadores[i].Eligio ? " eligió" : "") + (v.Jugadores[i].Ausente ? " ausente" : "") + ";");
                informe.AppendLine();
            }
            Terminar();
        }

        /// <summary>
        /// Records a failed expectation named by que, tagged with the current screen; passing
        /// checks leave no trace.
        /// </summary>
        private void Si(bool bien, string que)
        {
            if (bien) return;
            mal++;
            informe.AppendLine("MAL " + que + " [" + app.Pantalla + "]");
        }

        /// <summary>
        /// Screens inside an online room have names starting with "l_".
        /// </summary>
        private bool Dentro() { return app.Pantalla.StartsWith("l_"); }

        private IEnumerator Jugar()
        {
            yield return null;
            bool crea = rol == "crear";
            // Before joining, a joiner enters the code "ZZZZZ" and expects to land back on "linea"
            // within 10 seconds (100 polls of 0.1 s).
            if (!crea)
            {
                app.LineaInicio();
                app.Escribir("codigo", "ZZZZZ");
                app.Tocar("entrar");
                for (float t = 0; t < 10 && app.Pantalla != "linea"; t += 0.1f) yield return new WaitForSecondsRealtime(0.1f);
                Si(app.Pantalla == "linea", "avisa que la sala no existe");
                yield return new WaitForSecondsRealtime(2f);
            }
            int intentos = 0;
            // Up to 20 attempts to get in. Each one forces the code, restarts the online start
            // screen, then creates a room or types the code in lower case. It waits up to 8 s
            // while the screen is "conectando", then 0.6 s more.
            while (intentos < 20 && !Dentro())
            {
                app.CodigoForzado = codigo;
                app.LineaInicio();
                if (crea) app.Tocar("crear");
                else { app.Escribir("codigo", codigo.ToLowerInvariant()); app.Tocar("entrar"); }
                for (float t = 0; t < 8 && app.Pantalla == "conectando"; t += 0.1f) yield return new WaitForSecondsRealtime(0.1f);
                yield return new WaitForSecondsRealtime(0.6f);
                intentos++;
            }
            Si(Dentro(), "");
            if (crea)
            {
                // The host waits until four players are in the room before pressing "empezar".
                app.Anfitrion.Pausa = 0.4f;
                while (app.EnLaSala < 4) yield return new WaitForSecondsRealtime(0.1f);
                yield return new WaitForSecondsRealtime(0.5f);
                Si(app.Tocar("empezar"), "empezar");
            }
            // Polls every 0.15 s until the final screen; a fall back to "linea" counts as a
            // failure and leaves the loop.
            while (app.Pantalla != "l_final")
            {
                yield return new WaitForSecondsRealtime(0.15f);
                var v = app.Vista;
                if (app.Pantalla == "linea") { Si(false, "alguien más se quedó solo"); break; }
                if (v != null)
                {
                    // Picks the first envelope whose Usadas entry is false, then confirms.
                    if (app.Pantalla == "l_sobre" && !v.Jugadores[v.Yo].Eligio)
                    {
                        int sobre = v.Usadas.FindIndex(u => !u);
                        app.Tocar("sobre" + sobre);
                        yield return new WaitForSecondsRealtime(0.15f);
                        app.Tocar("confirmar");
                        yield return new WaitForSecondsRealtime(0.4f);
                    }
                    else if (app.Pantalla == "l_pistas" && v.Creador == v.Yo)
                    {
                        // The creator gives at most one clue per pass: the first single-word noun
                        // among the secret's keys that has not been given yet. It is counted only
                        // if "dar_pista" is accepted.
                        var soluciones = app.Medidor.Llaves(app.Diccionario.Buscar(v.Secreta.Nombre));
                        foreach (var p in soluciones)
                            if (p.EsSustantivo && !p.Nombre.Contains(" ") && !v.Pistas.Exists(r => r.Palabra.Nombre == p.Nombre))
                            {
                                app.Escribir("pista", p.Nombre);
                                if (!app.Tocar("dar_pista")) break;
                                pistas++;
                                break;
                            }
                        yield return new WaitForSecondsRealtime(0.6f);
                    }
                    else if (app.Pantalla == "l_adivina" && v.Creador != v.Yo && !v.Jugadores[v.Yo].Entrego)
                    {
                        // A guesser must not see the secret word.
                        Si(v.Secreta == null, "un adivinador no recibe la secreta");
                        // Only player 1 buys, and only when the view allows it.
                        if (v.Yo == 1 && v.PuedeComprar && app.Tocar("comprar")) { compras++; yield return new WaitForSecondsRealtime(0.6f); }
                        // On the host, a stage whose Turno + Etapa is even gets the real secret
                        // (turn 1, stage 1 → 2 → correct), and any other stage gets "mesa".
                        // Joiners always answer "mesa", so results mix right and wrong answers.
                        string respuesta = (crea && (v.Turno + v.Etapa) % 2 == 0) ? app.Anfitrion.Torneo.Secreta.Nombre : "mesa";
                        app.Escribir("respuesta1", respuesta);
                        if (app.Tocar("enviar")) respuestas++;
                        yield return new WaitForSecondsRealtime(0.6f);
                    }
                    else if (app.Pantalla == "l_resultado")
                    {
                        resultados++;
                        // Every player except the creator should have delivered an answer.
                        Si(v.Entregas.Count == v.Jugadores.Count - 1, "llegan todas las respuestas");
                        // The deserter quits right here, so the remaining players must finish the
                        // match with one player absent.
                        if (rol == "desertor")
                        {
                            informe.AppendLine("me fui después del primer resultado");
                            Terminar();
                            yield break;
                        }
                        if (crea)
                        {
                            yield return new WaitForSecondsRealtime(0.8f);
                            app.Tocar("seguir");
                        }
                        // Waits until the screen or the round, turn or stage changes, so the same
                        // result screen is not counted again on the next poll.
                        int ronda = v.Ronda, turno = v.Turno, etapa = v.Etapa;
                        while (app.Pantalla == "l_resultado" && app.Vista.Ronda == ronda && app.Vista.Turno == turno && app.Vista.Etapa == etapa)
                            yield return new WaitForSecondsRealtime(0.1f);
                    }
                }
            }
            if (app.Pantalla == "l_final")
            {
                var v = app.Vista;
                var lugares = new StringBuilder("FINAL:");
                // One entry per ranked player in Clasificacion order: place, name, points, pieces
                // and an absence mark.
                foreach (int n in v.Clasificacion) lugares.Append(" | " + v.Jugadores[n].Lugar + " " + v.Jugadores[n].Nombre + " " + v.Jugadores[n].Puntos + "pts " + v.Jugadores[n].Piezas + "pz" + (v.Jugadores[n].Ausente ? " (se fue)" : ""));
                informe.AppendLine(lugares.ToString());
                // Expects exactly four ranked players with exactly one absent.
                Si(v.Clasificacion.Count == 4 && v.Jugadores.FindAll(j => j.Ausente).Count == 1, "4 jugadores y uno que se fue");
                if (crea) yield return new WaitForSecondsRealtime(4f);
            }
            Terminar();
        }

        /// <summary>
        /// Appends every logged error and puts the summary line on top. It writes the report as
        /// UTF-8 and exits with 0 only when no check failed and nothing was logged as an error.
        /// </summary>
        private void Terminar()
        {
            if (listo) return;
            listo = true;
            foreach (var e in errores) informe.AppendLine("ERROR " + e);
            informe.Insert(0, "RESULTADO " + rol + ": " + mal + " mal, " + errores.Count + " errores, pistas " + pistas + ", respuestas " + respuestas + ", compras " + compras + ", resultados " + resultados + "\n");
            File.WriteAllText(archivo, informe.ToString(), Encoding.UTF8);
            Application.Quit(mal == 0 && errores.Count == 0 ? 0 : 1);
        }
    }
}
