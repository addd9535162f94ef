/*
 * Keeps one score table per secret word, keyed by its Id and computed on the thread pool by
 * ITabla.Calificar. Preparar starts that work early, while Puntaje and Llaves block on the task's
 * result. A faulted or canceled task is replaced on the next request, and Calculos counts how many
 * tasks were started.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Termo
{
    // Calcula una sola vez, en segundo plano, la tabla de puntajes de cada palabra secreta.
    public class MedidorConCache : IMedidor
    {
        private readonly Diccionario dic;
        private readonly ITabla fuente;
        public int Calculos { get; private set; }
        private readonly Dictionary<int, Task<int[]>> guardadas = new Dictionary<int, Task<int[]>>();

        public MedidorConCache(Diccionario diccionario, ITabla de)
        {
            dic = diccionario;
            fuente = de;
        }

        public Task Preparar(Palabra secreta)
        {
            return Tabla(secreta);
        }

        private Task<int[]> Tabla(Palabra secreta)
        {
            // The lock makes concurrent callers for the same secret share one task instead of
            // starting two.
            lock (guardadas)
            {
                Task<int[]> tarea;
                if (guardadas.TryGetValue(secreta.Id, out tarea) && !tarea.IsFaulted && !tarea.IsCanceled) return tarea;
                Calculos++;
                tarea = Task.Run(() => fuente.Calificar(secreta));
                guardadas[secreta.Id] = tarea;
                return tarea;
            }
        }

        public int Puntaje(Palabra intento, Palabra secreta)
        {
            // Returns Exacta at once for the very same instance, without waiting for the table. An
            // Id beyond the table's length scores 0.
            if (ReferenceEquals(intento, secreta)) return Escala.Exacta;
            var tabla = Tabla(secreta).Result;
            if (intento.Id >= tabla.Length) return 0;
            return tabla[intento.Id];
        }

        // Las palabras que pasan el umbral sin ser variantes de la secreta, de la más cercana a la menos.
        public List<Palabra> Llaves(Palabra secreta)
        {
            var tabla = Tabla(secreta).Result;
            var salida = new List<Palabra>();
            for (int i = 0; i < tabla.Length; i++)
            {
                var p = dic.Todas[i];
                if (!ReferenceEquals(p, secreta) && tabla[i] >= Escala.Umbral && !Texto.EsVariante(p.Clave, secreta.Clave)) salida.Add(p);
            }
            // Sorted by score from highest to lowest, with ties ordered by ascending Id. The
            // scores are read by Id, while the loop above reads them by position in Todas.
            salida.Sort((a, b) => tabla[b.Id] != tabla[a.Id] ? tabla[b.Id].CompareTo(tabla[a.Id]) : a.Id.CompareTo(b.Id));
            return salida;
        }
    }
}
