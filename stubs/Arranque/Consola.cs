// Stand-in for the engine's player (not Unity): starts the game and runs its frames in the console.
// It calls the game's [RuntimeInitializeOnLoadMethod] methods, runs frames at the game's target
// rate until Application.Quit, and exits with its code. The console is the screen and the mouse:
// whenever what is shown changes, it prints the screen's texts, buttons and fields; a typed line
// presses a button by its name, "name=text" fills a field, and ENTER or ESC press those keys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Arranque
{
    public static class Consola
    {
        private static readonly ConcurrentQueue<string> escritas = new ConcurrentQueue<string>();
        // Un reloj que corre no basta para volver a pintar la pantalla.
        private static readonly Regex soloReloj = new Regex(@"^\d\d:\d\d$");

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Motor.Empezar();
            // Unity runs these methods by load type in the order SubsystemRegistration,
            // AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad, AfterSceneLoad. Here
            // only BeforeSceneLoad goes first, and every other type runs after it, including
            // AfterSceneLoad, which is the attribute's default. So a SubsystemRegistration method
            // runs later than it would in Unity.
            var metodos = Assembly.Load("Termopalabra").GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { Metodo = m, Marca = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.Marca != null)
                .OrderBy(x => x.Marca.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1);
            foreach (var x in metodos)
            {
                try { x.Metodo.Invoke(null, null); }
                catch (Exception e) { Motor.Informar(e); }
            }

            new Thread(Leer) { IsBackground = true }.Start();
            string mostrada = null, vista = "";
            float desde = 0f, ultimaOrden = 0f;
            while (!Motor.Salir)
            {
                float empieza = Time.realtimeSinceStartup;
                string orden;
                // Una orden espera a que la pantalla anterior se haya mostrado.
                if ((vista == mostrada || empieza - ultimaOrden > 2f) && escritas.TryDequeue(out orden))
                {
                    Hacer(orden.Trim());
                    ultimaOrden = empieza;
                }
                Motor.CorrerCuadro();

                var lineas = Pantalla();
                string ahora = string.Join("\n", lineas.Where(l => !soloReloj.IsMatch(l)));
                if (ahora != vista) { vista = ahora; desde = Time.realtimeSinceStartup; }
                else if (vista != mostrada && Time.realtimeSinceStartup - desde >= 0.25f)
                {
                    mostrada = vista;
                    Console.WriteLine("----------------------------------------");
                    foreach (string l in lineas) Console.WriteLine(l);
                }

                // A targetFrameRate of -1 or 0 gives 60 frames a second here, while Unity's
                // desktop player then runs as fast as it can or follows vsync. Each frame sleeps
                // whatever is left of its share, and not at all when the frame took longer.
                int ritmo = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                int resta = (int)((1f / ritmo - (Time.realtimeSinceStartup - empieza)) * 1000);
                if (resta > 0) Thread.Sleep(resta);
            }
            PlayerPrefs.Save();
            Console.Out.Flush();
            // Como el reproductor del motor, tarda un momento en cerrarse: hasta entonces siguen
            // abiertas sus conexiones.
            Thread.Sleep(500);
            return Motor.Codigo;
        }

        private static void Leer()
        {
            string linea;
            while ((linea = Console.In.ReadLine()) != null) escritas.Enqueue(linea);
        }

        private static void Hacer(string orden)
        {
            if (orden.Length == 0) return;
            if (orden == "ENTER") { Motor.Teclas.Add(KeyCode.Return); return; }
            if (orden == "ESC") { Motor.Teclas.Add(KeyCode.Escape); return; }
            int igual = orden.IndexOf('=');
            if (igual > 0)
            {
                InputField campo = Visibles<InputField>().LastOrDefault(c => c.name == orden.Substring(0, igual).Trim());
                if (campo == null) Console.WriteLine("(no hay campo «" + orden.Substring(0, igual).Trim() + "»)");
                else if (!campo.interactable) Console.WriteLine("(«" + campo.name + "» está apagado)");
                else campo.text = orden.Substring(igual + 1).Trim();
                return;
            }
            var botones = Visibles<Button>().Where(b => b.name == orden).ToList();
            Button boton = botones.LastOrDefault(b => b.interactable);
            if (botones.Count == 0) Console.WriteLine("(no hay botón «" + orden + "»)");
            else if (boton == null) Console.WriteLine("(«" + orden + "» está apagado)");
            else
            {
                try { boton.onClick.Invoke(); }
                catch (Exception e) { Motor.Informar(e); }
            }
        }

        // Los componentes activos, en el orden en que se dibujan.
        private static IEnumerable<T> Visibles<T>() where T : Component
        {
            foreach (GameObject g in Motor.Objetos.ToArray())
                if (g.transform.parent == null)
                    foreach (T c in Bajo<T>(g.transform)) yield return c;
        }

        private static IEnumerable<T> Bajo<T>(Transform t) where T : Component
        {
            if (!t.gameObject.activeSelf) yield break;
            T propio = t.GetComponent<T>();
            if (propio != null) yield return propio;
            foreach (Transform h in t.Hijos.ToArray())
                foreach (T c in Bajo<T>(h)) yield return c;
        }

        private static List<string> Pantalla()
        {
            var lineas = new List<string>();
            foreach (GameObject g in Motor.Objetos.ToArray())
                if (g.transform.parent == null) Pintar(g.transform, lineas);
            return lineas;
        }

        private static void Pintar(Transform t, List<string> lineas)
        {
            if (!t.gameObject.activeSelf) return;
            var boton = t.GetComponent<Button>();
            if (boton != null)
            {
                var letras = Bajo<Text>(t).Where(x => x.enabled).Select(x => x.text.Replace("\n", " / "));
                lineas.Add("[" + boton.name + "] " + string.Join(" ", letras) + (boton.interactable ? "" : "   (apagado)"));
                return;
            }
            var campo = t.GetComponent<InputField>();
            if (campo != null)
            {
                string ayuda = campo.placeholder is Text guia ? guia.text : "";
                lineas.Add(campo.name + "=" + (campo.text.Length > 0 ? campo.textComponent.text : "        (" + ayuda + ")")
                    + (campo.interactable ? "" : "   (apagado)"));
                return;
            }
            var texto = t.GetComponent<Text>();
            if (texto != null && texto.enabled && texto.text.Length > 0) lineas.Add(texto.text.Replace("\n", "\n  "));
            foreach (Transform h in t.Hijos.ToArray()) Pintar(h, lineas);
        }
    }
}
