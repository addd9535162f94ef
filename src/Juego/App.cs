/*
 * Builds and runs every screen of the game inside one MonoBehaviour, rebuilding the interface from
 * code on each change: Nueva empties the shared zona and resets the per-screen button and field
 * registries and the Enter and Escape handlers, then each screen method fills it again. Arrancar
 * creates the App once the scene has loaded, reads the command-line switches and calls Iniciar,
 * which loads the Diccionario, builds the Medidor, canvas and sound, and opens Menu. Update drives
 * everything each frame: deferred focus, the AI judge, the local Torneo clock through Tictac, the
 * network loop through Latir, and the key handlers. Solo play wraps a Partida, shared-computer
 * play a Torneo, and online play a Conexion whose messages Procesar turns into a VistaPartida that
 * DibujarLinea draws; the room creator also runs an Anfitrion locally. Buttons and fields are
 * registered by name so automated runs can drive them through Tocar and Escribir.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Termo.Juego
{
    /// <summary>
    /// Todo el juego en una sola cámara. No hay escenas: cada pantalla
    /// se arma con código y se borra al cambiar.
    /// </summary>
    public class App : MonoBehaviour
    {
        /// <summary>Lo que dice el aviso de la pantalla. Las pruebas lo leen.</summary>
        public string Aviso => aviso == null ? "" : aviso.text;

        /// <summary>
        /// Set once by Iniciar. Every screen, every Partida and Torneo, and the online Anfitrion
        /// share this same Diccionario and Medidor instance.
        /// </summary>
        public Diccionario Diccionario { get; private set; }
        public MedidorConCache Medidor { get; private set; }
        public Canvas Lienzo { get; private set; }
        /// <summary>
        /// The current solo game. Menu and EmpezarSolo set it back to null, so the solo screen code
        /// that reads it runs only while a game exists.
        /// </summary>
        public Partida Partida { get; private set; }

        /// <summary>Qué pantalla está abierta ahora ("menu", "juego", "torneo"...).</summary>
        public string Pantalla { get; private set; }

        /// <summary>Lo que una ventana apagó y vuelve a prender al cerrarse.</summary>
        readonly List<Selectable> apagados = new List<Selectable>();

        /// <summary>
        /// Runs by itself once the first scene has loaded, so the game needs no scene content: it
        /// creates its own App object and everything under it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Arrancar()
        {
            var app = new GameObject("Termopalabra").AddComponent<App>();
            // Any of the three automated-run switches turns on SinGuardar, which stops the writes
            // of sound choice, record, nickname indices and player names to PlayerPrefs.
            string prueba = Argumento("-prueba");
            app.SinGuardar = prueba != null;
            string pruebaLinea = Argumento("-prueba-linea");
            if (pruebaLinea != null || Argumento("-prueba-ia") != null) app.SinGuardar = true;
            // Must be set before Iniciar, because Iniciar passes Servidor to the JuezIA it
            // creates.
            string servidor = Argumento("-servidor");
            if (servidor != null) app.Servidor = servidor;

            // In automated runs the judge is dropped after Iniciar creates it, unless -con-ia
            // appears anywhere among the arguments; that switch needs no value after it.
            app.Iniciar();
            if (app.SinGuardar && Array.IndexOf(Environment.GetCommandLineArgs(), "-con-ia") < 0) app.Juez = null;

            // Only one driver starts: -prueba wins over -prueba-linea, which wins over -prueba-ia,
            // since the earlier branches return.
            if (prueba != null)
            {
                app.gameObject.AddComponent<AutoPrueba>().Empezar(app, prueba);
                return;
            }
            if (pruebaLinea != null)
            {
                app.gameObject.AddComponent<AutoPruebaLinea>().Empezar(app, pruebaLinea, Argumento("-rol"),
                    Argumento("-codigo"));
                return;
            }
            if (Argumento("-prueba-ia") != null)
                app.gameObject.AddComponent<AutoPruebaIA>().Empezar(app, Argumento("-prueba-ia"));
        }

        void Update()
        {
            // Focus takes two frames. A field queued in porEnfocar is selected and activated
            // below; once it reports focus on a later frame, its caret is moved to the end without
            // a selection, so restored text is kept rather than selected and typed over.
            if (porCursor != null && porCursor.isFocused)
            {
                porCursor.MoveTextEnd(false);
                porCursor = null;
            }
            // porEnfocar is consumed here, so screen code asks for focus just by assigning it; the
            // last assignment before the next frame wins.
            if (porEnfocar != null)
            {
                porCursor = porEnfocar;
                porEnfocar.Select();
                porEnfocar.ActivateInputField();
                porEnfocar = null;
            }

            // Un botón con el foco se activaría con las teclas: se le quita.
            var sistema = EventSystem.current;
            if (sistema != null && sistema.currentSelectedGameObject != null
                && sistema.currentSelectedGameObject.GetComponent<Button>() != null)
            {
                sistema.SetSelectedGameObject(null);
            }

            // The AI judge is polled here on the main thread each frame; only a JuezIA needs it,
            // so a null judge or any other IJuez is skipped.
            var ia = Juez as JuezIA;
            if (ia != null) ia.Atender();

            // Both clocks use unscaled time, so they run regardless of Time.timeScale. Tictac
            // serves the local Torneo and Latir the network room; each returns early when its mode
            // is not active.
            Tictac(Time.unscaledDeltaTime);
            Latir(Time.unscaledDeltaTime);

            // Escape has priority: when it fires, Enter is not handled in the same frame. Each
            // screen reassigns both handlers, so they always reach the current screen.
            if (Input.GetKeyDown(KeyCode.Escape) && alEscape != null)
            {
                alEscape();
                return;
            }
            // Both Return and the keypad Enter trigger alEnter; with no handler set, Enter does
            // nothing.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                if (alEnter != null) alEnter();
        }

        /// <summary>Limpia la pantalla y devuelve la zona donde se arma la nueva.</summary>
        Transform Nueva(string pantalla)
        {
            // Resets everything owned by a screen: the old widgets, the name registries used by
            // Tocar, Escribir, Activar and Leer, any pending focus and both key handlers. Callers
            // must set alEnter and alEscape after calling this, never before.
            Ui.Vaciar(zona);
            botones.Clear();
            campos.Clear();
            porEnfocar = null;
            alEnter = null;
            alEscape = null;
            // Pantalla is the tag that Tictac, Latir and the asynchronous judge callbacks compare
            // against, so events meant for a screen that is no longer shown are ignored.
            Pantalla = pantalla;
            return zona;
        }

        /// <summary>Botón, con su sonido de toque. Guardado por su nombre.</summary>
        Button Boton(Transform padre, string nombre, float x, float y, float w, float h,
            string texto, Color color, Action accion, int tam = 34)
        {
            // The click sound plays before the action, so it is heard even when the action
            // replaces the whole screen.
            var b = Ui.Boton(padre, nombre, x, y, w, h, texto, color, () =>
            {
                sonidos.Toque();
                accion();
            }, tam);
            // Registration overwrites by name: a later button with the same name replaces the
            // earlier entry until Nueva clears the registry.
            botones[nombre] = b;
            return b;
        }

        /// <summary>Espacio para escribir. Queda puesto para escribir de una vez.</summary>
        InputField Campo(Transform padre, string nombre, float x, float y, float w, float h,
            string ayuda, bool secreto = false)
        {
            // Every new field queues itself for focus, so on a screen with several fields the last
            // one created gets the focus unless the screen resets porEnfocar afterwards, as
            // TorneoInicio does.
            var c = Ui.Campo(padre, nombre, x, y, w, h, ayuda, secreto);
            campos[nombre] = c;
            porEnfocar = c;
            return c;
        }

        /// <summary>Botón de no/sí sonido. Se guarda la elección.</summary>
        void BotonSonido(Transform p, float x, float y)
        {
            // b is declared before the call so the click lambda can reach its own button and
            // relabel it.
            Button b = null;
            b = Boton(p, "sonido", x, y, 230, 70, TextoSonido(), Arte.PanelClaro, () =>
            {
                sonidos.Encendido = !sonidos.Encendido;
                // The choice is stored only outside automated runs; Iniciar reads the same key and
                // defaults to sound on.
                if (!SinGuardar) PlayerPrefs.SetInt("sonido", sonidos.Encendido ? 1 : 0);
                b.GetComponentInChildren<Text>().text = TextoSonido();
            }, 28);
        }

        string TextoSonido() => sonidos.Encendido ? "SONIDO: SÍ" : "SONIDO: NO";

        // ----------------------------------------------------- para las pruebas

        /// <summary>Aprieta un botón por su nombre. False si no está ahí ahora.</summary>
        public bool Tocar(string nombre)
        {
            Button b;
            // Returns false for an unknown name, a destroyed button or a disabled one, so a driver
            // cannot press what a player could not press.
            if (!botones.TryGetValue(nombre, out b) || b == null || !b.interactable) return false;
            b.onClick.Invoke();
            return true;
        }

        /// <summary>Escribe en un campo por su nombre.</summary>
        public bool Escribir(string nombre, string texto)
        {
            InputField c;
            // Sets the text directly, without focusing the field; an unknown or destroyed field
            // returns false.
            if (!campos.TryGetValue(nombre, out c) || c == null) return false;
            c.text = texto;
            return true;
        }

        /// <summary>Palabra del diccionario, la que no haya salido.</summary>
        public Palabra PalabraAlAzar()
        {
            Palabra p;
            // Keeps drawing at random until it finds a single-word name of at least 3 characters
            // that is not in yaSalieron, so it assumes at least one such word remains outside that
            // list, which never holds more than 200 entries.
            do { p = Diccionario.Secretas[azar.Next(Diccionario.Secretas.Count)]; }
            while (yaSalieron.Contains(p) || p.Nombre.Contains(" ") || p.Nombre.Length < 3);
            return p;
        }

        // -------------------------------------------------------------- pantallas

        /// <summary>Pantalla de entrada.</summary>
        public void Menu()
        {
            // The menu is the single reset point for all three modes: it drops the solo game and
            // the Torneo and closes any network room.
            var p = Nueva("menu");
            Partida = null;
            Torneo = null;
            CerrarLinea();

            Ui.Texto(p, 120, 110, 1150, 160, "TERMOPALABRA", 128, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 120, 270, 1150, 60, "Adivina la palabra secreta: ¿frío o caliente?", 42, Arte.Blanco,
                TextAnchor.MiddleCenter, false);

            Boton(p, "solitario", 395, 350, 600, 100, "JUGAR SOLO", Arte.Naranja, ElegirDificultad, 46);
            Boton(p, "grupo", 395, 465, 600, 100, "PARTIDA EN ESTA COMPU", Arte.Rojo, TorneoInicio, 42);
            Boton(p, "enlinea", 395, 580, 600, 100, "JUGAR EN LÍNEA", Arte.Azul, LineaInicio, 46);
            Boton(p, "como", 395, 695, 600, 90, "CÓMO SE JUEGA", Arte.Morado, ComoSeJuega, 38);
            Boton(p, "salir", 395, 800, 600, 80, "SALIR", Arte.PanelClaro, () => Application.Quit(), 34);

            // The record is read even in automated runs, but only Final writes it, and only when
            // SinGuardar is off.
            int record = PlayerPrefs.GetInt("record", 0);
            if (record > 0)
                Ui.Texto(p, 120, 930, 1150, 60, "Tu récord solo: " + record + " puntos", 36, Arte.Gris,
                    TextAnchor.MiddleCenter, false);

            BotonSonido(p, 1650, 40);

            Termometro.Crear(p, 1360, 150, 1.05f, false).Poner(7200, false);
        }

        public void ComoSeJuega()
        {
            var p = Nueva("como");
            // A read-only page whose only action is going back, by button or Escape.
            alEscape = Menu;

            Ui.Texto(p, 0, 40, 1920, 100, "CÓMO SE JUEGA", 72, Arte.Amarillo, TextAnchor.MiddleCenter, true);

            // The hint costs on the card are Reglas' costs, as in BotonPista's labels and
            // Refrescar's chip checks.
            Tarjeta(p, 60, "LA META", Arte.Naranja,
                "Hay una palabra oculta.\n\nCada palabra recibe de 0 a 100 % según qué tan cerca está por su SIGNIFICADO, no por sus letras.\n\nAzul = frío.  Rojo = caliente.\n100 % = ¡es la palabra!\n\n95 % o más = ¡hirviendo!\n\nNo importan las mayúsculas ni los acentos.");
            Tarjeta(p, 680, "JUGAR SOLO", Arte.Verde,
                "Es para practicar. PROBAR es gratis.\n\nARRIESGAR se abre al llegar a 95 %. Si aciertas, ganas el DOBLE. Si fallas, pierdes 3 fichas.\n\nCon fichas compras pistas:\n• Letras: " + Reglas.CostoLetras +
                "\n• Categoría: " + Reglas.CostoCategoria +
                "\n• Palabra cercana: " + Reglas.CostoCercana +
                "\n• Primera letra: " + Reglas.CostoPrimeraLetra + "\n\nMenos intentos y más fichas = más puntos.");
            Tarjeta(p, 1300, "PARTIDA OFICIAL", Arte.Rojo,
                "2 rondas. Todos son creador una vez por ronda. Cada quien escribe su palabra en la sala del crupier.\n\nPISTAS: el creador tiene 10 sustantivos y 15 minutos. Las califica una IA. Al llegar a 95 % se cortan.\n\nADIVINAR: " +
                "5 minutos cada uno, en secreto. 1 Pieza = segunda respuesta (una por palabra).\n\nAcertar: 1 punto. Si nadie acierta, el creador gana 1, 2 y 3 en sus 3 etapas. Ronda 2: todo doble.\n\nFinal: el 1.º gana " +
                "4 Piezas. 1.º y 2.º a vivienda, los de en medio a prisión, el último queda eliminado.");

            Boton(p, "menu", 760, 950, 400, 90, "VOLVER", Arte.PanelClaro, Menu, 34);
        }

        void Tarjeta(Transform p, float x, string titulo, Color color, string texto)
        {
            // Each card is 560 wide; with x at 60, 680 and 1300 the cards sit 60 units apart and
            // leave 60 units at each edge of the 1920 layout.
            Ui.Panel(p, x, 170, 560, 750, Arte.Panel);
            Ui.Texto(p, x, 190, 560, 70, titulo, 44, color, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, x + 35, 275, 490, 630, texto, 28, Arte.Blanco, TextAnchor.UpperLeft, false);
        }

        /// <summary>Tres recuadros. Tocar uno empieza.</summary>
        public void ElegirDificultad()
        {
            var p = Nueva("dificultad");
            alEscape = Menu;
            Ui.Texto(p, 0, 120, 1920, 100, "¿QUÉ TAN DIFÍCIL?", 72, Arte.Amarillo, TextAnchor.MiddleCenter, true);

            // The three cards sit at x 300, 735 and 1170, each 450 wide, so they are spaced 435
            // apart with 300 units of margin on each side.
            Opcion(p, "facil", 300, "FÁCIL", Arte.Verde, Dificultad.Facil);
            Opcion(p, "normal", 735, "NORMAL", Arte.Naranja, Dificultad.Normal);
            Opcion(p, "dificil", 1170, "DIFÍCIL", Arte.Rojo, Dificultad.Dificil);

            Ui.Texto(p, 0, 700, 1920, 60, "Las fichas sirven para comprar pistas y para arriesgar.", 36,
                Arte.Gris, TextAnchor.MiddleCenter, false);
            Boton(p, "menu", 760, 880, 400, 90, "VOLVER", Arte.PanelClaro, Menu, 34);
        }

        void Opcion(Transform p, string nombre, float x, string titulo, Color color, Dificultad d)
        {
            // The lambda captures d, so each card starts EmpezarSolo at its own level, and the
            // label shows the chips Reglas.Fichas gives that level.
            Boton(p, nombre, x, 330, 450, 330, titulo + "\n\n" + Reglas.Fichas(d) + " fichas", color,
                () => EmpezarSolo(d), 54);
        }

        /// <summary>Elige la palabra y calcula su tabla antes de mostrar el juego.</summary>
        public void EmpezarSolo(Dificultad d, Palabra secreta = null)
        {
            // Remembered so that OTRA PALABRA in Final starts again at the same level.
            dificultad = d;
            var palabra = secreta ?? PalabraAlAzar();
            // The word is recorded even when a secret is forced. The list keeps the latest 200
            // words by dropping the oldest, so a word can return only after 200 others have been
            // played.
            yaSalieron.Add(palabra);
            if (yaSalieron.Count > 200) yaSalieron.RemoveAt(0);
            // Partida stays null while ConPalabra prepares the Medidor; the new game exists only
            // once preparation succeeds, and on failure Esperar goes to the menu without one.
            Partida = null;
            ConPalabra(palabra, () =>
            {
                Partida = new Partida(Diccionario, Medidor, palabra, d, 0);
                PantallaJuego("Escribe palabras hasta llegar a 95 % para poder arriesgar.");
            });
        }

        /// <summary>
        /// Prepara el medidor para la palabra. Corre en otro hilo para que la
        /// pantalla no se congele; mientras tanto se ve "Pensando...".
        /// </summary>
        void ConPalabra(Palabra secreta, Action seguir)
        {
            // Preparation starts at once. Outside play mode it blocks until done and continues in
            // the same call, with no waiting screen.
            var trabajo = Medidor.Preparar(secreta);
            if (!Application.isPlaying) { trabajo.Wait(); seguir(); return; }
            // The waiting screen replaces the current one, so the old buttons and key handlers are
            // gone and the player cannot act while the Medidor is being prepared.
            Ui.Texto(Nueva("pensando"), 0, 450, 1920, 120, "Pensando...", 72, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            StartCoroutine(Esperar(trabajo, seguir));
        }

        /// <summary>
        /// Polls once per frame instead of awaiting, so seguir always runs on Unity's main thread,
        /// where building UI is allowed. A faulted task is logged and leads to Menu; a canceled
        /// task counts as completed but not faulted, so seguir still runs.
        /// </summary>
        IEnumerator Esperar(Task tarea, Action seguir)
        {
            while (!tarea.IsCompleted) yield return null;
            if (tarea.IsFaulted) { Debug.LogException(tarea.Exception); Menu(); }
            else seguir();
        }

        public void Iniciar()
        {
            // Order matters: the Diccionario must exist before CrearMedidor, which may add words
            // to it. The JuezIA is created only in play mode, so in edit mode Juez stays null
            // unless assigned from outside.
            Diccionario = Diccionario.Cargar(Resources.Load<TextAsset>("palabras").text);
            Medidor = CrearMedidor(Diccionario);
            if (Application.isPlaying) Juez = new JuezIA(Servidor);

            Lienzo = new GameObject("Lienzo",
                    typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster))
                .GetComponent<Canvas>();
            Lienzo.transform.SetParent(transform, false);
            Lienzo.renderMode = RenderMode.ScreenSpaceOverlay;
            var escala = Lienzo.GetComponent<CanvasScaler>();
            // Scales against a 1920×1080 reference in Expand mode, so the reference area always
            // fits inside the screen and extra room appears around it on other aspect ratios
            // rather than cropping it.
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escala.referenceResolution = new Vector2(1920, 1080);
            escala.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

            Ui.Llenar(Ui.Panel(Lienzo.transform, 0, 0, 10, 10, Color.white, Arte.Fondo).rectTransform);

            // Todo se pinta dentro de una caja de 1920×1080 centrada.
            var centro = Ui.Caja(Lienzo.transform, "centro", 0, 0, 1920, 1080);
            // Anchoring and pivoting the box at the canvas centre keeps the 1920×1080 layout
            // centred at any aspect ratio; every screen's coordinates are measured inside this
            // box.
            centro.anchorMin = centro.anchorMax = new Vector2(0.5f, 0.5f);
            centro.pivot = new Vector2(0.5f, 0.5f);
            centro.anchoredPosition = Vector2.zero;

            // The bubble layer is created before zona, so it sits behind all screen content in
            // sibling order and survives screen changes, since Nueva empties only zona.
            Ui.Caja(centro, "burbujas", 0, 0, 1920, 1080).gameObject.AddComponent<Burbujas>().Armar();
            zona = Ui.Caja(centro, "zona", 0, 0, 1920, 1080);

            sonidos = gameObject.AddComponent<Sonidos>();
            sonidos.Iniciar();
            // With no saved choice the default of 1 turns sound on.
            sonidos.Encendido = PlayerPrefs.GetInt("sonido", 1) == 1;

            if (Application.isPlaying)
            {
                // An EventSystem is added only if none exists, so buttons and fields get input
                // without any scene setup.
                if (EventSystem.current == null)
                    new GameObject("Eventos", typeof(EventSystem), typeof(StandaloneInputModule))
                        .transform.SetParent(transform, false);
                // A camera is added only when none is tagged MainCamera. It supplies the dark
                // clear colour behind the overlay canvas and carries the AudioListener needed to
                // hear sound.
                if (Camera.main == null)
                {
                    var cam = new GameObject("Camara").AddComponent<Camera>();
                    cam.tag = "MainCamera";
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = Arte.Oscuro;
                    cam.gameObject.AddComponent<AudioListener>();
                    cam.transform.SetParent(transform, false);
                }
                // Frames are capped at 60 in play mode.
                Application.targetFrameRate = 60;
            }

            Menu();
        }

        /// <summary>
        /// Los números se leen del archivo. Si no está o no se lee, se
        /// calcula con la lista de conceptos: nunca juega sin ellos.
        /// </summary>
        static MedidorConCache CrearMedidor(Diccionario dic)
        {
            // v stays null when the file is missing or fails to load; the failure is only logged,
            // and play continues with the concept measurer alone.
            Vectores v = null;
            string camino = System.IO.Path.Combine(Application.streamingAssetsPath, "vectores.bin");
            if (System.IO.File.Exists(camino))
            {
                try { v = Vectores.Cargar(camino); }
                catch (Exception e) { Debug.LogWarning("No se pudieron leer los vectores: " + e.Message); }
            }
            // Every name in the vector file is added to the dictionary before the measurers are
            // built, so words known only to the vectors are accepted too.
            if (v != null)
                foreach (string extra in v.Nombres) dic.AgregarDePrueba(extra);

            var concepto = new MedidorConceptos(dic);
            ITabla rapida = concepto;
            // With vectors, MedidorVectores receives the concept measurer as well; in both cases
            // MedidorConCache wraps whichever ITabla was chosen.
            if (v != null) rapida = new MedidorVectores(dic, v, concepto);
            return new MedidorConCache(dic, rapida);
        }

        /// <summary>El valor que sigue a un parámetro de la línea de comandos, o null.</summary>
        internal static string Argumento(string nombre)
        {
            string[] a = Environment.GetCommandLineArgs();
            // Stops one short of the end so a[i + 1] always exists; a switch given as the very
            // last argument therefore returns null, as if absent. The first match wins.
            for (int i = 0; i < a.Length - 1; i++)
                if (a[i] == nombre) return a[i + 1];
            return null;
        }

        /// <summary>
        /// Per-screen registries keyed by widget name: Nueva clears them, and Tocar, Escribir,
        /// Activar, Leer and the popup code look widgets up here.
        /// </summary>
        readonly Dictionary<string, Button> botones = new Dictionary<string, Button>();
        readonly Dictionary<string, InputField> campos = new Dictionary<string, InputField>();

        /// <summary>
        /// porEnfocar is a focus request consumed by Update; porCursor keeps that field until it
        /// reports focus, so its caret can then be moved to the end.
        /// </summary>
        InputField porEnfocar;
        InputField porCursor;

        /// <summary>Dónde está el servidor de las salas.</summary>
        public string Servidor = "wss://palabras.example";
        /// <summary>
        /// The current screen's key handlers. Ventana saves them in enterDeAntes and escapeDeAntes,
        /// and CerrarVentana puts them back.
        /// </summary>
        Action alEnter;
        Action alEscape;
        Action enterDeAntes;
        Action escapeDeAntes;
        /// <summary>
        /// dibujada holds the Huella of the last drawn view and etapaDibujada its screen, round,
        /// turn and stage key; DibujarLinea uses them to skip redundant redraws and to decide
        /// whether typed text survives a redraw.
        /// </summary>
        string dibujada = "";
        string etapaDibujada = "";

        /// <summary>
        /// -1 means the nickname indices have not been loaded yet; LineaInicio loads or randomises
        /// them once.
        /// </summary>
        int apodoA = -1;
        int apodoB;
        /// <summary>
        /// The room code typed by hand, kept across rebuilds of the online entry screen.
        /// </summary>
        string codigoEscrito = "";

        /// <summary>
        /// The current connection. Conectar replaces it and CerrarLinea disposes it; Latir compares
        /// it with a local copy to notice when processing a message has replaced or closed it.
        /// </summary>
        Conexion cable;
        /// <summary>
        /// The last lobby message (kind 20). While it is set, DibujarLinea shows the lobby instead
        /// of any view.
        /// </summary>
        int[] sala;
        /// <summary>
        /// Counted down locally between views; each accepted view resets it to that view's Reloj.
        /// </summary>
        float relojLinea;
        /// <summary>
        /// Seconds since the last keep-alive sent by a guest (every 20 s) and since the last
        /// broadcast made by the host (every 3 s).
        /// </summary>
        float sinLatido;
        float sinDifundir;
        /// <summary>
        /// Marks that a lobby message or view arrived and the screen must be redrawn on a later
        /// Latir.
        /// </summary>
        bool porDibujar;
        /// <summary>
        /// Blocks a second answer within the same stage; DibujarLinea clears it when it sees a new
        /// stage key.
        /// </summary>
        bool yaMande;
        /// <summary>
        /// When true, received and requested messages are logged with the seconds since start-up.
        /// </summary>
        public bool Anotar;
        /// <summary>
        /// Message label of the current online screen; refusal reasons from the room are written
        /// here.
        /// </summary>
        Text avisoLinea;
        /// <summary>
        /// The creator's show or hide choice on the local creator screen; Tapar resets it to hidden
        /// at every handover.
        /// </summary>
        bool verPalabra;

        /// <summary>
        /// The eight saved player names are read from PlayerPrefs only on the first visit to
        /// TorneoInicio.
        /// </summary>
        bool nombresLeidos;
        /// <summary>
        /// Blocks a second request while the judge is still answering a hidden word or a clue on
        /// the local screens.
        /// </summary>
        bool pensando;

        /// <summary>
        /// Clock label of the current timed screen; PintarReloj does nothing while it is null.
        /// </summary>
        Text relojTexto;
        public IJuez Juez;
        public bool SinGuardar;
        /// <summary>
        /// One slot per possible player, eight being the largest count offered on the setup screen.
        /// </summary>
        readonly string[] nombres = new string[ReglasOficiales.MaximoJugadores];

        /// <summary>
        /// The hidden word being typed, kept through screen rebuilds until the stage changes or
        /// LISTO hands the computer to the next player.
        /// </summary>
        string ocultaEscrita = "";

        readonly List<Palabra> yaSalieron = new List<Palabra>();

        Transform zona;
        Sonidos sonidos;

        /// <summary>
        /// One random source for solo words, nicknames and new room codes.
        /// </summary>
        readonly System.Random azar = new System.Random();
        /// <summary>
        /// Defaults for the shared-computer setup: 6 players and 5 pieces; CambiarPiezas keeps
        /// pieces within 0 to 20.
        /// </summary>
        int jugadoresElegidos = 6;
        int piezasElegidas = ReglasOficiales.PiezasIniciales;

        // ---------------------------------------------------------- pantalla sola

        /// <summary>Si no es null, la sala se crea con este código.</summary>
        public string CodigoForzado;

        /// <summary>
        /// Whether Arriesgar was already open when last checked, so AvisarSiSeAbrio announces the
        /// 95 % unlock only once per game.
        /// </summary>
        bool estabaDesbloqueado;

        Dificultad dificultad;
        /// <summary>
        /// Widgets of the solo screen, created by PantallaJuego and updated by Refrescar and
        /// Mostrar; they refer to the latest solo screen only.
        /// </summary>
        InputField entrada;
        Text aviso;
        Text fichas;
        Text datos;
        Text ultimo;
        Image ultimoFondo;
        Transform monedas;
        RectTransform historial;
        Termometro termometro;

        /// <summary>La pantalla de jugar solo.</summary>
        void PantallaJuego(string mensaje)
        {
            var p = Nueva("juego");
            // Escape asks before leaving, since leaving loses the game in progress.
            alEscape = PreguntarSalir;

            Ui.Texto(p, 40, 25, 600, 70, "TERMOPALABRA", 48, Arte.Amarillo, TextAnchor.MiddleLeft, true);
            Ui.Texto(p, 650, 25, 700, 70, "Jugando solo", 30, Arte.Gris, TextAnchor.MiddleCenter, false);
            BotonSonido(p, 1380, 25);
            Boton(p, "menu", 1640, 25, 240, 70, "MENÚ", Arte.PanelClaro, PreguntarSalir, 30);

            // Mi mayor temperatura
            Ui.Panel(p, 40, 120, 380, 920, Arte.Panel);
            Ui.Texto(p, 40, 140, 380, 50, "TU MEJOR", 32, Arte.Gris, TextAnchor.MiddleCenter, true);
            termometro = Termometro.Crear(p, 80, 220, 1.0f, true);
            termometro.Poner(Partida.Mejor, true);

            // Palabra
            entrada = Campo(p, "palabra", 450, 120, 540, 92, "Escribe una palabra...");
            Boton(p, "probar", 1005, 120, 215, 92, "PROBAR", Arte.Azul, () => Jugar(false), 36);
            Boton(p, "arriesgar", 1235, 120, 215, 92, "¡ARRIESGAR!\n(es esta)", Arte.Rojo, () => Jugar(true), 28);
            // Enter always means PROBAR, never ARRIESGAR, so a risky guess always takes the
            // button.
            alEnter = () => Jugar(false);

            aviso = Ui.Texto(p, 450, 222, 1000, 70, mensaje, 30, Arte.Blanco, TextAnchor.MiddleCenter, false);

            // Última
            ultimoFondo = Ui.Panel(p, 450, 300, 1000, 90, Arte.PanelClaro);
            // The label is a child of its panel so both move together; Mostrar tints the panel by
            // score and darkens the text.
            ultimo = Ui.Texto(ultimoFondo.transform, 20, 0, 960, 90, "", 40, Arte.Blanco, TextAnchor.MiddleCenter, true);

            // Historial
            Ui.Panel(p, 450, 405, 1000, 635, Arte.Panel);
            Ui.Texto(p, 475, 415, 600, 45, "HISTORIAL  (de más caliente a más frío)", 26, Arte.Gris,
                TextAnchor.MiddleLeft, true);
            historial = Ui.Lista(p, 465, 470, 970, 555);

            // Fichas y pistas
            Ui.Panel(p, 1480, 120, 400, 920, Arte.Panel);
            Ui.Texto(p, 1480, 132, 400, 45, "FICHAS", 28, Arte.Gris, TextAnchor.MiddleCenter, true);
            fichas = Ui.Texto(p, 1480, 175, 400, 90, "", 80, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            monedas = Ui.Caja(p, "monedas", 1510, 268, 340, 110);

            Ui.Texto(p, 1480, 385, 400, 40, "PISTAS", 28, Arte.Gris, TextAnchor.MiddleCenter, true);

            // Each label shows its cost in parentheses; the same costs are the chip thresholds
            // Refrescar checks before enabling the button.
            BotonPista(p, "pista_letras", 430, "¿Cuántas letras?", Reglas.CostoLetras, () => Partida.PistaLetras());
            BotonPista(p, "pista_categoria", 505, "Categoría", Reglas.CostoCategoria,
                () => Partida.PistaCategoria());
            BotonPista(p, "pista_cercana", 580, "Palabra cercana", Reglas.CostoCercana, () => Partida.PistaCercana());
            BotonPista(p, "pista_inicial", 655, "Primera letra", Reglas.CostoPrimeraLetra,
                () => Partida.PistaPrimeraLetra());

            datos = Ui.Texto(p, 1505, 740, 350, 190, "", 28, Arte.Verde, TextAnchor.UpperLeft, true);

            Boton(p, "rendirse", 1505, 945, 350, 75, "RENDIRSE", Arte.PanelClaro, PreguntarRendirse, 28);

            // Taken before the first Refrescar, so a game that is already unlocked when the screen
            // opens does not announce the unlock.
            estabaDesbloqueado = Partida.Desbloqueado;
            Refrescar();
        }

        void BotonPista(Transform p, string nombre, float y, string texto, int costo, Func<Respuesta> pedir)
        {
            // Unlike Jugar, a hint always refreshes the screen even when refused, plays a coin
            // only when valid, shows any Registro it produced as the last word, and sends focus
            // back to the word field.
            Boton(p, nombre, 1505, y, 350, 65, texto + "  (" + costo + ")", Arte.Morado, () =>
            {
                var r = pedir();
                aviso.text = r.Mensaje;
                if (r.Valida) sonidos.Moneda(); else sonidos.Error();
                if (r.Registro != null) Mostrar(r.Registro);
                Refrescar();
                AvisarSiSeAbrio();
                porEnfocar = entrada;
            }, 27);
        }

        void Jugar(bool arriesgando)
        {
            // Ignored when there is no game or it has ended.
            if (Partida == null || Partida.Terminada) return;

            string p = entrada.text;
            var r = arriesgando ? Partida.Arriesgar(p) : Partida.Probar(p);

            aviso.text = r.Mensaje;
            porEnfocar = entrada;

            // A refused word keeps the typed text so the player can correct it; only an accepted
            // word clears the field.
            if (!r.Valida)
            {
                aviso.color = Arte.Amarillo;
                sonidos.Error();
                return;
            }

            aviso.color = Arte.Blanco;
            entrada.text = "";
            Mostrar(r.Registro);
            Refrescar();

            // Sound priority after an accepted word: an ended game plays through Final; a risk
            // that did not end it is a miss and plays the error; otherwise an unlock plays its
            // coin, and only without one is the score heard as a temperature on a 0–100 scale,
            // e.g. 8734 becomes about 87.
            if (Partida.Terminada) Final();
            else if (arriesgando) sonidos.Error();
            // Más frío o más caliente, se oye.
            else if (!AvisarSiSeAbrio()) sonidos.Temperatura(r.Registro.Puntaje / 100);
        }

        /// <summary>Llegó a 95 % y se abrió Arriesgar: se avisa una vez.</summary>
        bool AvisarSiSeAbrio()
        {
            // True only on the change from locked to unlocked in a running game; BotonPista also
            // calls it, so a hint can trigger the announcement too.
            if (estabaDesbloqueado || !Partida.Desbloqueado || Partida.Terminada) return false;

            estabaDesbloqueado = true;
            // Appends to the message the caller already set instead of replacing it.
            aviso.text += "\n¡LLEGASTE A 95 %! Ya puedes ARRIESGAR.";
            aviso.color = Arte.Verde;
            sonidos.Moneda();
            return true;
        }

        void Mostrar(Registro r)
        {
            // Shows the word in capitals, the score as Escala.Texto formats it and
            // Partida.Temperatura's label; the panel colour comes from Puntaje / 100f, so 9500
            // gives 95.
            ultimo.text = r.Palabra.Nombre.ToUpper() + "   " + Escala.Texto(r.Puntaje) + "   "
                          + Partida.Temperatura(r.Puntaje);
            ultimo.color = Arte.Oscuro;
            ultimoFondo.color = Arte.Calor(r.Puntaje / 100f);
        }

        void Refrescar()
        {
            termometro.Poner(Partida.Mejor, false);
            fichas.text = Partida.Fichas.ToString();

            // The coins are redrawn from scratch. Per row: up to 6 chips in one row, 7–10 five per
            // row, 11–16 eight, more than 16 nine. Each row is ancho × 38 − 6 wide and centred in
            // 340: for 10 chips a row is 184 wide starting at 78, so chip 7 (i = 6) lands at x
            // 116, y 36.
            Ui.Vaciar(monedas);
            int n = Partida.FichasIniciales;
            int ancho = n <= 6 ? n : n <= 10 ? 5 : n <= 16 ? 8 : 9;
            for (int i = 0; i < n; i++)
            {
                // Chips below the current count are gold and the rest faint, so spent chips show
                // as pale gaps.
                bool esta = i < Partida.Fichas;
                var color = esta ? Arte.Amarillo : new Color(1, 1, 1, 0.12f);
                Ui.Panel(monedas, (340 - (ancho * 38 - 6)) / 2f + (i % ancho) * 38, (i / ancho) * 36, 32, 32,
                    color, Arte.Circulo);
            }

            // Before any word the label shows a grey placeholder.
            if (Partida.Ultimo == null) { ultimo.text = "Aquí sale tu última palabra"; ultimo.color = Arte.Gris; }
            else Mostrar(Partida.Ultimo);

            PintarHistorial(historial, Partida.Historial, Partida.Ultimo);

            // Button states come straight from the game; the risk button is relabelled according
            // to Desbloqueado.
            Activar("probar", Partida.PuedeProbar);
            Activar("arriesgar", Partida.PuedeArriesgar);
            botones["arriesgar"].GetComponentInChildren<Text>().text =
                Partida.Desbloqueado ? "¡ARRIESGAR!\n(es esta)" : "BLOQUEADO\n(llega a 95 %)";
            Activar("rendirse", !Partida.Terminada);

            datos.text = string.Join("\n\n", Partida.Datos);

            // Each hint needs a running game, enough chips for its cost, and not having been given
            // already; the near-word hint has no already-given check here.
            bool activa = !Partida.Terminada;
            Activar("pista_letras", activa && !Partida.YaDioLetras && Partida.Fichas >= Reglas.CostoLetras);
            Activar("pista_categoria", activa && !Partida.YaDioCategoria && Partida.Fichas >= Reglas.CostoCategoria);
            Activar("pista_cercana", activa && Partida.Fichas >= Reglas.CostoCercana);
            Activar("pista_inicial",
                activa && !Partida.YaDioInicial && Partida.Fichas >= Reglas.CostoPrimeraLetra);
        }

        void Activar(string nombre, bool si)
        {
            Button b;
            // Unknown names are ignored, so callers can toggle buttons that the current screen may
            // not have.
            if (botones.TryGetValue(nombre, out b)) b.interactable = si;
        }

        /// <summary>Una tabla simple. Destaca una palabra.</summary>
        void PintarHistorial(RectTransform lista, List<Registro> registros, Registro destacado)
        {
            // Rows follow the caller's order, 66 units apart (58 high plus an 8 gap); the row that
            // is the same Registro as destacado is drawn brighter.
            Ui.Vaciar(lista);

            const float Alto = 66;
            float ancho = lista.sizeDelta.x;

            for (int i = 0; i < registros.Count; i++)
            {
                var r = registros[i];
                var fila = Ui.Panel(lista, 0, i * Alto, ancho, 58,
                    r == destacado ? new Color(1, 1, 1, 0.22f) : new Color(1, 1, 1, 0.07f)).transform;

                // Puesto y palabra
                Color color = Arte.Calor(r.Puntaje / 100f);
                // The bar takes whatever width is left after 660 units for rank, word, percentage
                // and mark; in a 970-wide list it is 310 wide.
                float barra = ancho - 660;
                Ui.Texto(fila, 12, 0, 60, 58, (i + 1) + ".", 26, Arte.Gris, TextAnchor.MiddleLeft, false);
                var nombre = Ui.Texto(fila, 70, 6, 270, 46, r.Palabra.Nombre, 34, Arte.Blanco, TextAnchor.MiddleLeft,
                    true);
                nombre.resizeTextForBestFit = true;
                nombre.resizeTextMinSize = 18;
                nombre.resizeTextMaxSize = 34;
                nombre.verticalOverflow = VerticalWrapMode.Truncate;

                // Porcentaje y barra, con el mismo color que el texto
                Ui.Panel(fila, 355, 16, barra, 26, new Color(0, 0, 0, 0.45f));
                // The fill is barra × Puntaje / 10000, so 10000 fills the bar; any positive score
                // gets at least 26 units to stay visible, e.g. 500 on a 310 bar gives 15.5, raised
                // to 26. A score of 0 draws no fill.
                if (r.Puntaje > 0)
                    Ui.Panel(fila, 355, 16, Mathf.Max(26, barra * r.Puntaje / 10000f), 26, color);
                Ui.Texto(fila, 360 + barra, 0, 160, 58, Escala.Texto(r.Puntaje), 32, color,
                    TextAnchor.MiddleRight, true);

                // Cómo salió
                string marca = r.Tipo == Tipo.Pista ? "PISTA" : r.Tipo == Tipo.Arriesgo ? "ARRIESGO" : "";
                if (r.Etapa > 0) marca = "ETAPA " + r.Etapa;
                if (r.Puntaje >= Escala.Umbral && r.Puntaje < Escala.Exacta) marca = marca == "" ? "95+" : marca + "\n95+";
                if (marca != "")
                    Ui.Texto(fila, 525 + barra, 0, 125, 58, marca, 21, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            }

            // The list grows to hold every row but never gets shorter than its parent, e.g. 12
            // rows need 12 × 66 = 792 units.
            lista.sizeDelta = new Vector2(ancho, Mathf.Max(((RectTransform)lista.parent).sizeDelta.y,
                registros.Count * Alto));
        }

        /// <summary>Una ventana sobre lo que hay. Apaga lo que estaba.</summary>
        Transform Ventana(float ancho, float alto)
        {
            // Every currently enabled button and field is disabled and remembered in apagados, so
            // CerrarVentana re-enables exactly those; widgets that were already disabled stay
            // disabled.
            apagados.Clear();
            foreach (var b in botones.Values) Apagar(b);
            foreach (var c in campos.Values) Apagar(c);
            porEnfocar = null;

            // Both handlers are saved but only Enter is cleared; Escape keeps its old action until
            // the caller sets its own, as Preguntar and Final do.
            enterDeAntes = alEnter;
            escapeDeAntes = alEscape;
            alEnter = null;

            // The dimming backdrop extends 1000 units past every edge so it covers the window
            // beyond the layout box, and it takes raycasts so clicks cannot reach the screen
            // below. The dialog adds 1000 back: a 900×380 window lands at 510, 350 of the layout.
            var fondo = Ui.Panel(zona, -1000, -1000, 1920 + 2000, 1080 + 2000, new Color(0, 0, 0, 0.72f));
            // This name is how CerrarVentana, Latir and Tictac find out that a popup is open.
            fondo.name = "ventana";
            fondo.raycastTarget = true;
            return Ui.Panel(fondo.transform, 1000 + (1920 - ancho) / 2f, 1000 + (1080 - alto) / 2f, ancho, alto,
                Arte.PanelClaro).transform;
        }

        void Apagar(Selectable s)
        {
            // Skips destroyed and already disabled widgets, so they are neither recorded nor
            // turned back on later.
            if (s == null || !s.interactable) return;
            s.interactable = false;
            apagados.Add(s);
        }

        void CerrarVentana()
        {
            var v = zona.Find("ventana");
            if (v != null) Ui.Borrar(v.gameObject);
            // The si and no buttons leave the registry with their popup, so Tocar cannot press
            // them afterwards.
            botones.Remove("si");
            botones.Remove("no");

            foreach (var s in apagados)
                if (s != null) s.interactable = true;
            apagados.Clear();

            alEnter = enterDeAntes;
            alEscape = escapeDeAntes;
            // Focus goes to the last field enumerated; on screens with a single field that is the
            // field.
            foreach (var c in campos.Values) porEnfocar = c;
        }

        void Preguntar(string pregunta, string si, Action hacer)
        {
            var v = Ventana(900, 380);
            Ui.Texto(v, 40, 40, 820, 170, pregunta, 46, Arte.Blanco, TextAnchor.MiddleCenter, true);
            // The si action belongs to the caller and does not close the popup; an action that
            // stays on the same screen must call CerrarVentana itself, as PreguntarRendirse does.
            Boton(v, "si", 80, 240, 350, 100, si, Arte.Rojo, hacer, 34);
            Boton(v, "no", 470, 240, 350, 100, "SEGUIR JUGANDO", Arte.Verde, CerrarVentana, 34);
            // Escape closes the question, matching the SEGUIR JUGANDO button.
            alEscape = CerrarVentana;
        }

        void PreguntarSalir()
        {
            // No question when nothing would be lost.
            if (Partida == null || Partida.Terminada) { Menu(); return; }
            Preguntar("¿Salir al menú?\nSe pierde esta partida.", "SALIR", Menu);
        }

        void PreguntarRendirse()
        {
            Preguntar("¿Te rindes?\nSe verá la palabra secreta.", "ME RINDO", () =>
            {
                // Order: end the game, close the question and restore the widgets, then open the
                // result window, which disables them again.
                Partida.Rendirse();
                CerrarVentana();
                Final();
            });
        }

        void Final()
        {
            bool adivinada = Partida.Adivinada;
            if (adivinada) sonidos.Ganar(); else sonidos.Perder();
            var v = Ventana(1000, 720);
            alEscape = Menu;

            // Confetti goes on the backdrop, in the same 1000-offset frame as the window, and the
            // window is then moved last so it draws above the confetti.
            if (adivinada) Ui.Caja(v.parent, "confeti", 1000, 1000, 1920, 1080)
                .gameObject.AddComponent<Confeti>().Armar();
            v.SetAsLastSibling();

            Ui.Texto(v, 0, 30, 1000, 90, adivinada ? "¡EXACTO!" : "¡CASI!", 70, adivinada ? Arte.Verde : Arte.Amarillo,
                TextAnchor.MiddleCenter, true);
            Ui.Texto(v, 0, 135, 1000, 50, "La palabra secreta era", 34, Arte.Gris, TextAnchor.MiddleCenter, false);
            Ui.Texto(v, 0, 190, 1000, 110, Partida.Secreta.Nombre.ToUpper(), 84, Arte.Blanco,
                TextAnchor.MiddleCenter, true);

            // El record se guarda solo
            int record = PlayerPrefs.GetInt("record", 0);
            // Equalling the record does not count as new. The record is written and saved at once
            // except in automated runs, while the new-record line appears either way.
            bool nuevo = Partida.Puntos > record;
            if (nuevo && !SinGuardar) { PlayerPrefs.SetInt("record", Partida.Puntos); PlayerPrefs.Save(); }

            // When there is no new record, the old one is shown only if one exists.
            string resumen = "Intentos: " + Partida.Intentos +
                             "     Fichas que sobraron: " + Partida.Fichas +
                             "\n\nPUNTOS: " + Partida.Puntos + (Partida.PorArriesgo ? "  (¡doble por arriesgar!)" : "") +
                             (nuevo ? "\n¡RÉCORD NUEVO!" : record > 0 ? "\nTu récord: " + record : "");
            Ui.Texto(v, 40, 320, 920, 220, resumen, 36, Arte.Blanco, TextAnchor.MiddleCenter, false);

            // Restarts at the remembered level; EmpezarSolo replaces the whole screen, window
            // included.
            Boton(v, "otra", 90, 580, 400, 100, "OTRA PALABRA", Arte.Naranja, () => EmpezarSolo(dificultad), 38);
            Boton(v, "salir_menu", 510, 580, 400, 100, "MENÚ", Arte.Morado, Menu, 38);
        }

        // --------------------------------------------------------- línea por red

        static Color ColorDe(Jugador j)
        {
            string[] colores = { "#EF476F", "#3A86FF", "#06D6A0", "#FFD166", "#A98BFF", "#FF8C42", "#FF8FD2", "#58E6F2" };
            // The colour index is Numero modulo the palette size, so numbers past the palette wrap
            // around: with eight colours, Numero 8 gets the same colour as Numero 0.
            return Arte.Hex(colores[j.Numero % colores.Length]);
        }

        /// <summary>Solo en quien creó la sala: es quien la lleva.</summary>
        public Anfitrion Anfitrion { get; private set; }
        /// <summary>Lo último que mandó la sala sobre la partida.</summary>
        public VistaPartida Vista { get; private set; }

        /// <summary>Código de sala, para mostrarlo a los demás.</summary>
        public string Codigo { get; set; }
        /// <summary>
        /// Player count from field 3 of the last lobby message.
        /// </summary>
        public int EnLaSala { get; private set; }

        /// <summary>Corta la conexión y olvida la sala.</summary>
        void CerrarLinea()
        {
            // Works with no open connection too. It also resets both draw keys, so the next room
            // starts drawing from scratch.
            if (cable != null) cable.Dispose();
            cable = null;
            Anfitrion = null;
            Vista = null;
            sala = null;
            porDibujar = false;
            dibujada = etapaDibujada = "";
        }

        /// <summary>Dibuja ya lo que quedó pendiente.</summary>
        public void DibujarAhora() { if (porDibujar) DibujarLinea(); }

        public void LineaInicio() => LineaInicio("");

        void LineaInicio(string aviso)
        {
            // Opening this screen always leaves any room first.
            CerrarLinea();
            // Nickname indices come from PlayerPrefs or, on first run, random picks; afterwards
            // they live in memory and only Ruleta stores them again.
            if (apodoA < 0)
            {
                apodoA = PlayerPrefs.GetInt("apodoA", azar.Next(Apodos.Primero.Length));
                apodoB = PlayerPrefs.GetInt("apodoB", azar.Next(Apodos.Segundo.Length));
            }
            var p = Nueva("linea");
            alEscape = Menu;

            Ui.Texto(p, 0, 30, 1920, 90, "JUGAR EN LÍNEA", 68, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 135, 1920, 50, "Arma tu nombre (aquí no se usan nombres reales)", 34, Arte.Blanco,
                TextAnchor.MiddleCenter, false);
            // Each wheel steps its index by ±1 and stores the value Apodos.Indice returns for its
            // list; the combined name is shown below.
            Ruleta(p, "a", 210, Apodos.Primero[Apodos.Indice(apodoA, Apodos.Primero)],
                paso => apodoA = Apodos.Indice(apodoA + paso, Apodos.Primero));
            Ruleta(p, "b", 1010, Apodos.Segundo[Apodos.Indice(apodoB, Apodos.Segundo)],
                paso => apodoB = Apodos.Indice(apodoB + paso, Apodos.Segundo));
            Ui.Texto(p, 0, 320, 1920, 70, Apodos.Nombre(apodoA, apodoB), 54, Arte.Verde, TextAnchor.MiddleCenter, true);

            Ui.Panel(p, 260, 420, 660, 390, Arte.Panel);
            Ui.Texto(p, 260, 440, 660, 60, "CREAR UNA SALA", 40, Arte.Naranja, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 300, 520, 580, 100, "Te sale un código. Pásaselo a tus amigos.", 32, Arte.Blanco,
                TextAnchor.MiddleCenter, false);
            // A CodigoForzado set from outside takes precedence over a random code from
            // Red.CodigoNuevo.
            Boton(p, "crear", 340, 660, 500, 110, "CREAR SALA", Arte.Naranja,
                () => Conectar(true, CodigoForzado ?? Red.CodigoNuevo(azar)), 44);

            Ui.Panel(p, 1000, 420, 660, 390, Arte.Panel);
            Ui.Texto(p, 1000, 440, 660, 60, "ENTRAR CON CÓDIGO", 40, Arte.Azul, TextAnchor.MiddleCenter, true);
            // Limited to 5 characters and refilled from codigoEscrito, so rebuilding this screen
            // after a nickname change or an error keeps the typed code.
            var campo = Campo(p, "codigo", 1080, 530, 500, 100, "Código (5)");
            campo.characterLimit = 5;
            campo.text = codigoEscrito;
            // The raw text is saved first, so an invalid code stays visible after the error
            // rebuild; when Red.LimpiarCodigo returns an empty string the screen is rebuilt with
            // the error instead of connecting.
            Action entrar = () =>
            {
                codigoEscrito = campo.text;
                string codigo = Red.LimpiarCodigo(campo.text);
                if (codigo == "")
                {
                    LineaInicio("El código tiene 5 letras o números.");
                    return;
                }
                Conectar(false, codigo);
            };
            Boton(p, "entrar", 1080, 660, 500, 110, "ENTRAR", Arte.Azul, entrar, 44);
            // Enter joins with the typed code; creating a room always takes the button.
            alEnter = entrar;

            Ui.Texto(p, 100, 830, 1720, 90, aviso, 34, Arte.Amarillo, TextAnchor.MiddleCenter, false);
            Boton(p, "menu", 760, 940, 400, 80, "VOLVER", Arte.PanelClaro, Menu, 32);
        }

        void Ruleta(Transform p, string cual, float x, string texto, Action<int> girar)
        {
            // The code field is read before the wheel turns, because the call to LineaInicio
            // rebuilds the screen; both indices are stored on every change and the message line is
            // cleared.
            Action<int> cambiar = paso =>
            {
                string aMano = Leer("codigo");
                girar(paso);
                if (!SinGuardar)
                { PlayerPrefs.SetInt("apodoA", apodoA); PlayerPrefs.SetInt("apodoB", apodoB); }
                codigoEscrito = aMano;
                LineaInicio("");
            };
            Boton(p, cual + "_menos", x, 210, 110, 90, "<", Arte.PanelClaro, () => cambiar(-1), 48);
            Ui.Panel(p, x + 125, 210, 450, 90, Arte.Panel);
            Ui.Texto(p, x + 125, 210, 450, 90, texto, 44, Arte.Blanco, TextAnchor.MiddleCenter, true);
            Boton(p, cual + "_mas", x + 590, 210, 110, 90, ">", Arte.PanelClaro, () => cambiar(1), 48);
        }

        void Conectar(bool crear, string codigo)
        {
            // The address is the server string without trailing slashes, then /sala/, the code and
            // a rol parameter of crear or entrar.
            CerrarLinea();
            Codigo = codigo;
            cable = new Conexion(Servidor.TrimEnd('/') + "/sala/" + codigo + "?rol=" + (crear ? "crear" : "entrar"));
            if (crear)
            {
                // The creator runs the Anfitrion locally. Messages for player 0, this App, go
                // straight to Procesar without the network; any other recipient number is prefixed
                // and sent through the connection captured as este, so a later replacement of
                // cable does not redirect them. E.g. m = {10, …} for player 3 goes out as {3, 10,
                // …}.
                var este = cable;
                Anfitrion = new Anfitrion(Diccionario, Medidor, apodoA, apodoB, (para, m) =>
                {
                    if (para == 0)
                    {
                        Procesar(m);
                        return;
                    }
                    var paquete = new int[m.Length + 1];
                    paquete[0] = para;
                    m.CopyTo(paquete, 1);
                    este.Enviar(paquete);
                }, Juez);
            }

            // The waiting screen; Escape and CANCELAR both return to LineaInicio, which closes the
            // connection.
            var p = Nueva("conectando");
            alEscape = () => LineaInicio("");
            Ui.Texto(p, 0, 400, 1920, 120, "Conectando...", 72, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Boton(p, "cancelar", 760, 700, 400, 90, "CANCELAR", Arte.PanelClaro, () => LineaInicio(""), 34);
        }

        void Latir(float segundos)
        {
            // Drains every queued message each frame, stopping as soon as processing replaces or
            // closes cable, so messages from an old connection are never applied to the screen
            // that follows.
            if (cable == null) return;
            var esta = cable;
            int[] llegado;
            while (cable == esta && esta.Llegaron.TryDequeue(out llegado)) Procesar(llegado);
            if (cable != esta) return;

            // A cut connection returns to the entry screen, with a message that depends on whether
            // it ever got past connecting.
            if (esta.Cortada)
            {
                LineaInicio(Pantalla == "conectando" ? "No se pudo conectar. Revisa tu internet." : "Se perdió la conexión.");
                return;
            }
            // Nothing is sent or timed until the connection is open.
            if (!esta.Abierta) return;

            // Host: while the screen is still the connecting one it broadcasts every frame;
            // afterwards it broadcasts every 3 s. The room clock advances with Pasar every frame
            // either way.
            if (Anfitrion != null)
            {
                if (Pantalla == "conectando") Anfitrion.Difundir();
                Anfitrion.Pasar(segundos);
                sinDifundir += segundos;
                if (sinDifundir >= 3f)
                {
                    sinDifundir = 0;
                    Anfitrion.Difundir();
                }
            }
            else
            {
                // Guest: a single-value message {0} every 20 s keeps the connection alive.
                sinLatido += segundos;
                if (sinLatido >= 20f)
                {
                    sinLatido = 0;
                    esta.Enviar(new int[1]);
                }
            }

            // A redraw waits while a popup is open, so a confirmation window is not wiped by an
            // incoming view; it happens on the first frame after the popup closes.
            if (porDibujar && zona.Find("ventana") == null) DibujarLinea();

            // The countdown runs only in the two timed phases. On the guessing screen, with 1.5 s
            // or less left and an answer field present, whatever is typed is sent with seAcabo
            // true; yaMande in MandarRespuesta stops repeats on later frames.
            if (Vista != null && relojLinea > 0
                && (Vista.Fase == Fase.Pistas || Vista.Fase == Fase.Adivinanza))
            {
                relojLinea = Mathf.Max(0, relojLinea - segundos);
                PintarReloj(relojLinea);
                if (Vista.Fase == Fase.Adivinanza && relojLinea <= 1.5f && Pantalla == "l_adivina"
                    && campos.ContainsKey("respuesta1"))
                    MandarRespuesta(true);
            }
        }

        public void Procesar(int[] m)
        {
            // Empty messages are ignored; m[0] is the message kind and the rest its data.
            if (m == null || m.Length == 0) return;
            if (Anotar)
                Debug.Log("LLEGA " + Time.realtimeSinceStartup.ToString("0.0") + " " + (m[0] == Red.Vista
                    ? "vista fase " + m[1] + " etapa " + m[4]
                    : string.Join(",", Array.ConvertAll(m, x => x.ToString()))));

            // On the host, every kind except the lobby (20), the view (10) and the room status
            // kinds 11, 903 and 904 is a request from a guest and goes to Anfitrion.Recibir.
            if (Anfitrion != null && m[0] != Red.Sala && m[0] != Red.Vista && m[0] != Red.Aviso && m[0] != Red.Rechazado && m[0] != Red.SeFueElAnfitrion)
            {
                Anfitrion.Recibir(m);
                return;
            }

            switch (m[0])
            {
                // In reply to 902 the client sends kind 1 with Red.Version of its dictionary and
                // its two nickname indices.
                case Red.Bienvenido:
                    cable.Enviar(new[] { Red.Hola, Red.Version(Diccionario), apodoA, apodoB });
                    return;
                // 11 and 903 carry a reason in m[1], 0 if absent. Reasons below 10 return to the
                // entry screen with Motivo's text, e.g. 2 for a full room; 10 and above are shown
                // on the current screen and re-enable the buttons that were disabled while
                // waiting.
                case Red.Aviso:
                case Red.Rechazado:
                    int motivo = m.Length > 1 ? m[1] : 0;
                    if (motivo < 10)
                    {
                        LineaInicio(Motivo(motivo));
                        return;
                    }
                    if (avisoLinea != null) avisoLinea.text = Motivos.Texto(motivo);
                    Activar("dar_pista", true);
                    Activar("confirmar", true);
                    sonidos.Error();
                    return;
                case Red.SeFueElAnfitrion:
                    LineaInicio("Quien creó la sala se fue. La partida terminó.");
                    return;
                // A lobby message needs at least four values: kind, this client's index, pieces
                // and player count, followed by two nickname indices per player.
                case Red.Sala:
                    if (m.Length < 4) return;
                    sala = m;
                    EnLaSala = m[3];
                    porDibujar = true;
                    return;
                // A view that VistaPartida.Leer cannot read is dropped; an accepted one replaces
                // the lobby and resets the local countdown.
                case Red.Vista:
                    var vista = VistaPartida.Leer(m);
                    if (vista != null)
                    {
                        Vista = vista;
                        relojLinea = vista.Reloj;
                        sala = null;
                        porDibujar = true;
                    }
                    return;
            }
        }

        static string Motivo(int cual)
        {
            // Covers reasons 1 to 5; any other reason below 10, including 0, gives the generic
            // text.
            if (cual == Red.NoExiste) return "No hay ninguna sala con ese código.";
            if (cual == Red.Llena) return "La sala está llena (máximo 8).";
            if (cual == Red.CodigoOcupado) return "Ese código ya se usa. Crea otra sala.";
            if (cual == Red.OtraVersion) return "Tienen versiones distintas del juego. Descárguenlo otra vez.";
            if (cual == Red.YaEmpezo) return "Esa partida ya empezó.";
            return "No se pudo entrar.";
        }

        void Pedir(int que, params int[] datos)
        {
            // The host sends its own requests straight to Anfitrion.Pedido as player 0 instead of
            // over the network; a guest prefixes the kind and sends, or does nothing without a
            // connection. E.g. Pedir(4) from a guest sends {4}.
            if (Anotar)
                Debug.Log("PIDO " + Time.realtimeSinceStartup.ToString("0.0") + " " + que + " cable "
                    + (cable != null && cable.Abierta));
            if (Anfitrion != null)
            {
                Anfitrion.Pedido(0, que, datos, 0);
                return;
            }
            if (cable == null) return;
            var paquete = new int[datos.Length + 1];
            paquete[0] = que;
            datos.CopyTo(paquete, 1);
            cable.Enviar(paquete);
        }

        void PreguntarSalirSala()
        {
            // Either way SALIR goes to Menu, whose CerrarLinea drops the Anfitrion and the
            // connection.
            Preguntar(Anfitrion != null
                ? "¿Cerrar la sala?\nSe acaba la partida de todos."
                : "¿Salir de la sala?\nNo podrás volver a esta partida.", "SALIR", Menu);
        }

        void DibujarLinea()
        {
            // The pending flag is cleared first; the lobby takes priority over any view.
            porDibujar = false;
            if (sala != null) { DibujarSala(); return; }
            var v = Vista;
            if (v == null) return;

            // Each phase maps to a screen tag; any phase not listed falls through to l_final.
            string pantalla =
                v.Fase == Fase.Sobres ? "l_sobre" :
                v.Fase == Fase.Pistas ? "l_pistas" :
                v.Fase == Fase.PistasCerradas ? "l_cierre" :
                v.Fase == Fase.Adivinanza ? "l_adivina" :
                v.Fase == Fase.Resultado ? "l_resultado" : "l_final";

            // Skips the rebuild when the same view fingerprint is already on the same screen, so
            // the host's 3-second rebroadcasts do not reset the page.
            if (v.Huella == dibujada && Pantalla == pantalla) return;

            // Lo que se tecleó a mano (una pista o una respuesta) no se pierde
            // cuando llega una vista cualquiera. Si empieza el turno o la etapa
            // sí se limpia.
            string etapa = pantalla + v.Ronda + "." + v.Turno + "." + v.Etapa;
            // Typed text is kept only when screen, round, turn and stage match the last drawing;
            // otherwise the stage is new, so the sent flag and the hidden word typed so far are
            // reset. E.g. round 1, turn 2, stage 1 on the guessing screen gives the key
            // l_adivina1.2.1.
            var aMano = new Dictionary<string, string>();
            if (etapa == etapaDibujada)
            {
                foreach (var par in campos)
                    if (par.Value != null) aMano[par.Key] = par.Value.text;
            }
            else { yaMande = false; ocultaEscrita = ""; }
            etapaDibujada = etapa;

            dibujada = v.Huella;
            var p = Nueva(pantalla);
            alEscape = PreguntarSalirSala;

            if (v.Fase == Fase.Sobres) LineaSobre(p);
            else if (v.Fase == Fase.Pistas) LineaPistas(p);
            else if (v.Fase == Fase.PistasCerradas) LineaCierre(p);
            else if (v.Fase == Fase.Adivinanza) LineaAdivina(p);
            else if (v.Fase == Fase.Resultado) LineaResultado(p);
            else LineaFinal(p);

            // Typed text goes back into fields with the same names on the new screen; fields that
            // no longer exist are skipped.
            foreach (var par in aMano) if (campos.ContainsKey(par.Key)) campos[par.Key].text = par.Value;
        }

        /// <summary>
        /// Wraps a player number in a throwaway Jugador to reuse ColorDe.
        /// </summary>
        Color ColorNumero(int n) => ColorDe(new Jugador { Numero = n });
        string NombreLinea(int n)
        {
            // Marks this client's own entry and players who have left.
            return Vista.Jugadores[n].Nombre + (n == Vista.Yo ? " (tú)" : "")
                + (Vista.Jugadores[n].Ausente ? " (se fue)" : "");
        }

        void DibujarSala()
        {
            // Clearing both draw keys makes the first view after the lobby always draw, with empty
            // fields.
            dibujada = etapaDibujada = "";
            var p = Nueva("l_sala");
            alEscape = PreguntarSalirSala;

            int me = sala[1], piezas = sala[2], son = sala[3];

            // El código, en grande y para leerse de lejos.
            Ui.Texto(p, 0, 30, 1920, 60, "CÓDIGO DE LA SALA", 40, Arte.Gris, TextAnchor.MiddleCenter, true);
            // The code is spaced out letter by letter so it can be read from a distance, e.g.
            // AB12C shows as A B 1 2 C.
            Ui.Texto(p, 0, 90, 1920, 150, string.Join(" ", Array.ConvertAll(Codigo.ToCharArray(), c => c.ToString())),
                130, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Boton(p, "copiar", 810, 250, 300, 65, "COPIAR CÓDIGO", Arte.PanelClaro,
                () => GUIUtility.systemCopyBuffer = Codigo, 26);

            // Two players per row, 620 apart across and 85 down, stopping early if the message is
            // shorter than its count says; player i = 4 lands at x 360, y 515.
            for (int i = 0; i < son && 5 + i * 2 < sala.Length; i++)
            {
                float x = 360 + (i % 2) * 620, y = 345 + (i / 2) * 85;
                Ui.Panel(p, x, y, 580, 72, Arte.Panel);
                Ui.Texto(p, x, y, 580, 72, Apodos.Nombre(sala[4 + i * 2], sala[5 + i * 2])
                    + (i == me ? " (tú)" : ""), 38, ColorNumero(i), TextAnchor.MiddleCenter, true);
            }

            // Only the host can change pieces and start. The buttons call Anfitrion directly, and
            // the piece count shown comes from the lobby message, so it updates when the next one
            // arrives.
            if (Anfitrion != null)
            {
                Ui.Texto(p, 400, 720, 560, 80, "Piezas con las que empieza cada uno", 30, Arte.Blanco,
                    TextAnchor.MiddleRight, false);
                Boton(p, "menos", 1000, 722, 90, 76, "−", Arte.PanelClaro,
                    () => Anfitrion.CambiarPiezas(Anfitrion.Piezas - 1), 48);
                Ui.Texto(p, 1095, 720, 130, 80, piezas.ToString(), 54, Arte.Amarillo, TextAnchor.MiddleCenter, true);
                Boton(p, "mas", 1230, 722, 90, 76, "+", Arte.PanelClaro,
                    () => Anfitrion.CambiarPiezas(Anfitrion.Piezas + 1), 48);
                // Always shown, but enabled only when Anfitrion.PuedeEmpezar; below 3 players the
                // label asks for more.
                Boton(p, "empezar", 660, 835, 600, 110, son >= ReglasOficiales.MinimoJugadores ? "SORTEAR Y EMPEZAR" : "Faltan jugadores (mínimo 3)",
                    Arte.Verde, () => Anfitrion.Empezar(0), 42).interactable = Anfitrion.PuedeEmpezar;
            }
            else
            {
                Ui.Texto(p, 0, 790, 1920, 80, "Esperando a que quien creó la sala empiece...  (Piezas: " + piezas + ")",
                    38, Arte.Blanco, TextAnchor.MiddleCenter, false);
            }
            Boton(p, "menu", 760, 970, 400, 70, "SALIR", Arte.PanelClaro, PreguntarSalirSala, 30);
        }

        /// <summary>Datos de la sala y título, arriba de todas las etapas.</summary>
        void Cabecera(Transform p, string titulo, Color color)
        {
            var v = Vista;
            // Turno is zero-based, hence +1; the stage is shown as at least 1, so stage 0 reads as
            // Etapa 1.
            Ui.Texto(p, 60, 20, 1500, 50, "SALA " + Codigo + "  ·  RONDA " + v.Ronda + " de 2"
                + (v.Ronda == 2 ? " (puntos DOBLES)" : "") + "  ·  Palabra " + (v.Turno + 1)
                + " de " + v.Orden.Count + "  ·  Etapa " + Mathf.Max(1, v.Etapa) + " de 3", 28, Arte.Gris,
                TextAnchor.MiddleLeft, false);
            Ui.Texto(p, 60, 65, 1500, 70, titulo, 46, color, TextAnchor.MiddleLeft, true);
            Boton(p, "menu", 1640, 40, 240, 70, "SALIR", Arte.PanelClaro, PreguntarSalirSala, 30);
        }

        void LineaSobre(Transform p)
        {
            var v = Vista;
            var mia = v.Jugadores[v.Yo];
            // Once this player's word is stored, only a waiting count is shown, counting every
            // player whose Eligio is set.
            if (mia.Eligio)
            {
                Boton(p, "menu", 1640, 40, 240, 70, "SALIR", Arte.PanelClaro, PreguntarSalirSala, 30);
                int listos = v.Jugadores.FindAll(j => j.Eligio).Count;
                Ui.Texto(p, 0, 420, 1920, 90, "¡Palabra guardada!", 60, Arte.Verde, TextAnchor.MiddleCenter, true);
                Ui.Texto(p, 0, 540, 1920, 70, "Esperando a los demás: " + listos + " de " + v.Jugadores.Count,
                    40, Arte.Blanco, TextAnchor.MiddleCenter, false);
                return;
            }

            // Ideas come from this player's envelope, and v.Usadas is passed to Crupier as the
            // per-idea used flags.
            var ideas = new List<string>();
            foreach (var palabra in v.Sobre) ideas.Add(palabra.Nombre);

            // The word is kept in ocultaEscrita so redraws keep it. When Texto.UnaPalabra yields
            // an empty string reason 18 is shown locally; otherwise the button is disabled and
            // request 2 is sent, and a refusal re-enables it through Procesar.
            Action confirmar = () =>
            {
                ocultaEscrita = Leer("oculta");
                string limpia = Texto.UnaPalabra(ocultaEscrita);
                if (limpia == "")
                {
                    avisoLinea.text = Motivos.Texto(Motivos.Formato);
                    sonidos.Error();
                    return;
                }
                avisoLinea.text = "Revisando tu palabra...";
                Activar("confirmar", false);
                Pedir(Red.ElegirPalabra, Red.ConPalabras(limpia));
            };
            avisoLinea = Crupier(p, v.Jugadores[v.Yo].Nombre, ColorNumero(v.Yo), v.Ronda, ideas, v.Usadas, confirmar);
            alEnter = confirmar;
        }

        void LineaPistas(Transform p)
        {
            var v = Vista;
            bool soyYo = v.Creador == v.Yo;
            Cabecera(p, soyYo ? "ERES EL CREADOR" : "CREA: " + NombreLinea(v.Creador), ColorNumero(v.Creador));

            Ui.Panel(p, 60, 150, 820, 890, Arte.Panel);
            // Rebinds relojTexto to this screen's clock, so Latir's countdown updates it.
            relojTexto = Ui.Texto(p, 60, 165, 820, 100, Reloj(relojLinea), 84, Arte.Blanco, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 60, 265, 820, 50, "Pistas usadas: " + v.Intentos + " de 10",
                34, Arte.Amarillo, TextAnchor.MiddleCenter, true);

            // Only the creator, and only when the view carries the secret, gets the clue input;
            // everyone else sees the explanation instead.
            if (soyYo && v.Secreta != null)
            {
                Ui.Texto(p, 60, 345, 820, 80, "Tu palabra: " + v.Secreta.Nombre.ToUpper(), 50,
                    Arte.Verde, TextAnchor.MiddleCenter, true);
                Ui.Texto(p, 90, 470, 760, 100, "Escribe un SUSTANTIVO. Si llega a 95.00 % o más, se cierran las pistas.",
                    32, Arte.Gris, TextAnchor.MiddleCenter, false);
                var campo = Campo(p, "pista", 160, 620, 620, 105, "Tu pista...");
                var mensaje = Ui.Texto(p, 90, 745, 760, 110, "", 30, Arte.Amarillo, TextAnchor.MiddleCenter, false);
                avisoLinea = mensaje;
                Action mandar = () =>
                {
                    // A clue is first checked locally with Torneo.PrevisarPista against the clues
                    // so far and the secret; only a result of 0 is sent as request 3, which
                    // disables DAR PISTA until a refusal or the next view. The field is emptied
                    // right after sending.
                    int motivoPrevio = Termo.Torneo.PrevisarPista(Vista.Pistas, Vista.Secreta, campo.text);
                    porEnfocar = campo;
                    if (motivoPrevio != 0)
                    {
                        mensaje.text = Motivos.Texto(motivoPrevio);
                        sonidos.Error();
                        return;
                    }
                    mensaje.text = "La IA está pensando...";
                    Activar("dar_pista", false);
                    Pedir(Red.Pista, Red.ConPalabras(Texto.UnaPalabra(campo.text)));
                    campo.text = "";
                };
                Boton(p, "dar_pista", 260, 885, 420, 120, "DAR PISTA", Arte.Verde, mandar, 44);
                alEnter = mandar;
            }
            else
            {
                Ui.Texto(p, 100, 450, 740, 300,
                    "Mira las pistas y ve pensando cuál es la palabra.\n\n" +
                    "Cuando se cierren, tendrás 5 minutos para escribirla en secreto.",
                    38, Arte.Blanco, TextAnchor.MiddleCenter, false);
            }

            Ui.Panel(p, 910, 150, 970, 890, Arte.Panel);
            Ui.Texto(p, 940, 165, 700, 50, "PISTAS DE ESTA PALABRA", 30, Arte.Gris, TextAnchor.MiddleLeft, true);
            // The highlighted row is the clue whose Numero equals the number of clues, the latest
            // one; the list itself keeps the view's order.
            PintarHistorial(Ui.Lista(p, 925, 230, 940, 790), v.Pistas,
                v.Pistas.Count > 0 ? v.Pistas.Find(r => r.Numero == v.Pistas.Count) : null);
        }

        void LineaCierre(Transform p)
        {
            var v = Vista;
            // A clue reaching 95 takes priority over the time running out.
            Cabecera(p, v.Cruzo ? "¡UNA PISTA LLEGÓ A 95!" : v.SeAcaboElTiempo ? "SE ACABÓ EL TIEMPO" : "SE CERRARON LAS PISTAS",
                v.Cruzo ? Arte.Verde : Arte.Amarillo);
            // The first clue in the list is labelled the highest, so this screen relies on the
            // view sending its clues best first.
            var mejor = v.Pistas.Count > 0 ? v.Pistas[0] : null;
            Ui.Texto(p, 0, 170, 1920, 70, mejor == null ? "No hubo ninguna pista."
                : "Pista más alta: " + mejor.Palabra.Nombre.ToUpper() + "  " + Escala.Texto(mejor.Puntaje),
                46, mejor == null ? Arte.Gris : Arte.Calor(mejor.Puntaje / 100f), TextAnchor.MiddleCenter, true);
            Ui.Panel(p, 475, 270, 970, 640, Arte.Panel);
            PintarHistorial(Ui.Lista(p, 490, 285, 940, 610), v.Pistas, mejor);
            Ui.Texto(p, 0, 940, 1920, 70, "La adivinanza empieza en unos segundos...", 38, Arte.Blanco,
                TextAnchor.MiddleCenter, false);
        }

        void LineaAdivina(Transform p)
        {
            var v = Vista;
            var me = v.Jugadores[v.Yo];
            bool soyCreador = v.Creador == v.Yo;
            Cabecera(p, soyCreador ? "TUS RIVALES ESTÁN ADIVINANDO" : "ADIVINA · " + me.Nombre, ColorNumero(v.Yo));

            Ui.Panel(p, 60, 150, 970, 890, Arte.Panel);
            Ui.Texto(p, 90, 165, 700, 50, "PISTAS", 30, Arte.Gris, TextAnchor.MiddleLeft, true);
            PintarHistorial(Ui.Lista(p, 75, 230, 940, 790), v.Pistas,
                v.Pistas.Count > 0 ? v.Pistas[0] : null);

            Ui.Panel(p, 1060, 150, 820, 890, Arte.Panel);
            relojTexto = Ui.Texto(p, 1060, 165, 820, 100, Reloj(relojLinea), 84, Arte.Blanco, TextAnchor.MiddleCenter, true);
            // Guessers still to answer: every player but the creator who has not delivered.
            int faltan = 0;
            for (int i = 0; i < v.Jugadores.Count; i++) if (i != v.Creador && !v.Jugadores[i].Entrego) faltan++;

            // The creator and players who already answered get a status instead of inputs; the
            // creator also sees the secret when the view includes it.
            if (soyCreador || me.Entrego)
            {
                if (soyCreador && v.Secreta != null)
                    Ui.Texto(p, 1060, 340, 820, 80, "Tu palabra: " + v.Secreta.Nombre.ToUpper(), 46, Arte.Verde,
                        TextAnchor.MiddleCenter, true);
                else Ui.Texto(p, 1060, 340, 820, 80, "¡Respuesta guardada!", 54, Arte.Verde, TextAnchor.MiddleCenter, true);
                Ui.Texto(p, 1060, 480, 820, 80, "Faltan por contestar: " + faltan, 40, Arte.Blanco,
                    TextAnchor.MiddleCenter, false);
                return;
            }

            Ui.Texto(p, 1090, 270, 760, 50, "¿Cuál es la palabra oculta?", 36, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Campo(p, "respuesta1", 1160, 340, 620, 105, "Tu respuesta...");
            // The second field appears only after buying; otherwise the buy button sends request
            // 4, and the new field arrives with the next view. The coin sound plays before the
            // request, whatever the outcome.
            if (v.TieneSegunda) Campo(p, "respuesta2", 1160, 465, 620, 105, "Tu segunda respuesta...");
            else Boton(p, "comprar", 1210, 475, 520, 90,
                v.YaCompre ? "Ya compraste tu extra\npara esta palabra" : "2ª RESPUESTA (cuesta 1 Pieza)",
                Arte.Morado, () => { sonidos.Moneda(); Pedir(Red.Comprar); }, 28).interactable = v.PuedeComprar;
            // Focus always goes to the first answer, overriding the request made by the second
            // field.
            porEnfocar = campos["respuesta1"];

            Ui.Texto(p, 1090, 590, 760, 50, "Tienes " + me.Piezas + " Piezas", 34, Arte.Blanco, TextAnchor.MiddleCenter, true);
            var mensaje = Ui.Texto(p, 1090, 840, 760, 120, "", 30, Arte.Amarillo, TextAnchor.MiddleCenter, false);
            avisoLinea = mensaje;

            Action enviar = () => MandarRespuesta(false);
            Boton(p, "enviar", 1210, 700, 520, 130, "GUARDAR EN SECRETO", Arte.Verde, enviar, 40);
            // Passing sends request 5 with two null words and sets yaMande, so the automatic send
            // near the deadline does not follow it.
            Boton(p, "paso", 1310, 960, 320, 65, "NO SÉ (paso)", Arte.PanelClaro, () =>
            {
                yaMande = true;
                Pedir(Red.Responder, Red.ConPalabras(new string[2]));
            }, 28);
            alEnter = () => MandarRespuesta(false);
        }

        /// <summary>Primera y, si se compró, segunda. Vacías o en blanco = pasa.</summary>
        void MandarRespuesta(bool seAcabo)
        {
            // Reads both fields; a missing second field reads as empty. Blank fields are skipped,
            // and one that Texto.UnaPalabra reduces to nothing is an error (reason 18) unless time
            // ran out, when it is dropped. Without a valid word nothing is sent except at the
            // deadline, where an empty answer goes out as a pass. E.g. gato and a blank send
            // {gato, null}.
            if (yaMande) return;
            var palabras = new string[2];
            int puso = 0;
            for (int i = 0; i < palabras.Length; i++)
            {
                string en = Leer("respuesta" + (i + 1)).Trim();
                if (en.Length == 0) continue;
                string limpia = Texto.UnaPalabra(en);
                if (limpia != "")
                {
                    palabras[i] = limpia;
                    puso++;
                }
                else if (!seAcabo)
                {
                    if (avisoLinea != null) avisoLinea.text = Motivos.Texto(Motivos.Formato);
                    sonidos.Error();
                    return;
                }
            }
            if (puso == 0 && !seAcabo) { sonidos.Error(); return; }
            yaMande = true;
            Pedir(Red.Responder, Red.ConPalabras(palabras[0], palabras[1]));
        }

        void LineaResultado(Transform p)
        {
            var v = Vista;
            // The sound plays whenever this screen is rebuilt, which DibujarLinea limits to views
            // with a new fingerprint.
            if (v.Adivinada) sonidos.Ganar(); else sonidos.Perder();

            Cabecera(p, v.Adivinada ? "¡LA ADIVINARON!" : "¡NADIE LA ADIVINÓ!",
                v.Adivinada ? Arte.Verde : Arte.Amarillo);

            // The secret is shown only at the end of a turn and only if the view carries it;
            // mid-turn the next stage is announced instead.
            Ui.Texto(p, 0, 160, 1920, 70, v.TurnoTerminado && v.Secreta != null
                ? "La palabra era: " + v.Secreta.Nombre.ToUpper()
                : v.TurnoTerminado ? "" : "La palabra sigue oculta: viene la etapa " + (v.Etapa + 1),
                44, Arte.Blanco, TextAnchor.MiddleCenter, true);

            var filas = new List<Fila>();
            foreach (var e in v.Entregas)
            {
                var escritas = new List<string>();
                // A null word shows as a dash.
                foreach (var escrita in e.Palabras) escritas.Add(escrita ?? "—");
                filas.Add(new Fila
                {
                    Nombre = NombreLinea(e.Jugador),
                    Color = ColorNumero(e.Jugador), Acerto = e.Acerto,
                    Escrito = string.Join("   /   ", escritas)
                });
            }
            // Correct answers show +2 in round 2 and +1 otherwise.
            DibujarRespuestas(p, filas, v.Ronda == 2 ? 2 : 1);

            if (!v.Adivinada)
                Ui.Texto(p, 80, 905, 1110, 60,
                    "El creador " + v.Jugadores[v.Creador].Nombre + " gana " + v.PuntosDelCreador +
                    " por protegerla.", 36, ColorNumero(v.Creador), TextAnchor.MiddleCenter, true);

            var marcador = new List<Fila>();
            for (int i = 0; i < v.Jugadores.Count; i++)
                marcador.Add(new Fila
                {
                    Nombre = NombreLinea(i),
                    Color = ColorNumero(i), Puntos = v.Jugadores[i].Puntos, Piezas = v.Jugadores[i].Piezas
                });
            // Highest points first.
            marcador.Sort((a, b) => b.Puntos.CompareTo(a.Puntos));
            DibujarMarcador(p, marcador);

            // Only the host advances; guests wait for the next view.
            if (Anfitrion != null) Boton(p, "seguir", 660, 975, 600, 90, "SEGUIR", Arte.Verde,
                () => Anfitrion.Siguiente(), 40);
            else Ui.Texto(p, 0, 975, 1920, 80, "Esperando a que quien creó la sala siga...", 34, Arte.Gris,
                TextAnchor.MiddleCenter, false);
        }

        void LineaFinal(Transform p)
        {
            var v = Vista;
            sonidos.Ganar();
            Ui.Caja(p, "confeti", 0, 0, 1920, 1080).gameObject.AddComponent<Confeti>().Armar();

            var filas = new List<Fila>();
            // Rows follow v.Clasificacion, the final order of player numbers, each with its Lugar.
            foreach (int n in v.Clasificacion)
            {
                var j = v.Jugadores[n];
                filas.Add(new Fila
                {
                    Nombre = NombreLinea(n), Color = ColorNumero(n),
                    Puntos = j.Puntos, Piezas = j.Piezas, Lugar = j.Lugar
                });
            }
            DibujarClasificacion(p, filas, v.HuboEmpate);
            Boton(p, "salir_menu", 745, 940, 430, 100, "MENÚ", Arte.Morado, Menu, 38);
            alEscape = Menu;
        }

        // ------------------------------------------------------------- la partida

        public Torneo Torneo { get; private set; }

        public void Tictac(float segundos)
        {
            // Runs only for a local Torneo with no popup open, and only on the timed screen of the
            // current phase: the creator screen during clues or the guesser screen during
            // guessing. Handover screens therefore stop the clock.
            if (Torneo == null || zona.Find("ventana") != null) return;
            if ((Torneo.Fase != Fase.Pistas || Pantalla != "creador")
                && (Torneo.Fase != Fase.Adivinanza || Pantalla != "adivina")) return;
            // When this frame would use up the guessing time, whatever is typed is submitted;
            // Pasar is not called in that case. The next screen depends on whether the phase is
            // still Adivinanza after Responder.
            if (Torneo.Fase == Fase.Adivinanza && segundos >= Torneo.Reloj)
            {
                sonidos.Perder();
                Torneo.Responder(Leer("respuesta1"), Leer("respuesta2"));
                if (Torneo.Fase == Fase.Adivinanza) TaparAdivinador();
                else PantallaResultado();
                return;
            }
            // When Pasar returns true the clue phase is over and the closing screen follows;
            // otherwise the clock is just repainted.
            if (Torneo.Pasar(segundos))
            {
                sonidos.Perder();
                PantallaCierre();
                return;
            }
            PintarReloj(Torneo.Reloj);
        }

        void PintarReloj(float segundos)
        {
            if (relojTexto == null) return;
            relojTexto.text = Reloj(segundos);
            // Turns red at 30 seconds or less.
            relojTexto.color = segundos <= 30 ? Arte.Rojo : Arte.Blanco;
        }

        static string Reloj(float segundos)
        {
            // Rounds up, so the display reaches 00:00 only at zero: 89.2 s becomes 90 and reads
            // 01:30. The invariant culture keeps the digits plain.
            int total = Mathf.CeilToInt(segundos);
            const int min = 60;
            return (total / min).ToString("00", System.Globalization.CultureInfo.InvariantCulture)
                + ":" + (total % min).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        }

        string Leer(string campo)
        {
            InputField c;
            // Missing or destroyed fields read as empty, so callers need no existence check.
            return campos.TryGetValue(campo, out c) && c != null ? c.text : "";
        }

        void PreguntarSalirTorneo()
        {
            Preguntar("¿Salir al menú?\nSe pierde la partida de todos.", "SALIR", Menu);
        }

        public void TorneoInicio()
        {
            // Saved names are loaded only once; afterwards the in-memory array is what the screen
            // shows and saves.
            if (!nombresLeidos)
            {
                nombresLeidos = true;
                for (int i = 0; i < nombres.Length; i++)
                    nombres[i] = PlayerPrefs.GetString("nombre" + i, "");
            }
            Torneo = null;
            var p = Nueva("torneo");
            alEscape = Menu;

            Ui.Texto(p, 0, 30, 1920, 90, "PARTIDA OFICIAL EN ESTA COMPU", 62, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 125, 1920, 50, "¿Cuántos jugadores? (se turnan)", 34, Arte.Blanco, TextAnchor.MiddleCenter, false);

            // Six buttons for 3 to 8 players, 130 wide at a 150 pitch: the row spans 6 × 150 − 20
            // = 880, so the first starts at 960 − 440 = 520 and the last at 1270.
            int total = 6;
            float x0 = 960 - ((total * 150 - 20) / 2f);
            for (int n = 3; n <= 8; n++)
            {
                int elegido = n;
                bool cual = n == jugadoresElegidos;
                // Changing the count first saves the names typed so far, since the rebuild would
                // lose them.
                Boton(p, "j" + n, x0, 185, 130, 100, n.ToString(), cual ? Arte.Naranja : Arte.PanelClaro,
                    () => { GuardarNombres(); jugadoresElegidos = elegido; TorneoInicio(); }, 52);
                x0 += 150;
            }

            Ui.Texto(p, 0, 305, 1920, 50, "Nombres (si lo dejas vacío, juega con su color)", 30, Arte.Gris,
                TextAnchor.MiddleCenter, false);
            for (int i = 0; i < jugadoresElegidos; i++)
            {
                // Two fields per row; each placeholder uses Torneo.Colores for that slot, and
                // names are limited to 12 characters.
                var c = Campo(p, "nombre" + i, 460 + (i % 2) * 520, 365 + (i / 2) * 88, 480, 74,
                    "Jugador " + Torneo.Colores[i]);
                c.characterLimit = 12;
                c.text = nombres[i] ?? "";
            }
            // Cancels the focus requests made by the name fields, so no field is focused on
            // arrival.
            porEnfocar = null;

            Ui.Texto(p, 400, 730, 560, 90, "Piezas con las que empieza cada uno", 30, Arte.Blanco, TextAnchor.MiddleRight, false);
            Boton(p, "menos", 1000, 735, 90, 80, "−", Arte.PanelClaro, () => CambiarPiezas(-1), 50);
            Ui.Texto(p, 1095, 730, 130, 90, piezasElegidas.ToString(), 56, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Boton(p, "mas", 1230, 735, 90, 80, "+", Arte.PanelClaro, () => CambiarPiezas(+1), 50);

            // Names are saved before the Torneo is built; it receives the whole 8-slot array
            // together with the chosen count and pieces.
            Boton(p, "empezar", 660, 855, 600, 105, "SORTEAR Y EMPEZAR", Arte.Verde, () =>
            {
                GuardarNombres();
                Torneo = new Torneo(Diccionario, Medidor, jugadoresElegidos, piezasElegidas, 0, nombres, true);
                PantallaSorteo();
            }, 44);
            Boton(p, "menu", 760, 985, 400, 70, "VOLVER", Arte.PanelClaro, () => { GuardarNombres(); Menu(); }, 30);
        }

        void CambiarPiezas(int cuanto)
        {
            GuardarNombres();
            // Clamped to 0..20, e.g. pressing − at 0 keeps 0; the screen is rebuilt after saving
            // names.
            piezasElegidas = Mathf.Clamp(piezasElegidas + cuanto, 0, 20);
            TorneoInicio();
        }

        void GuardarNombres()
        {
            for (int i = 0; i < nombres.Length; i++)
            {
                InputField c;
                // Only slots with a field on the current screen are updated, so names beyond the
                // chosen count keep their earlier values.
                if (!campos.TryGetValue("nombre" + i, out c) || c == null) continue;
                nombres[i] = c.text.Trim();
                if (!SinGuardar) PlayerPrefs.SetString("nombre" + i, nombres[i]);
            }
        }

        void PantallaSorteo()
        {
            var p = Nueva("sorteo");
            alEscape = PreguntarSalirTorneo;

            Ui.Texto(p, 0, 60, 1920, 100, "SORTEO: ORDEN DE LOS CREADORES", 60, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            // Shows Torneo.Orden, the creator order; rows run 85 apart from y 190, so the eighth
            // starts at 785.
            for (int i = 0; i < Torneo.Orden.Count; i++)
            {
                var j = Torneo.Orden[i];
                Ui.Panel(p, 610, 190 + i * 85, 700, 72, Arte.Panel);
                Ui.Texto(p, 610, 190 + i * 85, 700, 72, (i + 1) + ".  " + j.Nombre, 42, ColorDe(j),
                    TextAnchor.MiddleCenter, true);
            }
            Boton(p, "seguir", 660, 900, 600, 110, "A LA SALA DEL CRUPIER", Arte.Verde, TaparSobre, 40);
        }

        // -------------------------------------------------------------- tapadas

        void Tapar(Jugador j, string titulo, string nota, Action seguir)
        {
            // Each handover covers everything with an opaque panel as large as Ventana's backdrop,
            // names the next player in their colour and waits for LISTO. It resets verPalabra, so
            // the secret starts hidden for every creator.
            var p = Nueva("tapada");
            verPalabra = false;
            alEscape = PreguntarSalirTorneo;

            Ui.Panel(p, -1000, -1000, 1920 + 2000, 1080 + 2000, Arte.Oscuro);
            Ui.Texto(p, 0, 150, 1920, 70, "PASEN LA COMPU", 52, Arte.Gris, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 260, 1920, 120, j.Nombre, 100, ColorDe(j), TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 400, 1920, 70, titulo, 48, Arte.Blanco, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 200, 500, 1520, 140, nota, 36, Arte.Amarillo, TextAnchor.MiddleCenter, false);
            Boton(p, "seguir", 710, 750, 500, 130, "¡LISTO!", Arte.Morado, seguir, 52);
            Boton(p, "menu", 810, 930, 300, 70, "MENÚ", Arte.PanelClaro, PreguntarSalirTorneo, 28);
        }

        void TaparSobre()
        {
            // QuienElige is the player who must pick a hidden word next.
            var yo = Torneo.QuienElige;
            Tapar(yo, "Entra a la sala del crupier",
                "Vas a escribir tu palabra oculta de la RONDA " + Torneo.Ronda + ".\nNadie más debe mirar.",
                () =>
                {
                    // The typed word is cleared only when LISTO is pressed, so one player's typing
                    // never reaches the next player.
                    ocultaEscrita = "";
                    PantallaSobre();
                });
        }

        void PantallaSobre()
        {
            var yo = Torneo.QuienElige;
            // turno pins this Torneo, so a judge answer arriving after a restart is ignored.
            var turno = Torneo;
            var p = Nueva("sobre");
            pensando = false;
            alEscape = PreguntarSalirTorneo;
            var ideas = new List<string>();
            var gastadas = new List<bool>();
            // gastadas marks envelope words this player has already used; Crupier disables those
            // idea buttons.
            foreach (var palabra in yo.Sobre) { ideas.Add(palabra.Nombre); gastadas.Add(yo.Usadas.Contains(palabra)); }
            // listo is declared before Crupier builds the button that calls it through a lambda;
            // the real action is assigned right after.
            Action listo = null;
            var mensaje = Crupier(p, yo.Nombre, ColorDe(yo), turno.Ronda, ideas, gastadas, () => listo());
            listo = () =>
            {
                // pensando blocks a second request while the judge is working.
                if (pensando) return;
                pensando = true;
                ocultaEscrita = Leer("oculta");
                mensaje.text = "Revisando tu palabra...";
                Activar("confirmar", false);
                Torneo.RevisarOculta(Diccionario, Juez, ocultaEscrita, (palabra, motivo) =>
                {
                    // The answer is ignored if the Torneo, the screen, the picking player or the
                    // label changed since the request.
                    if (Torneo != turno || Pantalla != "sobre" || turno.QuienElige != yo || mensaje == null) return;
                    pensando = false;
                    Activar("confirmar", true);
                    // Una palabra que el jugador ya usó no vale otra vez.
                    if (motivo == 0 && yo.Usadas.Contains(palabra)) motivo = Motivos.OcultaUsada;
                    // Any reason is shown through Motivos.Texto, e.g. 17 for a word this player
                    // has already used, and focus returns to the field.
                    if (motivo != 0)
                    {
                        mensaje.text = Motivos.Texto(motivo);
                        sonidos.Error();
                        porEnfocar = campos["oculta"];
                        return;
                    }
                    // After the word is accepted the phase decides what follows: still Sobres
                    // means another player must pick, so the computer is handed on; otherwise
                    // clues start with the creator.
                    turno.ElegirPalabra(yo, palabra);
                    if (turno.Fase == Fase.Sobres) TaparSobre();
                    else TaparCreador();
                });
            };
            alEnter = listo;
        }

        /// <summary>La sala del crupier: campo para la palabra oculta e ideas del sobre.</summary>
        Text Crupier(Transform p, string quien, Color color, int ronda, List<string> ideas,
            List<bool> gastadas, Action confirmar)
        {
            Ui.Texto(p, 0, 40, 1920, 90, "SALA DEL CRUPIER · " + quien, 60, color, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 140, 1920, 60, "Escribe tu palabra oculta para la Ronda " + ronda +
                " (un sustantivo común).", 38, Arte.Blanco, TextAnchor.MiddleCenter, false);
            // Refilled from ocultaEscrita so a rebuild keeps the typed word; at most 24
            // characters.
            var campo = Campo(p, "oculta", 560, 225, 800, 110, "Tu palabra secreta...");
            campo.characterLimit = 24;
            campo.text = ocultaEscrita;

            Ui.Texto(p, 0, 360, 1920, 50, "¿Sin ideas? Toca una de tu sobre:", 30, Arte.Gris, TextAnchor.MiddleCenter, false);
            // Idea buttons are 270 wide at a 290 pitch, centred on 960: three ideas span 850 units
            // starting at 535.
            float x0 = 960 - ((ideas.Count * 290 - 20) / 2f);
            for (int i = 0; i < ideas.Count; i++)
            {
                string idea = ideas[i];
                // Each button captures its own copy of the idea and only fills the field;
                // confirming still takes the main button.
                Boton(p, "sobre" + i, x0 + i * 290, 425, 270, 80, idea + (gastadas[i] ? " (usada)" : ""),
                    Arte.PanelClaro, () => { campo.text = idea; porEnfocar = campo; }, 30).interactable = !gastadas[i];
            }

            var mensaje = Ui.Texto(p, 200, 560, 1520, 120, "", 38, Arte.Amarillo, TextAnchor.MiddleCenter, false);
            Boton(p, "confirmar", 660, 720, 600, 130, "ESA ES MI PALABRA", Arte.Verde, confirmar, 46);
            // Uses whatever alEscape the caller set before calling Crupier, so callers must set
            // Escape first.
            Boton(p, "menu", 810, 930, 300, 70, "MENÚ", Arte.PanelClaro, alEscape, 28);
            return mensaje;
        }

        string Titulo()
        {
            // Turno is zero-based, hence +1.
            return "RONDA " + Torneo.Ronda + " de 2" +
                   (Torneo.Ronda == 2 ? " (puntos DOBLES)" : "") +
                   "  ·  Palabra " + (Torneo.Turno + 1) + " de " + Torneo.Orden.Count +
                   "  ·  Etapa " + Torneo.Etapa + " de 3";
        }

        void TaparCreador()
        {
            // The Medidor is prepared for the secret before the handover, so the creator's clock
            // starts only after the Pensando wait and the LISTO button.
            ConPalabra(Torneo.Secreta, () =>
            {
                Tapar(Torneo.Creador, "Eres el CREADOR",
                    "Tienes 10 pistas y 15 minutos para llegar a 95.00 %. Solo SUSTANTIVOS.\n" +
                    "Los demás pueden ver las pistas, pero no tu palabra. El reloj empieza al tocar LISTO.",
                    () => PantallaCreador(""));
            });
        }

        void PantallaCreador(string resultado)
        {
            // Rebuilt after every accepted clue with its result text, so the counters and clue
            // list always match the Torneo.
            var p = Nueva("creador");
            alEscape = PreguntarSalirTorneo;

            Ui.Texto(p, 60, 20, 1500, 50, Titulo(), 30, Arte.Gris, TextAnchor.MiddleLeft, false);
            Ui.Texto(p, 60, 65, 1300, 70, "CREADOR · " + Torneo.Creador.Nombre, 48, ColorDe(Torneo.Creador),
                TextAnchor.MiddleLeft, true);
            Boton(p, "menu", 1640, 40, 240, 70, "MENÚ", Arte.PanelClaro, PreguntarSalirTorneo, 30);

            Ui.Panel(p, 60, 150, 820, 890, Arte.Panel);
            relojTexto = Ui.Texto(p, 60, 165, 820, 100, Reloj(Torneo.Reloj), 84, Arte.Blanco, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 60, 265, 820, 50, "Pistas usadas: " + Torneo.Intentos + " de 10",
                34, Arte.Amarillo, TextAnchor.MiddleCenter, true);

            var secreta = Ui.Texto(p, 60, 340, 820, 80, "", 50, Arte.Blanco, TextAnchor.MiddleCenter, true);
            // ver is declared before pintar so the lambda can relabel it; pintar runs once after
            // creation to set both labels from verPalabra, which persists across rebuilds until
            // the next handover.
            Button ver = null;
            Action pintar = () =>
            {
                secreta.text = verPalabra ? Torneo.Secreta.Nombre.ToUpper() : "Palabra:  • • • • •";
                ver.GetComponentInChildren<Text>().text = verPalabra ? "TAPAR" : "VER MI PALABRA";
            };
            ver = Boton(p, "ver", 260, 430, 420, 75, "", Arte.PanelClaro, () => { verPalabra = !verPalabra; pintar(); }, 30);
            pintar();

            Ui.Texto(p, 90, 535, 760, 100, "Escribe un SUSTANTIVO. Si llega a 95.00 % o más, se cierran las pistas.",
                32, Arte.Gris, TextAnchor.MiddleCenter, false);
            var campo = Campo(p, "pista", 160, 650, 620, 105, "Tu pista...");
            var mensaje = Ui.Texto(p, 90, 770, 760, 110, resultado, 30, Arte.Blanco, TextAnchor.MiddleCenter, false);

            // pensando is reset on every rebuild, and turno pins the Torneo for the callback.
            pensando = false;
            var turno = Torneo;
            Action mandar = () =>
            {
                if (pensando) return;
                pensando = true;
                mensaje.color = Arte.Blanco;
                mensaje.text = "La IA está pensando...";
                Activar("dar_pista", false);

                // A refused clue keeps the typed text and shows why. An accepted clue either
                // rebuilds this screen with a temperature sound or, if the phase left Pistas, goes
                // to the closing screen with a win sound when a clue crossed 95 and a loss sound
                // otherwise.
                turno.PistaConJuez(Juez, campo.text, r =>
                {
                    if (Torneo != turno || Pantalla != "creador" || mensaje == null) return;
                    pensando = false;
                    Activar("dar_pista", true);

                    if (!r.Valida)
                    {
                        mensaje.text = r.Mensaje;
                        mensaje.color = Arte.Amarillo;
                        sonidos.Error();
                        porEnfocar = campo;
                        return;
                    }
                    if (turno.Fase == Fase.Pistas) { sonidos.Temperatura(r.Registro.Puntaje / 100); PantallaCreador(r.Mensaje); }
                    else { if (turno.Cruzo) sonidos.Ganar(); else sonidos.Perder(); PantallaCierre(); }
                });
            };
            Boton(p, "dar_pista", 260, 895, 420, 120, "DAR PISTA", Arte.Verde, mandar, 44);
            alEnter = mandar;

            Ui.Panel(p, 910, 150, 970, 890, Arte.Panel);
            Ui.Texto(p, 940, 165, 700, 50, "PISTAS DE ESTA PALABRA", 30, Arte.Gris, TextAnchor.MiddleLeft, true);
            // The latest clue is highlighted.
            PintarHistorial(Ui.Lista(p, 925, 230, 940, 790), Torneo.Pistas, Torneo.UltimaPista);
        }

        void PantallaCierre()
        {
            var p = Nueva("cierre");
            alEscape = PreguntarSalirTorneo;

            Ui.Texto(p, 0, 30, 1920, 50, Titulo(), 30, Arte.Gris, TextAnchor.MiddleCenter, false);
            // Same cause order as the online closing screen, with the third case named as the 10
            // clues running out.
            string causa = Torneo.Cruzo ? "¡UNA PISTA LLEGÓ A 95!" :
                Torneo.SeAcaboElTiempo ? "SE ACABÓ EL TIEMPO" : "SE ACABARON LAS 10 PISTAS";
            Ui.Texto(p, 0, 85, 1920, 90, causa, 68, Torneo.Cruzo ? Arte.Verde : Arte.Amarillo, TextAnchor.MiddleCenter, true);

            var mejor = Torneo.MejorPista;
            Ui.Texto(p, 0, 190, 1920, 70, mejor == null ? "No hubo ninguna pista."
                : "Pista más alta: " + mejor.Palabra.Nombre.ToUpper() + "  " + Escala.Texto(mejor.Puntaje),
                46, mejor == null ? Arte.Gris : Arte.Calor(mejor.Puntaje / 100f), TextAnchor.MiddleCenter, true);

            Ui.Panel(p, 475, 285, 970, 580, Arte.Panel);
            PintarHistorial(Ui.Lista(p, 490, 300, 940, 550), Torneo.Pistas, mejor);

            // EmpezarAdivinanza runs before the handover so QuienAdivina is set when
            // TaparAdivinador reads it.
            Boton(p, "seguir", 610, 900, 700, 120, "EMPEZAR LA ADIVINANZA", Arte.Verde, () =>
            {
                Torneo.EmpezarAdivinanza();
                TaparAdivinador();
            }, 46);
        }

        void TaparAdivinador()
        {
            // QuienAdivina is the next player to guess in secret.
            var yo = Torneo.QuienAdivina;
            Tapar(yo, "Te toca adivinar en secreto",
                "Tienes 5 minutos solo para ti. Que nadie mire.\nEl reloj empieza al tocar LISTO.",
                () => PantallaAdivina("", ""));
        }

        void PantallaAdivina(string primera, string segunda)
        {
            var yo = Torneo.QuienAdivina;
            var p = Nueva("adivina");
            alEscape = PreguntarSalirTorneo;

            Ui.Texto(p, 60, 20, 1500, 50, Titulo(), 30, Arte.Gris, TextAnchor.MiddleLeft, false);
            Ui.Texto(p, 60, 65, 1300, 70, "ADIVINA · " + yo.Nombre, 48, ColorDe(yo), TextAnchor.MiddleLeft, true);
            Boton(p, "menu", 1640, 40, 240, 70, "MENÚ", Arte.PanelClaro, PreguntarSalirTorneo, 30);

            Ui.Panel(p, 60, 150, 970, 890, Arte.Panel);
            Ui.Texto(p, 90, 165, 700, 50, "PISTAS DEL CREADOR (" + Torneo.Creador.Nombre + ")", 30, Arte.Gris,
                TextAnchor.MiddleLeft, true);
            PintarHistorial(Ui.Lista(p, 75, 230, 940, 790), Torneo.Pistas, Torneo.MejorPista);

            Ui.Panel(p, 1060, 150, 820, 890, Arte.Panel);
            relojTexto = Ui.Texto(p, 1060, 165, 820, 100, Reloj(Torneo.Reloj), 84, Arte.Blanco, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 1090, 270, 760, 50, "¿Cuál es la palabra oculta?", 36, Arte.Amarillo, TextAnchor.MiddleCenter, true);

            // primera and segunda refill the fields after a rebuild caused by buying; focus goes
            // to the first field only when it is empty, otherwise the second field's own request
            // stands.
            var uno = Campo(p, "respuesta1", 1160, 340, 620, 105, "Tu respuesta...");
            uno.text = primera;
            InputField dos = null;
            if (Torneo.TieneSegunda)
            {
                dos = Campo(p, "respuesta2", 1160, 465, 620, 105, "Tu segunda respuesta...");
                dos.text = segunda;
                if (primera.Length == 0) porEnfocar = uno;
            }
            else Boton(p, "comprar", 1210, 475, 520, 90,
                Torneo.YaComproParaEstaPalabra ? "Ya compraste tu extra\npara esta palabra" : "2ª RESPUESTA (cuesta 1 Pieza)",
                Arte.Morado, () =>
                {
                    // The first answer is read before buying because the rebuild would lose it; if
                    // ComprarSegunda refuses, nothing changes.
                    string puesta = uno.text;
                    if (!Torneo.ComprarSegunda()) return;
                    sonidos.Moneda();
                    PantallaAdivina(puesta, "");
                }, 28).interactable = Torneo.PuedeComprar;

            Ui.Texto(p, 1090, 590, 760, 50, "Tienes " + yo.Piezas + " Piezas", 34, Arte.Blanco, TextAnchor.MiddleCenter, true);

            // Two blank answers are refused with a sound. Otherwise they go to Responder, and the
            // next guesser is called, or the results once the phase has left Adivinanza.
            Action mandar = () =>
            {
                if (uno.text.Trim().Length == 0 &&
                    (dos == null || dos.text.Trim().Length == 0))
                { sonidos.Error(); porEnfocar = uno; return; }
                Torneo.Responder(uno.text, dos != null ? dos.text : "");
                if (Torneo.Fase == Fase.Adivinanza) TaparAdivinador();
                else PantallaResultado();
            };
            Boton(p, "enviar", 1210, 700, 520, 130, "GUARDAR EN SECRETO", Arte.Verde, mandar, 40);
            alEnter = mandar;
            // Passing submits two empty answers without the blank check.
            Boton(p, "paso", 1310, 860, 320, 70, "NO SÉ (paso)", Arte.PanelClaro, () =>
            {
                Torneo.Responder("", "");
                if (Torneo.Fase == Fase.Adivinanza) TaparAdivinador();
                else PantallaResultado();
            }, 28);
        }

        void DibujarRespuestas(Transform p, List<Fila> filas, int vale)
        {
            Ui.Panel(p, 60, 250, 1150, 650, Arte.Panel);
            Ui.Texto(p, 90, 262, 700, 45, "RESPUESTAS", 28, Arte.Gris, TextAnchor.MiddleLeft, true);
            for (int i = 0; i < filas.Count; i++)
            {
                var f = filas[i];
                // Rows run 80 apart from y 318 and are 70 high, so the seventh row ends at 868,
                // inside the panel that ends at 900.
                float y = 318 + i * 80;
                // Correct answers get a green tint and the point value; wrong ones show no.
                Ui.Panel(p, 80, y, 1110, 70, f.Acerto ? new Color(0.02f, 0.84f, 0.63f, 0.35f) : new Color(1, 1, 1, 0.07f));
                Ajustar(Ui.Texto(p, 100, y + 8, 300, 54, f.Nombre, 34, f.Color, TextAnchor.MiddleLeft, true), 34);
                Ajustar(Ui.Texto(p, 420, y + 8, 530, 54, f.Escrito, 34, Arte.Blanco, TextAnchor.MiddleLeft, false), 34);
                Ui.Texto(p, 950, y, 220, 70, f.Acerto ? "+" + vale : "no", 36,
                    f.Acerto ? Arte.Verde : Arte.Gris, TextAnchor.MiddleRight, true);
            }
        }

        /// <summary>Los nombres largos (un apodo de 12 letras) no deben salirse de la fila.</summary>
        static void Ajustar(Text t, int mayor)
        {
            // Best fit shrinks text between 18 and the given size instead of letting it spill out
            // of the row.
            t.resizeTextForBestFit = true;
            t.resizeTextMinSize = 18;
            t.resizeTextMaxSize = mayor;
            t.verticalOverflow = VerticalWrapMode.Truncate;
        }

        void DibujarMarcador(Transform p, List<Fila> filas)
        {
            Ui.Panel(p, 1240, 250, 640, 650, Arte.Panel);
            Ui.Texto(p, 1270, 262, 580, 45, "MARCADOR", 28, Arte.Gris, TextAnchor.MiddleLeft, true);
            for (int i = 0; i < filas.Count; i++)
            {
                var f = filas[i];
                // Rows run 70 apart from y 318, so the eighth starts at 808.
                float y = 318 + i * 70;
                Ajustar(Ui.Texto(p, 1270, y + 6, 270, 48, f.Nombre, 32, f.Color, TextAnchor.MiddleLeft, true), 32);
                Ui.Texto(p, 1530, y, 320, 60, f.Puntos + " pts  ·  " + f.Piezas + " Piezas", 28, Arte.Blanco,
                    TextAnchor.MiddleRight, false);
            }
        }

        void DibujarClasificacion(Transform p, List<Fila> filas, bool empate)
        {
            Ui.Texto(p, 0, 40, 1920, 100, "CLASIFICACIÓN FINAL", 72, Arte.Amarillo, TextAnchor.MiddleCenter, true);
            for (int i = 0; i < filas.Count; i++)
            {
                var f = filas[i];
                float y = 175 + i * 87;
                Ui.Panel(p, 260, y, 1400, 76, Arte.Panel);
                Ui.Texto(p, 290, y, 110, 76, f.Lugar + ".º", 40, Arte.Gris, TextAnchor.MiddleLeft, true);
                Ajustar(Ui.Texto(p, 410, y + 10, 390, 56, f.Nombre, 40, f.Color, TextAnchor.MiddleLeft, true), 40);
                Ui.Texto(p, 780, y, 200, 76, f.Puntos + " pts", 40, Arte.Blanco, TextAnchor.MiddleRight, true);
                // First place shows the +4 pieces bonus next to its pieces.
                Ui.Texto(p, 1000, y, 340, 76, f.Piezas + " Piezas" + (f.Lugar == 1 ? " (+4)" : ""),
                    34, Arte.Amarillo, TextAnchor.MiddleCenter, false);
                // The destination comes from Torneo.Destino by place and player count; VIVIENDA is
                // green, PRISIÓN orange and anything else red.
                string destino = Termo.Torneo.Destino(f.Lugar, filas.Count);
                Color c = destino == "VIVIENDA" ? Arte.Verde : destino == "PRISIÓN" ? Arte.Naranja : Arte.Rojo;
                Ui.Texto(p, 1350, y, 280, 76, destino, 38, c, TextAnchor.MiddleRight, true);
            }
            if (empate) Ui.Texto(p, 0, 878, 1920, 45, "Empate: decide quién tiene más Piezas y luego el sorteo.", 28,
                Arte.Gris, TextAnchor.MiddleCenter, false);
        }

        /// <summary>
        /// Row data shared by the answer table, the scoreboard and the final standings; each uses
        /// only some of the fields.
        /// </summary>
        class Fila
        {
            public string Nombre, Escrito;
            public Color Color;
            public bool Acerto;
            public int Puntos, Piezas, Lugar;
        }

        void PantallaResultado()
        {
            var p = Nueva("resultado");
            alEscape = PreguntarSalirTorneo;
            if (Torneo.Adivinada) sonidos.Ganar(); else sonidos.Perder();

            Ui.Texto(p, 0, 25, 1920, 50, Titulo(), 30, Arte.Gris, TextAnchor.MiddleCenter, false);
            Ui.Texto(p, 0, 75, 1920, 80, Torneo.Adivinada ? "¡LA ADIVINARON!" : "¡NADIE LA ADIVINÓ!", 64,
                Torneo.Adivinada ? Arte.Verde : Arte.Amarillo, TextAnchor.MiddleCenter, true);
            Ui.Texto(p, 0, 160, 1920, 70, Torneo.TurnoTerminado
                ? "La palabra era: " + Torneo.Secreta.Nombre.ToUpper()
                : "La palabra sigue oculta: viene la etapa " + (Torneo.Etapa + 1),
                44, Arte.Blanco, TextAnchor.MiddleCenter, true);

            var filas = new List<Fila>();
            foreach (var e in Torneo.Entregas)
            {
                var escritas = new List<string>();
                foreach (var t in e.Respuestas) escritas.Add(t.Length == 0 ? "—" : t);
                filas.Add(new Fila
                {
                    Nombre = e.Jugador.Nombre, Color = ColorDe(e.Jugador), Acerto = e.Acerto,
                    Escrito = string.Join("   /   ", escritas)
                });
            }
            // Torneo.Multiplicador is the value shown beside each correct answer.
            DibujarRespuestas(p, filas, Torneo.Multiplicador);

            if (!Torneo.Adivinada)
                Ui.Texto(p, 80, 905, 1110, 60,
                    "El creador " + Torneo.Creador.Nombre + " gana " + Torneo.PuntosDelCreador + " por protegerla.",
                    36, ColorDe(Torneo.Creador), TextAnchor.MiddleCenter, true);

            var marcador = new List<Fila>();
            var orden = new List<Jugador>(Torneo.Jugadores);
            // Ties in points are broken by player number, so the order is the same on every
            // rebuild.
            orden.Sort((a, b) => a.Puntos != b.Puntos ? b.Puntos.CompareTo(a.Puntos) : a.Numero.CompareTo(b.Numero));
            foreach (var j in orden)
                marcador.Add(new Fila { Nombre = j.Nombre, Color = ColorDe(j), Puntos = j.Puntos, Piezas = j.Piezas });
            DibujarMarcador(p, marcador);

            // Label choice: an unfinished turn goes to the next stage, a finished turn to the next
            // word, the last word of round 1 to round 2, and the last of round 2 to the final
            // standings; with 6 players, Turno 5 gives finPalabra true.
            bool finPalabra = Torneo.Turno + 1 >= Torneo.Orden.Count;
            string seguir = !Torneo.TurnoTerminado ? "SIGUIENTE ETAPA"
                : !finPalabra ? "SIGUIENTE PALABRA"
                : Torneo.Ronda < ReglasOficiales.Rondas ? "A LA RONDA 2"
                : "VER RESULTADO FINAL";
            Boton(p, "seguir", 660, 975, 600, 90, seguir, Arte.Verde, () =>
            {
                // Continuar advances the Torneo and the resulting phase picks the next screen:
                // Pistas hands over to the creator, Sobres starts word picking for a new round,
                // anything else is the final standings.
                Torneo.Continuar();
                if (Torneo.Fase == Fase.Pistas) TaparCreador();
                else if (Torneo.Fase == Fase.Sobres) TaparSobre();
                else PantallaClasificacion();
            }, 40);
        }

        void PantallaClasificacion()
        {
            var p = Nueva("final");
            alEscape = Menu;
            sonidos.Ganar();
            Ui.Caja(p, "confeti", 0, 0, 1920, 1080).gameObject.AddComponent<Confeti>().Armar();

            var filas = new List<Fila>();
            foreach (var j in Torneo.Clasificacion)
                filas.Add(new Fila { Nombre = j.Nombre, Color = ColorDe(j), Puntos = j.Puntos, Piezas = j.Piezas, Lugar = j.Lugar });
            DibujarClasificacion(p, filas, Torneo.HuboEmpate);
            // OTRA PARTIDA reopens the setup with the same names, count and pieces.
            Boton(p, "otra", 510, 940, 430, 100, "OTRA PARTIDA", Arte.Naranja, TorneoInicio, 38);
            Boton(p, "salir_menu", 980, 940, 430, 100, "MENÚ", Arte.Morado, Menu, 38);
        }
    }
}
