// Stand-in for the game's room server and AI judge: relays the rooms and answers /ia.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Termo.Servidor
{
    public static class Programa
    {
        // dotnet run --project stubs/Servidor -- --urls http://127.0.0.1:5080
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var juez = Juez.Cargar(Path.Combine(AppContext.BaseDirectory, "datos"));

            var app = builder.Build();
            app.UseWebSockets();
            app.Map("/sala/{codigo}", (HttpContext c, string codigo) => Salas.Atender(c, codigo));
            app.MapGet("/ia", (HttpContext c) => juez.Responder(c.Request.Query["palabra"], c.Request.Query["secreta"]));
            app.Run();
        }
    }
}
