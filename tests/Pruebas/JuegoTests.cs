/*
 * Starts the built game as separate processes through Proceso and checks their exit codes, report
 * files and console output. Each run gets a fresh folder. The online tests first start a server on
 * a free port and kill it, with its process tree, in finally even when an assertion fails.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Termo.Pruebas
{
    // El juego arrancado como dice el README: sus propias pruebas (-prueba, -prueba-linea,
    // -prueba-ia) y la consola. Van en una sola clase para no correr a la vez.
    public class JuegoTests
    {
        [Fact]
        public void La_prueba_propia_juega_solo_y_torneo()
        {
            string casa = Proceso.CarpetaNueva();
            string informe = Path.Combine(casa, "informe.txt");
            var (codigo, salida) = Proceso.Juego(casa, "-prueba " + informe);
            Assert.True(codigo == 0, salida);
            // The report's first line must show any number of successes with zero failures and
            // zero errors.
            Assert.Matches(@"^RESULTADO: \d+ bien, 0 mal, 0 errores$", File.ReadLines(informe).First());
        }

        [Fact]
        public void Cuatro_en_linea_y_uno_que_se_va()
        {
            int puerto = Proceso.PuertoLibre();
            var servidor = Proceso.Servidor(puerto);
            try
            {
                string casa = Proceso.CarpetaNueva();
                string[] roles = { "crear", "entrar", "entrar", "desertor" };
                var jugadores = roles.Select((rol, i) =>
                {
                    // Select is lazy, but ToList starts the four in order, so this pause puts a
                    // second between starting the creator and the first joiner.
                    if (i == 1) System.Threading.Thread.Sleep(1000);
                    string suya = Path.Combine(casa, "j" + i);
                    Directory.CreateDirectory(suya);
                    return Proceso.Empezar("stubs/Arranque", suya, "-prueba-linea " + Path.Combine(suya, "informe.txt")
                        + " -rol " + rol + " -codigo K7M2P -servidor ws://127.0.0.1:" + puerto);
                }).ToList();
                for (int i = 0; i < roles.Length; i++)
                {
                    string informe = Path.Combine(casa, "j" + i, "informe.txt");
                    // The failure message carries the role and that player's report, or "sin
                    // informe" when none was written.
                    Assert.True(Proceso.Terminar(jugadores[i], 240000) == 0, roles[i] + ": " + (File.Exists(informe) ? File.ReadAllText(informe) : "sin informe"));
                    Assert.Contains(" 0 mal, 0 errores", File.ReadLines(informe).First());
                }
                string final = File.ReadLines(Path.Combine(casa, "j0", "informe.txt")).First(l => l.StartsWith("FINAL:"));
                // The creator's FINAL line must hold exactly four '|' characters, and exactly one
                // piece must mention "(se fue)".
                Assert.Equal(4, final.Split('|').Length - 1);
                Assert.Single(final.Split('|'), j => j.Contains("(se fue)"));
            }
            finally { servidor.Kill(true); }
        }

        [Fact]
        public void El_juez_del_servidor_acepta_rechaza_y_califica()
        {
            int puerto = Proceso.PuertoLibre();
            var servidor = Proceso.Servidor(puerto);
            try
            {
                string casa = Proceso.CarpetaNueva();
                string informe = Path.Combine(casa, "informe.txt");
                var (codigo, salida) = Proceso.Juego(casa, "-prueba-ia " + informe + " -servidor ws://127.0.0.1:" + puerto);
                Assert.True(codigo == 0, salida);
                Assert.Equal("RESULTADO IA: 0 mal, 0 errores", File.ReadLines(informe).First());
            }
            finally { servidor.Kill(true); }
        }

        [Fact]
        public void El_sonido_elegido_sigue_en_el_siguiente_arranque()
        {
            string casa = Proceso.CarpetaNueva();
            // The first run in this folder sends "sonido" then "salir" and shows NO; the second
            // only quits, yet still shows NO and never SÍ, so the choice outlives the process.
            var primero = Proceso.Juego(casa, "", "sonido", "salir");
            Assert.Equal(0, primero.Codigo);
            Assert.Contains("[sonido] SONIDO: NO", primero.Salida);
            var segundo = Proceso.Juego(casa, "", "salir");
            Assert.Equal(0, segundo.Codigo);
            Assert.Contains("[sonido] SONIDO: NO", segundo.Salida);
            Assert.DoesNotContain("SONIDO: SÍ", segundo.Salida);
        }
    }
}
