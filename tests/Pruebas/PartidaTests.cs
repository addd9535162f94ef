/*
 * Tests a single-player Partida that Nueva builds from a five-word list, with the concept measurer
 * behind a cache and a fixed seed of 3. The cases cover rejected guesses, the price of each hint
 * in fichas, when Arriesgar opens, and the points for a win, a risk or a surrender. Each case
 * builds its own Partida, so fichas, intentos and historial start fresh every time.
 */
using System;
using Xunit;

namespace Termo.Pruebas
{
    // Una partida sola: lo que se rechaza, lo que cuestan las pistas, arriesgar y los puntos.
    public class PartidaTests
    {
        private const string Lista = "[Animales] animal\ngato: bigote ratón maullido garra\nperro: hueso ladrido collar\n"
            + "oso_polar: hielo nieve\n[Frutas] fruta\nmanzana: árbol gusano\n";

        /// <summary>
        /// Defaults to Normal and gato; every call loads a new Diccionario, so no state leaks
        /// between games.
        /// </summary>
        private static Partida Nueva(Dificultad dificultad = Dificultad.Normal, string secreta = "gato")
        {
            var dic = Diccionario.Cargar(Lista);
            return new Partida(dic, new MedidorConCache(dic, new MedidorConceptos(dic)), dic.Buscar(secreta), dificultad, semilla: 3);
        }

        [Fact]
        public void Rechaza_vacia_desconocida_con_sugerencias_y_repetida()
        {
            var p = Nueva();
            // Input with no letters is a format error rather than an unknown word.
            Assert.Equal(Motivos.Formato, p.Probar("  ¿? ").Motivo);
            // perrp is one edit away from perro, which is offered as the only suggestion and
            // quoted in the message.
            var desconocida = p.Probar("perrp");
            Assert.Equal(Motivos.Desconocida, desconocida.Motivo);
            Assert.Equal(new[] { "perro" }, desconocida.Sugerencias);
            Assert.Contains("¿Quisiste decir: perro?", desconocida.Mensaje);
            // qwxyz is near no list word and gets no suggestions.
            Assert.Empty(p.Probar("qwxyz").Sugerencias);
            Assert.True(p.Probar("perro").Valida);
            // Perras counts as a repeat of perro, so variants fold together before the duplicate
            // check; the rejected tries leave Intentos at 1.
            Assert.Equal(Motivos.Repetida, p.Probar("Perras").Motivo);
            Assert.Equal(1, p.Intentos);
            // A keyword that is not itself a list entry is refused as a secret by the constructor.
            Assert.Throws<ArgumentException>(() => new Partida(p.Diccionario, p.Medidor, p.Diccionario.Buscar("bigote"), Dificultad.Normal));
        }

        [Fact]
        public void Cada_pista_cuesta_lo_suyo_y_se_da_una_sola_vez()
        {
            var p = Nueva();
            // Normal starts with 10 fichas, and the prices follow: letters 1 (10→9), category 2
            // (9→7), first letter 3 (7→4), each close word 2.
            Assert.Equal("Tiene 4 letras.", p.PistaLetras().Mensaje);
            Assert.Equal(9, p.Fichas);
            // A one-shot hint asked twice is refused and charges nothing.
            Assert.False(p.PistaLetras().Valida);
            Assert.Equal("Animales.", p.PistaCategoria().Mensaje);
            Assert.Equal(7, p.Fichas);
            Assert.False(p.PistaCategoria().Valida);
            Assert.Equal("Empieza con la letra G.", p.PistaPrimeraLetra().Mensaje);
            Assert.Equal(4, p.Fichas);
            Assert.False(p.PistaPrimeraLetra().Valida);
            // La cercana se repite, cada vez más caliente, hasta quedarse sin fichas.
            var primera = p.PistaCercana();
            Assert.Equal(2, p.Fichas);
            // The second close word must score higher than the first.
            Assert.True(p.PistaCercana().Registro.Puntaje > primera.Registro.Puntaje);
            Assert.Equal(0, p.Fichas);
            Assert.False(p.PistaCercana().Valida);
            // Only the two close words enter Historial, and no hint counts as an attempt.
            Assert.Equal(2, p.Historial.Count);
            Assert.Equal(0, p.Intentos);

            // Sin fichas bastantes no se cobra ni se gasta la pista.
            var dificil = Nueva(Dificultad.Dificil, "oso_polar");
            // oso_polar counts 8 letters without the underscore and is flagged as several words.
            Assert.Equal("Tiene 8 letras (en varias palabras).", dificil.PistaLetras().Mensaje);
            dificil.PistaCategoria();
            dificil.PistaCercana();
            Assert.Equal(1, dificil.Fichas);
            // In Dificil these three hints leave 1 ficha, so the first-letter hint is refused, not
            // marked as given and not charged.
            Assert.False(dificil.PistaPrimeraLetra().Valida);
            Assert.False(dificil.YaDioInicial);
            Assert.Equal(1, dificil.Fichas);
        }

