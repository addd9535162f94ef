/*
 * Drives the app through its button and text entry points like a scripted player. It plays one
 * solo game against a fixed word and then a three-player tournament through to its final
 * standings. Every check goes through Si, which counts passes and failures and writes a report
 * line, while logged errors, exceptions and asserts are collected alongside. A 120-second watchdog
 * runs beside the script. Whichever of the two ends first writes the report file and quits with
 * code 0 only when no check failed and nothing was logged as an error.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Termo.Juego
{
    /// <summary>
    /// Prueba automática: juega una partida sola y un torneo tocando los botones como un jugador,
    /// anota lo que sale bien y mal en un informe y cierra la aplicación.
    /// </summary>
    public class AutoPrueba : MonoBehaviour
    {
        App app;
        string archivo;
        /// <summary>
        /// Pass and fail counters, used for the report header and the exit code.
        /// </summary>
        int bien, mal;
        /// <summary>
        /// Set by the first Terminar call, so the watchdog and the normal end can't both write the
        /// report and quit.
        /// </summary>
        bool listo;

        readonly StringBuilder informe = new StringBuilder();
        readonly List<string> errores = new List<string>();

        /// <summary>
        /// The log hook is attached before the script starts, so errors from its first frame are
        /// captured; Terminar detaches it.
        /// </summary>
        public void Empezar(App aplicacion, string donde)
        {
            app = aplicacion;
            archivo = donde;
            Application.logMessageReceived += Anotar;
            StartCoroutine(Todo());
        }

        void Anotar(string texto, string pila, LogType tipo)
        {
            if (tipo == LogType.Error || tipo == LogType.Exception || tipo == LogType.Assert)
                errores.Add(texto + "\n" + pila);
        }

        void Si(bool condicion, string que)
        {
            // A failing line adds the current screen and notice, to show where the app stood.
            if (condicion) { bien++; informe.AppendLine("bien  " + que); }
            else { mal++; informe.AppendLine("MAL   " + que + "   [pantalla: " + app.Pantalla + " | aviso: " + app.Aviso + "]"); }
        }

        /// <summary>
        /// Toca and Escribe count a failure when the app refuses the input. To check that a button
        /// is disabled, the script calls app.Tocar directly inside Si and negates the result.
        /// </summary>
        void Toca(string boton) { Si(app.Tocar(boton), "tocar «" + boton + "»"); }
        void Escribe(string campo, string texto) { Si(app.Escribir(campo, texto), "escribir «" + texto + "»"); }

        /// <summary>Espera un cuadro y luego a que la aplicación deje de pensar.</summary>
        IEnumerator Listo()
        {
            // The first frame lets the app react to the last input. Then "pensando" screens are
            // waited out with no limit of their own, and only the watchdog bounds the wait.
            yield return null;
            while (app.Pantalla == "pensando") yield return null;
        }

        Torneo T { get { return app.Torneo; } }

        /// <summary>Un sustantivo cercano a la secreta que no esté ya entre las pistas.</summary>
        string Fuerte()
        {
            // Returns the first noun, in Medidor.Llaves order for the secret, that hasn't yet been
            // given as a clue; returns an empty string when none is left.
            foreach (var p in app.Medidor.Llaves(T.Secreta))
                if (p.EsSustantivo && !T.Pistas.Exists(r => r.Palabra == p)) return p.Nombre;
            return "";
        }

        /// <summary>Una que esté en la lista pero no tenga nada que ver: para gastar pistas.</summary>
        string Floja()
        {
            // Picks a dictionary secret that isn't a variant of the secret word, hasn't been given
            // and scores under Escala.Umbral, so giving it uses up a clue without crossing.
            foreach (var p in app.Diccionario.Secretas)
                if (!Texto.EsVariante(p.Clave, T.Secreta.Clave)
                    && !T.Pistas.Exists(r => r.Palabra == p)
                    && app.Medidor.Puntaje(p, T.Secreta) < Escala.Umbral) return p.Nombre;
            return "";
        }

        IEnumerator Todo()
        {
            yield return null;
            // Reloj runs as its own coroutine, so it can end the run even if Solo or Oficial
            // stalls.
            StartCoroutine(Reloj());
            yield return Solo();
            yield return Oficial();
            Terminar();
        }

        IEnumerator Reloj()
        {
            // Real-time seconds, so timeScale has no effect; when it fires it adds one failure and
            // ends the run.
            yield return new WaitForSecondsRealtime(120f);
            mal++;
            informe.AppendLine("MAL   la prueba se atoró");
            Terminar();
        }

        IEnumerator Solo()
        {
            Si(app.Pantalla == "menu", "abre en el menú");
            Toca("como");
            yield return null;
            Toca("menu");
            yield return null;

            Toca("solitario");
            yield return null;
            Toca("normal");
            yield return Listo();
            Si(app.Pantalla == "juego" && app.Partida != null && app.Partida.Fichas == 10, "partida sola con 10 fichas");
            // Replaces the random word with "elefante", so later guesses can be fixed hits and
            // misses.
            app.EmpezarSolo(Dificultad.Normal, app.Diccionario.Buscar("elefante"));
            yield return Listo();

            // "Mesa" must count as a free guess. "MESAS" must then be refused as already tried,
            // and the unknown "blorp" refused too, leaving the history at 1.
            Escribe("palabra", "Mesa");
            Toca("probar");
            yield return null;
            Si(app.Partida.Historial.Count == 1 && app.Partida.Fichas == 10, "probar anota y es gratis");
            Escribe("palabra", "MESAS");
            Toca("probar");
            yield return null;
            Si(app.Partida.Historial.Count == 1 && app.Aviso.Contains("ya salió"), "avisa palabra repetida");
            Escribe("palabra", "blorp");
            Toca("probar");
            yield return null;
            Si(app.Partida.Historial.Count == 1 && app.Aviso.Contains("No conozco"), "avisa palabra desconocida");

            // Guessing is expected to be locked here. The three hint buttons together must take
            // tokens from 10 to 5, add two data entries and one history entry.
            Si(!app.Tocar("arriesgar"), "arriesgar bloqueado");
            Toca("pista_letras");
            Toca("pista_categoria");
            Toca("pista_cercana");
            yield return null;
            Si(app.Partida.Fichas == 5 && app.Partida.Datos.Count == 2 && app.Partida.Historial.Count == 2, "las pistas cobran");
            Si(!app.Tocar("pista_letras"), "pista usada queda apagada");

            Escribe("palabra", "trompa");
            Toca("probar");
            yield return null;
            // "trompa" is expected to unlock guessing. A wrong guess ("león") then costs 3 tokens,
            // leaving 2, which is too few to guess again.
            Si(app.Partida.Desbloqueado && app.Aviso.Contains("LLEGASTE"), "avisa que se desbloqueó");
            Escribe("palabra", "león");
            Toca("arriesgar");
            yield return null;
            Si(app.Partida.Fichas == 2 && !app.Partida.Terminada, "fallar al arriesgar cobra 3");
            Si(!app.Tocar("arriesgar"), "arriesgar apagado sin fichas");

            // Answering "no" to giving up must keep the game going, and the exact word in capitals
            // must then count as the win.
            Toca("rendirse");
            Toca("no");
            yield return null;
            Si(!app.Partida.Terminada, "se puede seguir jugando");
            Escribe("palabra", "ELEFANTE");
            Toca("probar");
            yield return null;
            Si(app.Partida.Adivinada && app.Partida.Puntos > 0, "detecta el acierto exacto");
            Si(!app.Tocar("probar"), "al ganar se apaga probar");
            yield return new WaitForSecondsRealtime(0.5f);
            Toca("otra");
            yield return Listo();
            Si(app.Pantalla == "juego" && !app.Partida.Terminada && app.Partida.Historial.Count == 0, "otra palabra");
            Toca("menu");
            Toca("si");
            yield return null;
            Si(app.Pantalla == "menu", "volver al menú");
        }

        IEnumerator Oficial()
        {
            // With three players and the first one renamed, "menos" followed by "mas" must still
            // leave three players, each with 5 Piezas and the second named with its default color.
            Toca("grupo");
            yield return null;
            Toca("j3");
            Escribe("nombre0", "Capitán");
            Toca("menos");
            Toca("mas");
            Toca("empezar");
            yield return null;
            Si(app.Pantalla == "sorteo" && T.Jugadores.Count == 3 && T.Jugadores[0].Piezas == 5, "3 jugadores con 5 Piezas");
            Si(T.Jugadores[0].Nombre == "Capitán" && T.Jugadores[1].Nombre == "AZUL", "nombre puesto y color por defecto");

            Toca("seguir");
            yield return null;
            // el primero escribe su propia palabra; los otros dos eligen del sobre
            int i = 0;
            while (i < 3)
            {
                Si(app.Pantalla == "tapada", "pantalla tapada antes del sobre");
                Toca("seguir");
                yield return null;
                Toca("confirmar");
                yield return null;
                Si(app.Pantalla == "sobre", "hay que escribir una palabra");
                // Player 0 must see the verb "volar" refused and then get "Guitarra" stored in
                // lowercase; the other two take the first envelope word.
                if (i == 0)
                {
                    Escribe("oculta", "volar");
                    Toca("confirmar");
                    yield return null;
                    Si(app.Pantalla == "sobre", "un verbo no sirve de palabra oculta");
                    Escribe("oculta", "Guitarra");
                    Toca("confirmar");
                    yield return Listo();
                    Si(T.Orden[0].Palabra.Nombre == "guitarra", "escribe su propia palabra");
                }
                else
                {
                    Toca("sobre0");
                    Toca("confirmar");
                    yield return Listo();
                }
                i++;
            }
            Si(app.Pantalla == "tapada" && T.Fase == Fase.Pistas, "turno del primer creador");
            // Tictac advances the app clock. On the covered screen the 900-second clue clock must
            // not move, while 10 seconds on the creator screen must leave it between 880 and 890.
            app.Tictac(100f);
            Si(T.Reloj == 900f, "el reloj no corre en la pantalla tapada");
            Toca("seguir");
            yield return null;
            Si(app.Pantalla == "creador", "pantalla del creador");
            app.Tictac(10f);
            Si(T.Reloj <= 890f && T.Reloj > 880f, "el reloj corre al dar pistas");
            Toca("ver");
            Toca("ver");
            float antes = T.Reloj;
            // 100 seconds pass while the menu question is open; after "no" the clock must have
            // lost less than 5.
            Toca("menu");
            app.Tictac(100f);
            Toca("no");
            yield return null;
            Si(T.Reloj > antes - 5f && app.Pantalla == "creador", "la pregunta detiene el reloj");
            Escribe("pista", T.Secreta.Nombre);        // su propia palabra
            // The secret itself and "ladrar" must both be refused, leaving the attempt count at
            // zero.
            Toca("dar_pista");
            yield return null;
            Escribe("pista", "ladrar");
            Toca("dar_pista");
            yield return null;
            Si(T.Intentos == 0, "pistas que no valen no cuentan");

            i = 0;
            while (i < 10)
            {
                // Ten weak clues from Floja must close the clue phase without crossing; the
                // creator is kept so its point can be checked after the guesses.
                app.Escribir("pista", Floja());
                app.Tocar("dar_pista");
                yield return null;
                i++;
            }
            Si(app.Pantalla == "cierre" && !T.Cruzo, "10 pistas flojas cierran la fase");
            Jugador creador = T.Creador;
            Toca("seguir");
            yield return null;
            // The 300-second guessing clock must not run on the covered screen before the first
            // guesser.
            app.Tictac(100f);
            Si(T.Reloj == 300f, "el reloj de adivinar espera al primero");
            Toca("seguir");
            yield return null;
            Si(app.Pantalla == "adivina", "escribe en secreto");
            Escribe("respuesta1", "mesaa");
            Toca("comprar");
            yield return null;
            // Buying the second answer must cost one Pieza, from 5 to 4.
            Si(T.TieneSegunda && T.QuienAdivina.Piezas == 4, "compra la segunda");
            Escribe("respuesta2", "solll");
            Toca("enviar");
            yield return null;
            Si(app.Pantalla == "tapada", "se tapa para el siguiente");
            app.Tictac(100f);
            Si(T.Reloj == 300f, "el siguiente tiene sus 5 minutos completos");
            Toca("seguir");
            Toca("paso");
            yield return null;
            // When the second guesser passes, the expected result is one point for the creator,
            // with the turn still open.
            Si(app.Pantalla == "resultado" && creador.Puntos == 1 && !T.TurnoTerminado, "creador +1");
            Toca("seguir");
            yield return Listo();
            Toca("seguir");
            yield return null;
            Escribe("pista", Fuerte());
            Toca("dar_pista");
            yield return null;
            // In stage 2 a strong clue from Fuerte must cut the phase at once.
            Si(app.Pantalla == "cierre" && T.Cruzo && T.Etapa == 2, "corte inmediato en la etapa 2");
            Toca("seguir");
            Toca("seguir");
            yield return null;
            Si(!app.Tocar("comprar"), "ya compró su extra para esta palabra");
            Escribe("respuesta1", "mesaa");
            Toca("enviar");
            yield return null;
            Toca("seguir");
            yield return null;

            Jugador ganador = T.QuienAdivina;
            int puntos = ganador.Puntos;
            Escribe("respuesta1", T.Secreta.Nombre);
            Toca("enviar");
            yield return null;
            Si(app.Pantalla == "resultado" && T.Adivinada && ganador.Puntos == puntos + 1, "acertar da 1 punto");
            Toca("seguir");
            yield return Listo();
            Toca("seguir");
            yield return null;

            // 901 seconds use up the 15-minute clue clock. After that, 301 seconds per guesser
            // must pass the turn on and finally submit the written exact answer, giving two
            // submissions.
            app.Tictac(901f);
            yield return null;
            Si(app.Pantalla == "cierre" && T.SeAcaboElTiempo, "se acabaron los 15 minutos");
            Toca("seguir");
            Toca("seguir");
            yield return null;
            Escribe("respuesta1", T.Secreta.Nombre);
            app.Tictac(301f);
            yield return null;
            Si(app.Pantalla == "tapada" && T.Entregas.Count == 1, "se le acabó: sigue el otro");
            Toca("seguir");
            app.Tictac(301f);
            yield return null;
            Si(app.Pantalla == "resultado" && T.Adivinada && T.Entregas.Count == 2, "al acabarse el tiempo se toma lo escrito");

            bool vioDoble = false;
            int pasos = 0;
            // Plays at most 300 rounds of this loop until the final screen. It passes covered,
            // closing and result screens and takes the second envelope word, checking that a used
            // first word is disabled. It gives strong clues and answers with the exact secret, and
            // each scoring answer must add exactly the multiplier. vioDoble records that a round 2
            // guess was seen.
            while (pasos++ < 300 && app.Pantalla != "final")
            {
                if (app.Pantalla == "resultado")
                {
                    if (T.Ronda == 2 && T.Adivinada) vioDoble = true;
                    Toca("seguir");
                }
                else if (app.Pantalla == "tapada" || app.Pantalla == "cierre")
                    Toca("seguir");
                else if (app.Pantalla == "sobre")
                {
                    if (T.QuienElige.Usadas.Contains(T.QuienElige.Sobre[0]))
                        Si(!app.Tocar("sobre0"), "la usada está apagada");
                    Toca("sobre1");
                    Toca("confirmar");
                }
                else if (app.Pantalla == "creador")
                {
                    app.Escribir("pista", Fuerte());
                    Toca("dar_pista");
                }
                else if (app.Pantalla == "adivina")
                {
                    Jugador de = T.QuienAdivina;
                    int puntosAntes = de.Puntos;
                    int prod = T.Multiplicador;
                    app.Escribir("respuesta1", T.Secreta.Nombre);       // la exacta, para cerrar la ronda
                    Toca("enviar");
                    if (T.Fase == Fase.Resultado)
                        Si(de.Puntos == puntosAntes + prod, "ronda " + T.Ronda + ": +" + prod);
                }
                yield return Listo();
            }
            Si(app.Pantalla == "final" && vioDoble, "llega a la clasificación final");
            var clas = T.Clasificacion;
            // Standings must be sorted by points, highest first, with the top two sent to VIVIENDA
            // and the third to ELIMINADO.
            Si(clas.Count == 3
               && clas[0].Puntos >= clas[1].Puntos
               && clas[1].Puntos >= clas[2].Puntos, "ordenados");
            Si(clas[0].Destino == "VIVIENDA" && clas[1].Destino == "VIVIENDA" && clas[2].Destino == "ELIMINADO", "destinos");
            Toca("salir_menu");
            yield return null;
            Si(app.Pantalla == "menu", "fin");
        }

        void Terminar()
        {
            // Detaches the log hook, appends the collected errors and puts the totals line at the
            // top. It then writes the report as UTF-8 and quits with 1 if any check failed or any
            // error was logged.
            if (listo) return;
            listo = true;
            Application.logMessageReceived -= Anotar;
            foreach (var e in errores) informe.AppendLine("ERROR " + e);
            informe.Insert(0, "RESULTADO: " + bien + " bien, " + mal + " mal, " + errores.Count + " errores\n\n");
            System.IO.File.WriteAllText(archivo, informe.ToString(), Encoding.UTF8);
            Application.Quit(mal == 0 && errores.Count == 0 ? 0 : 1);
        }
    }
}
