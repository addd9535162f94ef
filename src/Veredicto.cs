/*
 * Holds one judge reply: answered, noun, suitable, word and score.
 */
namespace Termo
{
    public class Veredicto
    {
        public bool Responde;
        public bool Sustantivo;
        public bool Apta;
        public string Palabra;
        public int Puntaje;
    }
}
