// Stand-in for the Unity engine (not Unity): application, clock, keys, log, saved preferences and
// resources, each doing its plain work on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        KeypadEnter = 271,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get; internal set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            Motor.Salir = true;
            Motor.Codigo = exitCode;
        }

        internal static void Avisar(string texto, string pila, LogType tipo)
        {
            var oyentes = logMessageReceived;
            if (oyentes != null) oyentes(texto, pila, tipo);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This stub has no timeScale, so unscaled and scaled delta are always the same; in Unity
        /// they differ whenever Time.timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)Motor.Reloj.Elapsed.TotalSeconds; } }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Motor.Teclas.Contains(key); }
    }

    public static class Debug
    {
        public static void Log(object message) { Escribir(message, "", LogType.Log); }
        public static void LogWarning(object message) { Escribir(message, "", LogType.Warning); }
        public static void LogException(Exception exception) { Escribir(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception); }

        private static void Escribir(object message, string pila, LogType tipo)
        {
            string texto = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine("[" + tipo + "] " + texto + (pila.Length > 0 ? "\n" + pila : ""));
            Application.Avisar(texto, pila, tipo);
        }
    }

    // Se guardan en un archivo de la carpeta de configuración del usuario.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> valores;
        private static bool cambiadas;

        private static string Archivo
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "termopalabra", "prefs.json"); }
        }

        private static Dictionary<string, JsonElement> Valores
        {
            get
            {
                if (valores == null)
                    valores = File.Exists(Archivo)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Archivo))
                        : new Dictionary<string, JsonElement>();
                return valores;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement v;
            return Valores.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement v;
            return Valores.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static void SetInt(string key, int value) { Poner(key, JsonSerializer.SerializeToElement(value)); }
        public static void SetString(string key, string value) { Poner(key, JsonSerializer.SerializeToElement(value)); }

        private static void Poner(string key, JsonElement v)
        {
            Valores[key] = v;
            cambiadas = true;
        }

        public static void Save()
        {
            if (!cambiadas) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Archivo));
            File.WriteAllText(Archivo, JsonSerializer.Serialize(valores));
            cambiadas = false;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    // Lee Resources/NOMBRE.txt junto a los binarios.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string archivo = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Only a TextAsset read from a .txt file is found here, and any other type, or a .json
            // or .bytes file, gives null; Unity's Resources.Load also loads those.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(archivo)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(archivo)) { name = path };
        }
    }

    // Sin portapapeles del sistema: lo copiado se guarda en memoria.
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
