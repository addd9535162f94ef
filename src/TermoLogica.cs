/*
 * Contracts for scoring a guess against a secret word and grading a secret.
 */
using System.Collections.Generic;

namespace Termo
{
    public interface IMedidor
    {
        int Puntaje(Palabra intento, Palabra secreta);
        List<Palabra> Llaves(Palabra secreta);
    }
    public interface ITabla
    {
        int[] Calificar(Palabra secreta);
    }
}
