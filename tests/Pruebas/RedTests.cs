/*
 * Checks the wire helpers. Red packs words into an int array read back with a moving index and
 * cleans room codes, Conexion parses comma-separated integer messages, and JuezIA turns the
 * judge's JSON reply into a Veredicto.
 */
using System;
using System.Linq;
using Termo.Juego;
using Xunit;

namespace Termo.Pruebas
{
    // Lo que viaja por la red: palabras en números, códigos de sala, mensajes y respuestas del juez.
    public class RedTests
    {
        [Fact]
        public void Poner_y_Leer_van_y_vuelven_y_lo_malo_se_rechaza()
        {
            // Four words, including null and a 50-letter word, go into one array that Leer walks
            // by advancing k.
            var m = Red.ConPalabras("Árbol", null, new string('a', 50), "oso polar");
            int k = 0;
            var leidas = Enumerable.Range(0, 4).Select(_ => Red.Leer(m, ref k)).ToArray();
            // Reading back lowercases, keeps null, cuts to 40 letters and keeps the space; k must
            // end exactly at the array length.
            Assert.Equal(new[] { "árbol", null, new string('a', 40), "oso polar" }, leidas);
            Assert.Equal(m.Length, k);
            k = 0;
            // The Oculta marker reads as the placeholder text.
            Assert.Equal("(otra palabra)", Red.Leer(new[] { Red.Oculta }, ref k));
            // A length of 41, a negative value, a length longer than the data, a digit, a capital
            // or code 300 must each throw IndexOutOfRangeException.
            foreach (var malo in new[] { new[] { 41 }, new[] { -3 }, new[] { 2, 'a' }, new[] { 1, '1' }, new[] { 1, 'A' }, new[] { 1, 300 } })
            {
                k = 0;
                Assert.Throws<IndexOutOfRangeException>(() => Red.Leer(malo, ref k));
            }
        }

        [Fact]
        public void El_codigo_de_sala_se_limpia_y_necesita_cinco_signos()
        {
            var escritos = new[] { "ab-c d2", " k7m2p ", "abcd", "abcd23", "ABCD1", null };
            // Dashes and spaces are dropped and letters uppercased; four or six signs give empty,
            // and so do ABCD1 and null.
            Assert.Equal(new[] { "ABCD2", "K7M2P", "", "", "", "" }, escritos.Select(Red.LimpiarCodigo));
        }

        [Fact]
        public void Un_mensaje_son_enteros_con_comas_o_nada()
        {
            Assert.Equal(new[] { 10, -1, 3 }, Conexion.Leer("10,-1,3"));
            Assert.Equal(new[] { 5 }, Conexion.Leer("+5"));
            // A leading plus is accepted, but letters, empty fields, spaces or a value beyond int
            // range give null.
            Assert.All(new[] { "1,x", "1,,2", "1, 2", "99999999999" }, s => Assert.Null(Conexion.Leer(s)));
        }

        [Fact]
        public void El_juez_contesta_solo_con_sustantivo_apta_y_puntaje_si_se_pide()
        {
            // With the score requested, the word and puntaje are read as sent.
            var v = JuezIA.Leer("{\"sustantivo\": true, \"apta\":false, \"palabra\":\"Gato\", \"puntaje\": 9600}", true);
            Assert.Equal((true, true, false, "Gato", 9600), (v.Responde, v.Sustantivo, v.Apta, v.Palabra, v.Puntaje));
            // With the flag false, this 25-letter palabra comes back null and the score 0, while
            // the reply still counts.
            v = JuezIA.Leer("{\"sustantivo\":false,\"apta\":true,\"palabra\":\"" + new string('a', 25) + "\"}", false);
            Assert.Equal((true, false, true, (string)null, 0), (v.Responde, v.Sustantivo, v.Apta, v.Palabra, v.Puntaje));
            // Missing puntaje when requested, missing sustantivo, or text that is not JSON all
            // give Responde false.
            Assert.False(JuezIA.Leer("{\"sustantivo\":true,\"apta\":true}", true).Responde);
            Assert.False(JuezIA.Leer("{\"apta\":true}", false).Responde);
            Assert.False(JuezIA.Leer("no es json", false).Responde);
        }
    }
}
