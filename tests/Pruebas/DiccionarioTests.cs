/*
 * Loads small word lists with Diccionario.Cargar and checks how lines are read, how Buscar folds
 * plurals, feminines and articles, how Sugerir ranks near spellings, and that words added at run
 * time leave Red.Version unchanged. The shared Lista holds every line form the tests use: a //
 * comment, a ! line, [Category] headers with a group word, heads with |-separated alternates, a ~
 * tag, and a line with no colon that must yield one warning.
 */
using System.Linq;
using Xunit;

namespace Termo.Pruebas
{
    // El formato de la lista, la búsqueda por plural y femenino, las sugerencias y lo agregado.
    public class DiccionarioTests
    {
        private const string Lista = "// una lista de prueba\n! rápido\n[Animales] animal\n"
            + "gato|minino|michi: bigote ratón ~tejado rápido minino\nperro: hueso michi\nsin dos puntos\n"
            + "ratón: queso gatos huesos\n[Comida] comida\npapa: patata\n[Familia] familia\npadre|papá: madre\n"
            + "[Cosas] cosa\nluz: lámpara\n";

        [Fact]
        public void La_lista_da_categorias_otros_nombres_y_etiquetas()
        {
            var dic = Diccionario.Cargar(Lista);
            Palabra gato = dic.Buscar("gato"), raton = dic.Buscar("ratón"), tejado = dic.Buscar("tejado");
            // Only the head before each colon is listed, in file order, so the alternates minino
            // and michi are absent; "ratón" is listed because of its own later line.
            Assert.Equal(new[] { "gato", "perro", "ratón", "papa", "padre", "luz" }, dic.Secretas.Select(p => p.Nombre));
            Assert.Equal(new[] { "Animales", "Comida" }, new[] { gato.Categoria, dic.Buscar("papa").Categoria });
            Assert.Contains("sin dos puntos", Assert.Single(dic.Avisos));

            // Otro nombre: una palabra aparte, de la misma familia y categoría, que puede ser secreta.
            var michi = dic.Buscar("Michi");
            Assert.NotSame(gato, michi);
            Assert.Same(gato, michi.Familia);
            Assert.True(michi.PuedeSerSecreta);
            Assert.Equal("Animales", michi.Categoria);
            // "papá" no se pierde aunque sin acento sea "papa".
            Assert.Same(dic.Buscar("padre"), dic.Buscar("papá").Familia);

            // Etiquetas: las del grupo y las propias (aunque se definan más abajo), por cabeza de
            // familia, sin la propia palabra; la de "~" fuera de las llaves.
            Assert.Contains(dic.Buscar("animal").Id, gato.Grupo);
            Assert.True(raton.PuedeSerSecreta);
            // Tags resolve to family heads: perro's "michi" gives gato, and so does ratón's plural
            // "gatos".
            Assert.Contains(raton.Id, gato.Propias);
            Assert.Contains(tejado.Id, gato.Propias);
            Assert.DoesNotContain(gato.Id, gato.Propias);
            Assert.Equal(new[] { tejado.Id }, gato.SinLlave);
            Assert.Contains(gato.Id, dic.Buscar("perro").Propias);
            Assert.Contains(gato.Id, raton.Propias);
            Assert.NotSame(dic.Buscar("hueso"), dic.Buscar("huesos"));
            // The ! line makes "rápido" a non-noun, while an ordinary tag such as "bigote" counts
            // as a noun.
            Assert.False(dic.Buscar("rápido").EsSustantivo);
            Assert.True(dic.Buscar("bigote").EsSustantivo);
        }

        [Fact]
        public void Buscar_encuentra_plurales_y_femeninos()
        {
            var dic = Diccionario.Cargar(Lista);
            var escritos = new[] { "Gatos", "gata", "las gatas", "PERRAS", "ratones", "luces", "caballo", "  " };
            // "las gatas" loses its article, feminine and plural, and "luces" maps back to "luz";
            // unknown or blank input gives null.
            Assert.Equal(new[] { "gato", "gato", "gato", "perro", "ratón", "luz", null, null }, escritos.Select(e => dic.Buscar(e)?.Nombre));
        }

        [Fact]
        public void Sugerir_ordena_por_distancia_inicial_y_si_puede_ser_secreta()
        {
            var dic = Diccionario.Cargar("[Cosas] cosa\ngato: mata\npato: rato\n");
            // All four words are one letter from "mato", so ties decide: mata shares the initial,
            // gato and pato can be secret, and rato cannot; a limit of 0 returns every match.
            Assert.Equal(new[] { "mata", "gato", "pato" }, dic.Sugerir("mato", 3));
            Assert.Equal(new[] { "mata", "gato", "pato", "rato" }, dic.Sugerir("mato", 0));
            Assert.Empty(dic.Sugerir("ma", 3));
            Assert.Empty(dic.Sugerir("zzzzzz", 3));
        }

        [Fact]
        public void Las_palabras_agregadas_no_cambian_la_version()
        {
            var dic = Diccionario.Cargar(Lista);
            int version = Red.Version(dic);
            Assert.Equal(version, Red.Version(Diccionario.Cargar(Lista)));

            // An AI word already known through a plural or feminine returns the existing entry,
            // and one-letter input gives null.
            Assert.Same(dic.Buscar("gato"), dic.AgregarDeIA("gatas"));
            Assert.Null(dic.AgregarDeIA("x"));
            var cebra = dic.AgregarDeIA("cebra");
            Assert.Same(cebra, dic.Buscar("cebras"));
            Assert.True(cebra.EsSustantivo);
            Assert.False(cebra.PuedeSerSecreta);
            Assert.False(dic.AgregarDePrueba("perros"));
            Assert.False(dic.AgregarDePrueba("y"));
            Assert.True(dic.AgregarDePrueba("veloz"));
            Assert.False(dic.Buscar("veloz").EsSustantivo);
            Assert.False(dic.AgregarDePrueba("veloz"));

            // Additions keep the version, but any change to the list text, whether dropping the !
            // line or adding a head, changes it.
            Assert.Equal(version, Red.Version(dic));
            Assert.NotEqual(version, Red.Version(Diccionario.Cargar(Lista.Replace("! rápido\n", ""))));
            Assert.NotEqual(version, Red.Version(Diccionario.Cargar(Lista + "sol: luz\n")));
        }
    }
}
