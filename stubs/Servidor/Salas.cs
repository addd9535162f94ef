// Stand-in for the game's room server: each room relays comma-separated integers between its
// host (the creator's game, which runs the Anfitrion) and up to 7 guests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Termo.Servidor
{
    // Un socket con su turno para mandar: dos envíos al mismo socket nunca se pisan.
    public class Socio
    {
        public readonly WebSocket Ws;
        private readonly SemaphoreSlim turno = new SemaphoreSlim(1, 1);

        public Socio(WebSocket ws) { Ws = ws; }

        public async Task Mandar(string texto)
        {
            await turno.WaitAsync();
            try
            {
                if (Ws.State == WebSocketState.Open)
                    await Ws.SendAsync(Encoding.UTF8.GetBytes(texto), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception) { }
            finally { turno.Release(); }
        }

        // Manda el cierre y, si el otro lado no contesta, corta a los 5 s.
        public async Task Cerrar()
        {
            await turno.WaitAsync();
            try
            {
                if (Ws.State == WebSocketState.Open || Ws.State == WebSocketState.CloseReceived)
                    using (var prisa = new CancellationTokenSource(5000))
                        await Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", prisa.Token);
            }
            catch (Exception) { }
            finally { turno.Release(); }
            _ = Task.Delay(5000).ContinueWith(_ => Ws.Abort());
        }

        // Un mensaje de texto entero, juntando sus trozos; null cuando el socket se cierra.
        public async Task<string> Recibir(CancellationToken corte)
        {
            var trozo = new byte[4096];
            var junto = new MemoryStream();
            while (true)
            {
                var llego = await Ws.ReceiveAsync(new ArraySegment<byte>(trozo), corte);
                if (llego.MessageType == WebSocketMessageType.Close) return null;
                junto.Write(trozo, 0, llego.Count);
                if (llego.EndOfMessage) return Encoding.UTF8.GetString(junto.ToArray());
            }
        }
    }

    public class Sala
    {
        public Socio Anfitrion;
        // Los invitados van del 1 al 7; el 0 es el anfitrión.
        public readonly Socio[] Invitados = new Socio[8];
        public bool Empezada, Cerrada;
    }

    public static class Salas
    {
        private static readonly Dictionary<string, Sala> abiertas = new Dictionary<string, Sala>();
        private static readonly object candado = new object();

        public static async Task Atender(HttpContext c, string codigo)
        {
            string rol = c.Request.Query["rol"];
            var yo = new Socio(await c.WebSockets.AcceptWebSocketAsync());
            try
            {
                if (rol == "crear") await Crear(yo, codigo, c.RequestAborted);
                else await Entrar(yo, codigo, c.RequestAborted);
            }
            catch (Exception) { }
            await yo.Cerrar();
        }

        private static async Task Crear(Socio yo, string codigo, CancellationToken corte)
        {
            var sala = new Sala { Anfitrion = yo };
            lock (candado)
            {
                if (abiertas.ContainsKey(codigo)) sala = null;
                else abiertas[codigo] = sala;
            }
            if (sala == null) { await yo.Mandar(Red.Rechazado + "," + Red.CodigoOcupado); return; }
            try
            {
                string texto;
                while ((texto = await yo.Recibir(corte)) != null)
                {
                    // "p,x,y,..." va al invitado p como "x,y,..."; "-2,1" da la sala por empezada.
                    int coma = texto.IndexOf(',');
                    if (coma < 0 || !int.TryParse(texto.Substring(0, coma), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int para)) continue;
                    string resto = texto.Substring(coma + 1);
                    Socio otro = null;
                    lock (candado)
                    {
                        if (para == Red.Control && resto == "1") sala.Empezada = true;
                        else if (para >= 1 && para <= 7) otro = sala.Invitados[para];
                    }
                    if (otro != null) await otro.Mandar(resto);
                }
            }
            finally
            {
                // Se fue el anfitrión: la sala se acaba y cada invitado recibe 904.
                var quedan = new List<Socio>();
                lock (candado)
                {
                    sala.Cerrada = true;
                    abiertas.Remove(codigo);
                    for (int n = 1; n <= 7; n++)
                        if (sala.Invitados[n] != null) { quedan.Add(sala.Invitados[n]); sala.Invitados[n] = null; }
                }
                foreach (var i in quedan) { await i.Mandar(Red.SeFueElAnfitrion.ToString()); await i.Cerrar(); }
            }
        }

        private static async Task Entrar(Socio yo, string codigo, CancellationToken corte)
        {
            Sala sala;
            int numero = 0, motivo = 0;
            lock (candado)
            {
                if (!abiertas.TryGetValue(codigo, out sala)) motivo = Red.NoExiste;
                else if (sala.Empezada) motivo = Red.YaEmpezo;
                else
                {
                    // El número libre más bajo; con 7 invitados y el anfitrión ya son 8.
                    for (int n = 1; n <= 7 && numero == 0; n++) if (sala.Invitados[n] == null) numero = n;
                    if (numero == 0) motivo = Red.Llena;
                    else sala.Invitados[numero] = yo;
                }
            }
            if (motivo != 0) { await yo.Mandar(Red.Rechazado + "," + motivo); return; }
            try
            {
                await yo.Mandar(Red.Bienvenido.ToString());
                string texto;
                while ((texto = await yo.Recibir(corte)) != null)
                {
                    if (texto.Length == 0) continue;
                    Socio anfitrion;
                    lock (candado) anfitrion = sala.Cerrada || sala.Invitados[numero] != yo ? null : sala.Anfitrion;
                    if (anfitrion == null) break;
                    await anfitrion.Mandar(numero + "," + texto);
                }
            }
            finally
            {
                Socio anfitrion = null;
                lock (candado)
                {
                    if (sala.Invitados[numero] == yo)
                    {
                        sala.Invitados[numero] = null;
                        if (!sala.Cerrada) anfitrion = sala.Anfitrion;
                    }
                }
                if (anfitrion != null) await anfitrion.Mandar(Red.Sale + "," + numero);
            }
        }
    }
}
