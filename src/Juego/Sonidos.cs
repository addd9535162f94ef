/*
 * Builds each effect as a mono 44.1 kHz clip of equal-length tones played back to back through one
 * AudioSource. Iniciar must run first: before it, or while Encendido is false, Tocar plays
 * nothing.
 */
using UnityEngine;

namespace Termo.Juego
{
    // Efectos de sonido armados al vuelo: cada efecto es una serie de tonos cortos.
    public class Sonidos : MonoBehaviour
    {
        public bool Encendido = true;
        private AudioSource bocina;

        public void Iniciar()
        {
            bocina = gameObject.AddComponent<AudioSource>();
            bocina.playOnAwake = false;
        }

        public void Temperatura(int pct)
        {
            // Pitch doubles every 50 points: 0 → 220 Hz, 50 → 440 Hz, 100 → 880 Hz. The second
            // tone is 1.25 times higher.
            float nota = 220f * Mathf.Pow(2f, pct / 50f);
            Tocar(0.09f, nota, nota * 1.25f);
        }

        public void Toque() { Tocar(0.05f, 520); }
        public void Moneda() { Tocar(0.07f, 988, 1319); }
        public void Error() { Tocar(0.12f, 196, 147); }
        public void Ganar() { Tocar(0.13f, 523, 659, 784, 1047, 784, 1047); }
        public void Perder() { Tocar(0.22f, 392, 330, 262, 196); }

        private void Tocar(float cadaUna, params float[] notas)
        {
            if (!Encendido || bocina == null || !Application.isPlaying) return;
            // Samples per tone; for example, 0.09 s gives 3969.
            int largo = (int)(44100 * cadaUna);
            var muestras = new float[largo * notas.Length];
            for (int n = 0; n < notas.Length; n++)
                for (int i = 0; i < largo; i++)
                {
                    float t = i / 44100f;
                    // Rises over the first 300 samples (about 7 ms) and then fades linearly to
                    // zero by the tone's end.
                    float aire = Mathf.Min(1f, i / 300f) * (1f - (float)i / largo);
                    // Fundamental plus its octave at a quarter strength; the 0.22 scale keeps the
                    // peak near 0.27.
                    float onda = Mathf.Sin(2 * Mathf.PI * notas[n] * t) + 0.25f * Mathf.Sin(4 * Mathf.PI * notas[n] * t);
                    muestras[n * largo + i] = onda * aire * 0.22f;
                }
            var clip = AudioClip.Create("tono", muestras.Length, 1, 44100, false);
            clip.SetData(muestras, 0);
            bocina.PlayOneShot(clip);
            // The clip is destroyed half a second after its playing time would end.
            Object.Destroy(clip, muestras.Length / 44100f + 0.5f);
        }
    }
}
