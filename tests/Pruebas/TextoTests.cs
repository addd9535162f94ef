/*
 * Tests the static text helpers that match what a player types against the list: UnaPalabra for
 * single-word input, Normalizar for the list's key form, EsVariante for related forms and
 * Distancia for edit distance, plus Escala.Curva for piecewise mapping. Each test is a table of
 * inputs and expected outputs compared in one assertion.
 */
using System.Linq;
using Xunit;

namespace Termo.Pruebas
{
    // Lo escrito contra la lista: una palabra, su forma normal, sus variantes, la distancia.
    public class TextoTests
    {
        [Fact]
        public void Una_palabra_quita_articulo_y_signos_y_rechaza_lo_demas()
        {
            string a24 = new string('a', 24);
            // Articles and edge punctuation go, a combining accent becomes ó, 24 letters is the
            // longest accepted, and two words, one letter, digits or a leading ¡ give empty.
            var casos = new[] { ("La Mesa!", "mesa"), ("  CAMIÓN?. ", "camión"), ("camio\u0301n", "camión"), (a24, a24),
                ("gato negro", ""), ("el gato negro", ""), ("x", ""), (a24 + "a", ""), ("r2d2", ""), ("¡hola", ""), (null, "") };
            Assert.Equal(casos.Select(c => c.Item2), casos.Select(c => Texto.UnaPalabra(c.Item1)));
        }

        [Fact]
        public void Normalizar_quita_acentos_y_articulo_y_junta_con_guion_bajo()
        {
            // Lowercases, strips accents but keeps ñ, drops apostrophes and a leading article, and
            // joins words with underscores; a lone el stays, and punctuation alone gives empty.
            var casos = new[] { ("la_Mesa", "mesa"), ("Él_Niño", "niño"), ("la-mesa roja", "mesa_roja"), ("el", "el"),
                ("O'Higgins", "ohiggins"), ("PINGÜINO", "pinguino"), ("¿?", "") };
            Assert.Equal(casos.Select(c => c.Item2), casos.Select(c => Texto.Normalizar(c.Item1)));
        }

        [Fact]
        public void Variantes_son_plural_diminutivo_compuesto_y_mismo_tronco()
        {
            // Plurals, diminutives with spelling changes such as c to qu and z to c, compounds and
            // perro/perra count as variants, while girasol/sol, gato/gata and an empty word do
            // not.
            var si = new[] { ("gatos", "gato"), ("flores", "flor"), ("gatito", "gato"), ("gatitos", "gatos"), ("boca", "boquita"),
                ("pedacito", "pedazo"), ("paraguas", "agua"), ("perro", "perra") };
            var no = new[] { ("girasol", "sol"), ("gato", "gata"), ("mesa", "silla"), ("", "gato") };
            Assert.All(si, c => Assert.True(Texto.EsVariante(c.Item1, c.Item2), c.ToString()));
            Assert.All(no, c => Assert.False(Texto.EsVariante(c.Item1, c.Item2), c.ToString()));
        }

        [Fact]
        public void Distancia_cuenta_cambios_inserciones_y_borrados()
        {
            // Levenshtein distance: swapping two letters costs 2, and kitten to sitting costs 3.
            var casos = new[] { ("mesa", "mesa", 0), ("gato", "pato", 1), ("casa", "casas", 1), ("", "abc", 3), ("abc", "", 3),
                ("ab", "ba", 2), ("kitten", "sitting", 3) };
            Assert.Equal(casos.Select(c => c.Item3), casos.Select(c => Texto.Distancia(c.Item1, c.Item2)));
        }

        [Fact]
        public void La_curva_interpola_por_tramos_y_no_se_sale_de_los_extremos()
        {
            double[] crudo = { 0, 0.5, 1 }, visto = { 0, 80, 100 };
            // Through (0,0), (0.5,80) and (1,100), 0.25 is halfway along the first segment and
            // gives 40, 0.75 gives 90, and inputs outside [0,1] clamp to 0 or 100.
            Assert.Equal(new double[] { 0, 40, 80, 90, 100 }, new[] { -3, 0.25, 0.5, 0.75, 7 }.Select(x => Escala.Curva(x, crudo, visto)));
            // With x = 1 repeated, an input past the last point returns the last value, 50.
            Assert.Equal(50, Escala.Curva(2, new double[] { 0, 1, 1 }, new double[] { 0, 10, 50 }));
        }
    }
}
