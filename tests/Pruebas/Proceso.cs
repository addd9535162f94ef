/*
 * Helpers for end-to-end tests that launch the game and server projects with dotnet run --no-build
 * from the solution root. Each process gets HOME pointed at a folder the caller chooses and
 * XDG_CONFIG_HOME removed, so anything the programs resolve from the home folder points there.
 * Juego runs the console game to completion with scripted input. Empezar and Servidor start
 * long-running processes that the caller later ends with Terminar or Kill.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Termo.Pruebas
{
    // Arranca el juego y el servidor como dice el README, con HOME en una carpeta temporal.
    public static class Proceso
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        public static readonly string Raiz = BuscarRaiz();

        private static string BuscarRaiz()
        {
            // Walks up from the test binaries' folder until the .sln appears; reaching the
            // filesystem root without it makes d null and the loop ends in a
            // NullReferenceException.
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "Termopalabra.sln"))) d = d.Parent;
            return d.FullName;
        }

        public static string CarpetaNueva()
        {
            string c = Path.Combine(Path.GetTempPath(), "termo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(c);
            return c;
        }

        private static ProcessStartInfo Como(string proyecto, string casa, string argumentos)
        {
            // --no-build requires the projects to be built already, and arguments after -- go to
            // the program, not to dotnet.
            var i = new ProcessStartInfo("dotnet", "run --project " + proyecto + " --no-build -- " + argumentos)
            {
                WorkingDirectory = Raiz,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            i.Environment["HOME"] = casa;
            // Removing the inherited XDG_CONFIG_HOME keeps it from taking precedence over the
            // redirected HOME where that convention applies.
            i.Environment.Remove("XDG_CONFIG_HOME");
            return i;
        }

        public static Process Empezar(string proyecto, string casa, string argumentos)
        {
            var p = Process.Start(Como(proyecto, casa, argumentos));
            // Empty handlers plus asynchronous reading drain both pipes, so the child never blocks
            // on a full buffer; the text itself is discarded.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>El juego en la consola: lo tecleado entra línea a línea; devuelve lo que mostró.</summary>
        public static (int Codigo, string Salida) Juego(string casa, string argumentos, params string[] tecleado)
        {
            using (var p = Process.Start(Como("stubs/Arranque", casa, argumentos)))
            {
                // Both streams start reading before any input is written, so heavy output cannot
                // deadlock against the writer.
                var salida = p.StandardOutput.ReadToEndAsync();
                var errores = p.StandardError.ReadToEndAsync();
                foreach (string t in tecleado) p.StandardInput.WriteLine(t);
                // Closing stdin signals end of input, letting a program that reads to EOF finish.
                p.StandardInput.Close();
                // After 240 seconds the whole process tree is killed and -1 returned with stdout
                // only; stderr is appended only on a normal exit.
                if (!p.WaitForExit(240000)) { p.Kill(true); return (-1, salida.Result); }
                return (p.ExitCode, salida.Result + errores.Result);
            }
        }

        public static int Terminar(Process p, int milisegundos)
        {
            if (!p.WaitForExit(milisegundos)) { p.Kill(true); return -1; }
            return p.ExitCode;
        }

        public static int PuertoLibre()
        {
            // Port 0 makes the OS pick a free port, which is read and then released before
            // returning.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        /// <summary>El servidor de salas y juez en 127.0.0.1, ya contestando.</summary>
        public static Process Servidor(int puerto)
        {
            var p = Empezar("stubs/Servidor", CarpetaNueva(), "--urls http://127.0.0.1:" + puerto);
            using (var web = new HttpClient())
                for (int i = 0; i < 150; i++)
                {
                    // Polls /ia up to 150 times with 200 ms pauses, about 30 seconds, returning on
                    // the first success; failures surface as AggregateException from Wait.
                    try { web.GetStringAsync("http://127.0.0.1:" + puerto + "/ia?palabra=mesa").Wait(); return p; }
                    catch (AggregateException) { Thread.Sleep(200); }
                }
            // On timeout the server tree is killed before throwing, so no process is left running.
            p.Kill(true);
            throw new TimeoutException("El servidor no contesta");
        }
    }
}
