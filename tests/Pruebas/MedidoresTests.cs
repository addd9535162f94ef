/*
 * Tests the three scoring sources against a small word list. MedidorConceptos ranks words by the
 * list's families and keywords, MedidorConCache wraps any ITabla and keeps one table per secret
 * word, and MedidorVectores reads a binary vector file and uses concept scores for words it cannot
 * place. xUnit builds a new instance for each test, so every test gets its own Diccionario and its
 * own temporary folder. Dispose deletes that folder recursively, together with every file Archivo
 * wrote. Scores run from 0 to 10000, and the assertions treat 9500 as the line that keywords and
 * close vectors reach and other words stay under.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Termo.Pruebas
{
    // Los medidores: por conceptos de la lista, con caché, y por vectores leídos de un archivo.
    public class MedidoresTests : IDisposable
    {
        /// <summary>
        /// The list puts gato and minino on one entry so they share a family, marks tejado with a
        /// tilde, and gives manzana the word rápido, which also follows the leading !; the tests
        /// below rely on this exact layout for Ids and families.
        /// </summary>
        private const string Lista = "! rápido\n[Animales] animal\ngato|minino: bigote ratón maullido garra ~tejado\n"
            + "perro: hueso ladrido collar correa\nvaca: leche cuerno pasto establo\n[Frutas] fruta\nmanzana: árbol gusano sidra rápido\n";

        private readonly Diccionario dic = Diccionario.Cargar(Lista);
        /// <summary>
        /// A unique folder per test instance keeps files from parallel or earlier tests apart;
        /// Dispose removes it with its contents.
        /// </summary>
        private readonly string carpeta = Directory.CreateTempSubdirectory("termo-vectores").FullName;

        public void Dispose()
        {
            Directory.Delete(carpeta, true);
        }

        // vectores.bin: "TVEC", versión, cuántas, tamaño y, por palabra, su nombre y sus bytes con signo.
        private string Archivo(string cabecera, int version, params (string Nombre, sbyte[] V)[] palabras)
        {
            // A random name per call lets one test write several files, good and malformed, side
            // by side.
            string ruta = Path.Combine(carpeta, Guid.NewGuid().ToString("N"));
            using (var w = new BinaryWriter(File.Create(ruta)))
            {
                // Writing the char array emits the header characters with no length prefix, while
                // names below go through BinaryWriter's length-prefixed string form.
                w.Write(cabecera.ToCharArray());
                w.Write(version);
                w.Write(palabras.Length);
                // The vector size comes from the first word only, so an empty palabras array
                // throws here.
                w.Write(palabras[0].V.Length);
                foreach (var (nombre, v) in palabras)
                {
                    w.Write(nombre);
                    foreach (sbyte b in v) w.Write(b);
                }
            }
            return ruta;
        }

        [Fact]
        public void Conceptos_da_llaves_familia_y_exacta_y_nada_a_lo_agregado_despues()
        {
            var gato = dic.Buscar("gato");
            var med = new MedidorConceptos(dic);
            int[] tabla = med.Calificar(gato);
            // The table is indexed by Palabra.Id, so this maps a word to its score.
            int Nota(string s) => tabla[dic.Buscar(s).Id];
            string[] llaves = { "bigote", "ratón", "maullido", "garra" };
            // Each of gato's four keywords must land between 9520 and 9980, above the 9499 ceiling
            // that every other non-family word gets below.
            Assert.All(llaves, l => Assert.InRange(Nota(l), 9520, 9980));
            // The secret itself scores exactly 10000 and its synonym from the same list entry
            // 9999.
            Assert.Equal(new[] { 10000, 9999 }, new[] { Nota("gato"), Nota("minino") });
            // Every word that is neither in gato's family nor one of its keywords, tejado
            // included, must stay at or below 9499.
            Assert.All(dic.Todas.Where(p => p.Familia != gato && !llaves.Contains(p.Nombre)), p => Assert.InRange(tabla[p.Id], 0, 9499));
            // perro shares the Animales category with gato while manzana is under Frutas, and the
            // same category must rank higher.
            Assert.True(Nota("perro") > Nota("manzana"));

            // A word added after the measurer was built must score 0, both through Parecido and
            // through a fresh cache wrapper.
            var nueva = dic.AgregarDeIA("jirafa");
            Assert.Equal(0f, med.Parecido(nueva, gato));
            Assert.Equal(0, new MedidorConCache(dic, med).Puntaje(nueva, gato));
        }

        /// <summary>
        /// ITabla stub whose first Calificar throws while every later call delegates to Tabla, used
        /// to show that the cache retries after a failure.
        /// </summary>
        private class FallaLaPrimera : ITabla
        {
            public ITabla Tabla;
            private int llamadas;

            public int[] Calificar(Palabra secreta)
            {
                // The post-increment compares the old count, so only the very first call throws.
                return llamadas++ == 0 ? throw new InvalidOperationException("se cayó") : Tabla.Calificar(secreta);
            }
        }

        [Fact]
        public async Task La_cache_calcula_una_vez_por_secreta_y_reintenta_si_fallo()
        {
            Palabra gato = dic.Buscar("gato"), bigote = dic.Buscar("bigote");
            var med = new MedidorConCache(dic, new FallaLaPrimera { Tabla = new MedidorConceptos(dic) });
            // Scoring the secret against itself gives 10000 without building a table, as Calculos
            // still at 0 shows.
            Assert.Equal(10000, med.Puntaje(gato, gato));
            Assert.Equal(0, med.Calculos);
            // The first real computation hits the stub's failure and the exception reaches the
            // caller.
            Assert.ThrowsAny<Exception>(() => med.Puntaje(bigote, gato));
            // Asking again retries instead of replaying the failure and yields a normal keyword
            // score.
            Assert.InRange(med.Puntaje(bigote, gato), 9520, 9980);
            // Llaves must list the synonym first and then the four keywords in any order, so the
            // rest is sorted ordinally before comparing.
            await med.Preparar(gato);
            var llaves = med.Llaves(gato).Select(p => p.Nombre).ToList();
            Assert.Equal("minino", llaves[0]);
            Assert.Equal(new[] { "bigote", "garra", "maullido", "ratón" }, llaves.Skip(1).OrderBy(s => s, StringComparer.Ordinal));
            // Calculos reads 2 here and a different secret raises it to 3, which shows one table
            // per secret.
            Assert.Equal(2, med.Calculos);
            med.Puntaje(gato, dic.Buscar("perro"));
            Assert.Equal(3, med.Calculos);
        }

        [Fact]
        public void Vectores_lee_su_formato_y_rechaza_otro_o_cortado()
        {
            // The names carry an accent, a capital and an underscore, to check that list words
            // find them through normalization.
            string bueno = Archivo("TVEC", 1, ("Árbol", new sbyte[] { 1, -2, 3 }), ("oso_polar", new sbyte[] { 0, 0, 127 }));
            var v = Vectores.Cargar(bueno);
            Assert.Equal(new[] { "Árbol", "oso_polar" }, v.Nombres);
            var otro = Diccionario.Cargar("[X] x\narbol: hoja\noso_polar: hielo\n");
            // arbol finds the vector stored as Árbol and oso polar finds oso_polar, so lookup
            // ignores accents, case and the choice of space or underscore.
            Assert.Equal(new sbyte[] { 1, -2, 3 }, v.De(otro.Buscar("arbol")));
            Assert.Equal(new sbyte[] { 0, 0, 127 }, v.De(otro.Buscar("oso polar")));
            // A list word with no vector gives null rather than throwing.
            Assert.Null(v.De(otro.Buscar("hoja")));

            // A wrong header or a version other than 1 is rejected as InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Vectores.Cargar(Archivo("TVEX", 1, ("gato", new sbyte[] { 1 }))));
            Assert.Throws<InvalidDataException>(() => Vectores.Cargar(Archivo("TVEC", 2, ("gato", new sbyte[] { 1 }))));
            // Dropping the last byte cuts the final vector short, and the loader must report this
            // as InvalidDataException too.
            File.WriteAllBytes(bueno, File.ReadAllBytes(bueno).SkipLast(1).ToArray());
            Assert.Throws<InvalidDataException>(() => Vectores.Cargar(bueno));
        }

        [Fact]
        public void Vectores_ordena_por_cercania_y_sin_vector_o_sin_sustantivo_no_llega_a_95()
        {
            // manzana at (90,10,0) is nearly parallel to gato's (100,0,0), perro is orthogonal,
            // and rápido is identical.
            var v = Vectores.Cargar(Archivo("TVEC", 1, ("gato", new sbyte[] { 100, 0, 0 }), ("manzana", new sbyte[] { 90, 10, 0 }),
                ("perro", new sbyte[] { 0, 100, 0 }), ("rápido", new sbyte[] { 100, 0, 0 })));
            var conceptos = new MedidorConceptos(dic);
            var med = new MedidorVectores(dic, v, conceptos);
            var gato = dic.Buscar("gato");
            int[] tabla = med.Calificar(gato);
            int Nota(string s) => tabla[dic.Buscar(s).Id];

            // The near-parallel vector must score exactly 9990.
            Assert.Equal(9990, Nota("manzana"));
            Assert.InRange(Nota("perro"), 1, 9499);
            // rápido shares gato's vector yet is capped at 9499, and so is bigote, which has no
            // vector, so concept keyword scores do not lift it.
            Assert.Equal(new[] { 9499, 9499 }, new[] { Nota("rápido"), Nota("bigote") });
            Assert.Equal(new[] { 10000, 9999 }, new[] { Nota("gato"), Nota("minino") });
            var vaca = dic.Buscar("vaca");
            // vaca has no vector, so its whole table must equal the concept table.
            Assert.Equal(conceptos.Calificar(vaca), med.Calificar(vaca));
        }
    }
}
