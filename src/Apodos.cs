/*
 * Builds two-word nicknames by pairing one entry from each of two fixed lists, with any integer
 * index, negative ones included, wrapped into range.
 */
namespace Termo {
    public static class Apodos {
        public static readonly string[] Primero = {
            "Tigre", "Dragón", "Panda", "Lobo", "Zorro", "Halcón", "Tiburón", "Mapache", "Búho", "Cohete",
            "Cometa", "Rayo", "Robot", "Ninja", "Pirata", "Mago", "Dino", "Pingüino", "Jaguar", "Ajolote"
        };

        public static readonly string[] Segundo = {
            "Veloz", "Genial", "Valiente", "Audaz", "Brillante", "Fugaz", "Real", "Turbo", "Épico", "Feliz",
            "Astral", "Fenomenal", "Invencible", "Estelar", "Gigante", "Jovial", "Total", "Feroz", "Ágil", "Mortal"
        };

        /// <summary>
        /// Gives a result in 0..Length-1 even for negative i: with 20 entries, i = -3 gives -3 % 20
        /// = -3, then 17 % 20 = 17.
        /// </summary>
        public static int Indice(int i, string[] lista) { return ((i % lista.Length) + lista.Length) % lista.Length; }

        public static string Nombre(int a, int b) { return Primero[Indice(a, Primero)] + " " + Segundo[Indice(b, Segundo)]; }
    }
}
