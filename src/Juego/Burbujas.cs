/*
 * Keeps 22 faint circles drifting upward: Armar creates them once, then Update moves each by its
 * own speed every frame and wraps it back down.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Termo.Juego
{
    /// <summary>Flujo en la portada: 22 círculos tenues suben sin parar de un borde al otro.</summary>
    public class Burbujas : MonoBehaviour
    {
        private RectTransform[] bolas;
        private float[] rapidez;

        public void Armar()
        {
            bolas = new RectTransform[22];
            rapidez = new float[22];
            // Seed 5 gives the same sizes, colors, positions and speeds on every call.
            var r = new System.Random(5);
            for (int i = 0; i < bolas.Length; i++)
            {
                float d = 30 + r.Next(150);
                Color c = Arte.Calor(r.Next(99));
                c.a = 0.07f;
                bolas[i] = Ui.Panel(transform, r.Next(1920), r.Next(1080), d, d, c, Arte.Circulo).rectTransform;
                // Speeds range from 12 to 51 units per second.
                rapidez[i] = 12 + r.Next(40);
            }
        }

        void Update()
        {
            if (bolas == null) { return; }
            for (int i = 0; i < bolas.Length; i++)
            {
                Vector2 p = bolas[i].anchoredPosition;
                p.y += rapidez[i] * Time.deltaTime;
                // Past y 200 a circle jumps to -1100, so the flow never runs out.
                if (p.y > 200) { p.y = -1100; }
                bolas[i].anchoredPosition = p;
            }
        }
    }
}
