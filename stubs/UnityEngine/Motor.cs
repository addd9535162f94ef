// Stand-in for the Unity engine (not Unity): the frame loop's part of the engine. Each frame runs
// Update on the active components, then the coroutines, then the pending destructions. An
// exception is reported as the engine does and the game goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    internal static class Motor
    {
        internal static readonly List<GameObject> Objetos = new List<GameObject>();
        internal static readonly List<KeyValuePair<MonoBehaviour, Action>> ConUpdate = new List<KeyValuePair<MonoBehaviour, Action>>();
        internal static readonly List<Coroutine> Rutinas = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> Teclas = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<Object, float>> porDestruir = new List<KeyValuePair<Object, float>>();
        internal static readonly Stopwatch Reloj = Stopwatch.StartNew();

        internal static bool Salir;
        internal static int Codigo;
        internal static int Cuadro;
        private static float ultimo;

        internal static void Empezar()
        {
            Application.isPlaying = true;
        }

        internal static void Destruir(Object o, float t)
        {
            porDestruir.Add(new KeyValuePair<Object, float>(o, Time.realtimeSinceStartup + t));
        }

        internal static void Informar(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogException(e);
        }

        public static void CorrerCuadro()
        {
            float ahora = Time.realtimeSinceStartup;
            // Time.deltaTime here is the raw real-time gap since the previous frame (0 on the
            // first) and has no upper bound, whereas Unity caps it at Time.maximumDeltaTime; a
            // long stall therefore gives a bigger step here than in the engine.
            Time.deltaTime = Cuadro == 0 ? 0f : ahora - ultimo;
            Time.time += Time.deltaTime;
            ultimo = ahora;

            foreach (var par in ConUpdate.ToArray())
            {
                MonoBehaviour c = par.Key;
                if (c.destruido || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                try { par.Value(); }
                catch (Exception e) { Informar(e); }
            }
            ConUpdate.RemoveAll(par => par.Key.destruido);

            foreach (Coroutine r in Rutinas.ToArray())
                if (r.Cuadro < Cuadro && !r.Dueño.destruido && r.Dueño.gameObject.activeInHierarchy) Avanzar(r);
            Rutinas.RemoveAll(r => r.Pila.Count == 0 || r.Dueño.destruido || !r.Dueño.gameObject.activeInHierarchy);

            float fin = Time.realtimeSinceStartup;
            foreach (var par in porDestruir.ToArray())
            {
                if (par.Value > fin) continue;
                porDestruir.Remove(par);
                if (!par.Key.destruido) par.Key.Deshacer();
            }
            Teclas.Clear();
            Cuadro++;
        }

        // Corre la rutina hasta que espera algo; un IEnumerator entregado corre anidado.
        internal static void Avanzar(Coroutine r)
        {
            r.Cuadro = Cuadro;
            while (r.Pila.Count > 0)
            {
                IEnumerator e = r.Pila.Peek();
                bool sigue;
                try { sigue = e.MoveNext(); }
                catch (Exception ex)
                {
                    r.Pila.Clear();
                    Informar(ex);
                    return;
                }
                if (!sigue) { r.Pila.Pop(); continue; }
                if (e.Current is IEnumerator anidada) { r.Pila.Push(anidada); continue; }
                return;
            }
        }
    }
}