        [Fact]
        public void Arriesgar_se_abre_al_95_y_fallar_cuesta_tres_fichas()
        {
            var p = Nueva();
            // Arriesgar stays locked before any guess and after perro, which scores under the
            // threshold.
            Assert.False(p.Arriesgar("gato").Valida);
            p.Probar("perro");
            Assert.False(p.Arriesgar("gato").Valida);
            // bigote crosses 95 and unlocks it, and Historial must list bigote ahead of perro.
            p.Probar("bigote");
            Assert.True(p.Desbloqueado);
            Assert.Equal("bigote", p.Historial[0].Palabra.Nombre);
            var fallo = p.Arriesgar("manzana");
            Assert.Equal(Tipo.Arriesgo, fallo.Registro.Tipo);
            // A wrong risk costs 3 fichas, from 10 to 7, and the game goes on.
            Assert.Equal(7, p.Fichas);
            Assert.False(p.Terminada);
            p.Arriesgar("gato");
            Assert.True(p.Adivinada);
            Assert.True(p.PorArriesgo);
            // The expected value is (1000 - 60 + 350) * 2 = 2580: 7 fichas remain after the failed
            // risk, and winning by risk doubles the total.
            Assert.Equal((1000 - 20 * 3 + 50 * 7) * 2, p.Puntos);

            var pobre = Nueva(Dificultad.Dificil);
            pobre.Probar("bigote");
            pobre.PistaPrimeraLetra();
            pobre.PistaLetras();
            // In Dificil, after bigote and two hints, too few fichas remain, so the risk is
            // refused with a message, not counted, and the game stays open.
            Assert.Equal("Para arriesgar necesitas 3 fichas.", pobre.Arriesgar("gato").Mensaje);
            Assert.Equal(1, pobre.Intentos);
            Assert.False(pobre.Terminada);
        }

        [Fact]
        public void Ganar_da_puntos_arriesgando_el_doble_y_rendirse_cero()
        {
            var probando = Nueva();
            probando.Probar("bigote");
            // Gatos is accepted as an exact hit on gato, with plural and capital folded.
            Assert.Equal("¡EXACTO! Era «gato».", probando.Probar("Gatos").Mensaje);
            Assert.True(probando.Adivinada);
            Assert.False(probando.PorArriesgo);
            // 1000 - 20 + 50 * 10 = 1480, with all 10 fichas unspent.
            Assert.Equal(1000 - 20 + 50 * 10, probando.Puntos);
            // After a win, further guesses are refused and Rendirse leaves the points as they are.
            Assert.False(probando.Probar("perro").Valida);
            probando.Rendirse();
            Assert.Equal(1480, probando.Puntos);

            var arriesgando = Nueva();
            arriesgando.Probar("bigote");
            arriesgando.Arriesgar("gato");
            // The same path won by risk doubles to 2960.
            Assert.Equal(2 * 1480, arriesgando.Puntos);

            var rendida = Nueva();
            rendida.Probar("perro");
            // Surrendering ends the game with 0 points, and later hints are refused.
            rendida.Rendirse();
            Assert.True(rendida.Terminada);
            Assert.False(rendida.Adivinada);
            Assert.Equal(0, rendida.Puntos);
            Assert.False(rendida.PistaLetras().Valida);
        }
    }
}
