/*
 * Wraps a WebSocket client whose messages are comma-separated integers. The constructor starts
 * Vivir on a pool task, which connects with a 12-second limit and then starts Mandar. Vivir
 * gathers frames until a message ends, parses it and queues the numbers in Llegaron for the game
 * to drain. Enviar only queues text and releases the semaphore, so Mandar sends messages in order
 * from its own task. Abierta and Cortada are volatile flags for the game to poll; a close, an
 * oversize message or any exception leaves Cortada true. Dispose cancels the shared token and
 * aborts the socket, ending both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Termo.Juego
{
    // Una conexión de ida y vuelta con el servidor. La tarea corre fuera del juego; de su lado
    // solo se cruzan colas.
    public class Conexion : IDisposable
    {
        private readonly ClientWebSocket ws = new ClientWebSocket();
        private readonly ConcurrentQueue<string> salen = new ConcurrentQueue<string>();
        /// <summary>
        /// Counts queued outgoing messages: one Release per Enviar, one wait per send.
        /// </summary>
        private readonly SemaphoreSlim hay = new SemaphoreSlim(0);
        private readonly CancellationTokenSource cortar = new CancellationTokenSource();
        public readonly ConcurrentQueue<int[]> Llegaron = new ConcurrentQueue<int[]>();
        public volatile bool Abierta;
        public volatile bool Cortada;

        public Conexion(string direccion)
        {
            Task.Run(() => Vivir(new Uri(direccion)));
        }

        private async Task Vivir(Uri donde)
        {
            try
            {
                // Linked to the shared token, so Dispose also cancels a connect still in progress.
                using (var prisa = CancellationTokenSource.CreateLinkedTokenSource(cortar.Token))
                {
                    prisa.CancelAfter(12000);
                    await ws.ConnectAsync(donde, prisa.Token);
                }
                Abierta = true;
                _ = Task.Run(Mandar);
                var trozo = new byte[4096];
                var junto = new List<byte>();
                while (!cortar.IsCancellationRequested)
                {
                    var llego = await ws.ReceiveAsync(new ArraySegment<byte>(trozo), cortar.Token);
                    if (llego.MessageType == WebSocketMessageType.Close) break;
                    for (int i = 0; i < llego.Count; i++) junto.Add(trozo[i]);
                    // A message that grows past 16000 bytes ends the connection.
                    if (junto.Count > 16000) break;
                    if (!llego.EndOfMessage) continue;
                    // Decodes only the whole message, so a UTF-8 character split across frames is
                    // decoded correctly.
                    var dato = Leer(Encoding.UTF8.GetString(junto.ToArray()));
                    junto.Clear();
                    // Messages that do not parse are dropped.
                    if (dato != null) Llegaron.Enqueue(dato);
                }
            }
            catch (Exception) { }
            finally { Abierta = false; Cortada = true; }
        }

        private async Task Mandar()
        {
            try
            {
                while (!cortar.IsCancellationRequested)
                {
                    await hay.WaitAsync(cortar.Token);
                    if (salen.TryDequeue(out var dato))
                        await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(dato)), WebSocketMessageType.Text, true, cortar.Token);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// For example, "3,-1,7" gives {3, -1, 7}. Any part that is not a plain integer, including
        /// an empty part from "" or "1,,2" or one with spaces, makes the whole result null.
        /// </summary>
        public static int[] Leer(string texto)
        {
            var partes = texto.Split(',');
            var valores = new int[partes.Length];
            for (int i = 0; i < partes.Length; i++)
                if (!int.TryParse(partes[i], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out valores[i])) return null;
            return valores;
        }

        public void Enviar(params int[] numeros)
        {
            var texto = new StringBuilder();
            // For example, {3, -1} becomes "3,-1", formatted with the invariant culture to match
            // Leer.
            for (int i = 0; i < numeros.Length; i++) { if (i > 0) texto.Append(','); texto.Append(numeros[i].ToString(CultureInfo.InvariantCulture)); }
            salen.Enqueue(texto.ToString());
            hay.Release();
        }

        public void Dispose()
        {
            cortar.Cancel();
            try { ws.Abort(); } catch (Exception) { }
        }
    }
}
