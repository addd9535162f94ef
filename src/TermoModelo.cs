/*
 * Game enumerations for difficulty, round phases and entry kinds, plus a judge contract that
 * delivers its Veredicto through a callback instead of a return value.
 */
namespace Termo
{
    public enum Dificultad
    {
        Facil   = 0,
        Normal  = 1,
        Dificil = 2,
    }

    public enum Fase
    {
        Sobres         = 0,
        Pistas         = 1,
        PistasCerradas = 2,
        Adivinanza     = 3,
        Resultado      = 4,
        Final          = 5,
    }

    public enum Tipo
    {
        Intento  = 0,
        Pista    = 1,
        Arriesgo = 2,
    }

    public interface IJuez
    {
        void Preguntar(string palabra, string secreta, System.Action<Veredicto> listo);
    }
}
