/*
 * Drops 140 confetti pieces: Armar gives each a random position and velocity, then Update moves
 * and spins them every frame, doing nothing before Armar runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Termo.Juego
{
    /// <summary>Confeti sobre la victoria: 140 papelitos de colores que caen y giran.</summary>
    public class Confeti : MonoBehaviour
    {
        private RectTransform[] papeles;
        private Vector2[] velocidad;

        public void Armar()
        {
            papeles = new RectTransform[140];
            velocidad = new Vector2[140];
            Color[] colores = { Arte.Amarillo, Arte.Rojo, Arte.Azul, Arte.Verde, Arte.Naranja, Arte.Blanco };
            for (int i = 0; i < 140; i++)
            {
                // Index modulo 6 cycles the colors in order.
                var p = Ui.Panel(transform, Random.Range(0f, 1920f), Random.Range(-900f, -20f), 16, 26, colores[i % colores.Length]);
                papeles[i] = p.rectTransform;
                // Vertical speed is always negative, so every piece moves down.
                velocidad[i] = new Vector2(Random.Range(-60f, 60f), Random.Range(-460f, -220f));
            }
        }

        void Update()
        {
            if (papeles == null) { return; }
            for (int i = 0; i < papeles.Length; i++)
            {
                papeles[i].anchoredPosition += velocidad[i] * Time.deltaTime;
                // Spin follows sideways drift: an x of 30 turns 120 degrees per second.
                papeles[i].Rotate(0, 0, velocidad[i].x * 4 * Time.deltaTime);
            }
        }
    }
}
