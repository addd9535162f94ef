/*
 * Builds a thermometer face out of UI panels and animates it. Crear makes the box and calls Armar,
 * which lays out the tube, ticks, liquid, bulb, eyes, mouth and optional labels, then sets the
 * level to zero. Poner sets the target in hundredths of a percent. Each frame, Update eases the
 * shown level toward the target, repaints through Pintar, moves the box around its saved position
 * and blinks the eyes.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Termo.Juego
{
    // El termómetro con cara: tubo, líquido que sube y cambia de color, boca según el calor y ojos
    // que parpadean; tiembla al acercarse al calor y salta al llegar. Solo dibuja; lo que mide lo
    // decide quien use el termómetro.
    public class Termometro : MonoBehaviour
    {
        private const float Alto = 470;

        private RectTransform todo, liquido, ojoI, ojoD;
        private Image colorLiquido, colorBola, boca;
        private Text numero, nombre;
        /// <summary>
        /// Position at build time; Update adds its bobbing and shaking offsets to this and never
        /// accumulates them.
        /// </summary>
        private Vector2 sitio;
        /// <summary>
        /// nivel is the shown percentage and meta the target; Pintar uses nivel for the height and
        /// number, and meta for the mouth and name.
        /// </summary>
        private float nivel, meta;

        public static Termometro Crear(Transform padre, float x, float y, float escala = 1f, bool conLetras = true)
        {
            var caja = Ui.Caja(padre, "termometro", x, y, 300, 820);
            caja.localScale = Vector3.one * escala;
            var t = caja.gameObject.AddComponent<Termometro>();
            t.Armar(caja, conLetras);
            return t;
        }

        private void Armar(RectTransform r, bool conLetras)
        {
            todo = r;
            sitio = r.anchoredPosition;
            Ui.Panel(r, 95, 0, 110, Alto + 80, Arte.Blanco);
            Ui.Panel(r, 108, 13, 84, Alto + 60, Arte.Oscuro);
            // Nine ticks at tenths of the tube height; the fifth one is longer.
            for (int i = 1; i < 10; i++)
                Ui.Panel(r, 212, 30 + i * Alto / 10, i % 5 == 0 ? 44 : 26, 6, Arte.Gris);
            Ui.Panel(r, 70, 34, 160, 7, Arte.Amarillo);
            Ui.Texto(r, 0, 12, 62, 50, "95", 30, Arte.Amarillo, TextAnchor.MiddleRight, true);

            Ui.Panel(r, 35, 460, 230, 230, Arte.Blanco, Arte.Circulo);
            // Líquido va ATRÁS de la cara.
            var lq = Ui.Caja(r, "liquido", 118, 0, 64, 100); lq.pivot = new Vector2(0, 0); lq.anchoredPosition = new Vector2(118, -520);
            colorLiquido = lq.gameObject.AddComponent<Image>(); colorLiquido.sprite = Arte.Redondo; colorLiquido.type = Image.Type.Sliced; colorLiquido.raycastTarget = false;
            liquido = lq;
            colorBola = Ui.Panel(r, 50, Alto + 5, 200, 200, Arte.Azul, Arte.Circulo);
            ojoI = Ojo(r, 92); ojoD = Ojo(r, 166);
            boca = Ui.Panel(r, 105, 590, 90, 45, Arte.Oscuro, Arte.Seria);

            if (conLetras)
            {
                numero = Ui.Texto(r, -20, 700, 340, 80, "0.00 %", 60, Arte.Blanco, TextAnchor.MiddleCenter, true);
                nombre = Ui.Texto(r, 0, 775, 300, 50, "Helado", 38, Arte.Gris, TextAnchor.MiddleCenter, true);
            }
            Poner(0, true);
        }

        private RectTransform Ojo(Transform padre, float x)
        {
            var ojo = Ui.Panel(padre, x, 532, 44, 50, Arte.Blanco, Arte.Circulo);
            Ui.Panel(ojo.transform, 12, 15, 22, 24, Arte.Oscuro, Arte.Circulo);
            return ojo.rectTransform;
        }

        /// <summary>
        /// For example, 9550 becomes 95.5. Outside play mode, or with deGolpe, the level jumps at
        /// once instead of easing.
        /// </summary>
        public void Poner(int centesimas, bool deGolpe = false)
        {
            meta = centesimas / 100f;
            if (deGolpe || !Application.isPlaying) { nivel = meta; Pintar(); }
        }

        private void Pintar()
        {
            // The colour stays capped at 99 until the target is 100 and the shown level has
            // essentially arrived, so the hottest colour appears only on arrival.
            var color = Arte.Calor(meta >= 100 && nivel > 99.995f ? 100f : Mathf.Min(nivel, 99f));
            // Height runs from 50 at 0 % to 505 at 100 %.
            liquido.sizeDelta = new Vector2(64, 50 + 455f * nivel / 100f);
            colorLiquido.color = color;
            colorBola.color = color;
            // A target from 80 up to below 100 shows surprise, 40 or more a smile (100 included),
            // 20 or more a serious mouth, and anything lower a sad one.
            boca.sprite = meta >= 80f && meta < 100f ? Arte.Asombro : meta >= 40f ? Arte.Sonrisa : meta >= 20f ? Arte.Seria : Arte.Triste;
            if (numero != null)
            {
                numero.text = nivel.ToString("0.00", CultureInfo.InvariantCulture) + " %";
                nombre.text = Partida.Temperatura(Mathf.RoundToInt(meta * 100));
                nombre.color = meta > 0 ? color : Arte.Gris;
            }
        }

        private void Update()
        {
            if (nivel != meta)
            {
                // Speed is 20 %/s plus 2.5 times the remaining gap; a gap of 40 moves at 120 %/s.
                // MoveTowards stops exactly on the target.
                nivel = Mathf.MoveTowards(nivel, meta, Time.deltaTime * (20f + Mathf.Abs(meta - nivel) * 2.5f));
                Pintar();
            }
            float t = Time.time;
            var mueve = new Vector2(0, Mathf.Sin(t * 1.8f) * 6f);
            // At 100 the box bounces up to 30 units. From 70 it shakes sideways, with an amplitude
            // growing from 0.7 at 70 to about 4.8 at 99.
            if (meta >= 100f) mueve.y = Mathf.Abs(Mathf.Sin(t * 6f)) * 30f;
            else if (meta >= 70f) mueve.x = Mathf.Sin(t * 55f) * (meta - 65) * 0.14f;
            todo.anchoredPosition = sitio + mueve;
            // Eyes are squashed for 0.12 s out of every 3.7 s.
            float aplasta = Mathf.Repeat(t, 3.7f) < 0.12f ? 0.12f : 1f;
            var parpadeo = new Vector3(1f, aplasta, 1f);
            ojoI.localScale = ojoD.localScale = parpadeo;
        }
    }
}
