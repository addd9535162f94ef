/*
 * Builds the game's palette and every sprite from code. Each shape is a per-pixel function that
 * returns white with an alpha coverage value, and Dibujar bakes it into a texture and wraps it in
 * a sprite. Shape properties create their sprite on first read, keep it in a static field and
 * return that same object afterwards. Calor maps a heat percentage onto a gradient of fixed color
 * stops.
 */
using UnityEngine;

namespace Termo.Juego
{
    /// <summary>
    /// Colores y formas. Todo se dibuja por código: cajas con las esquinas
    /// redondas, el círculo del reloj, las caritas. Sin imágenes.
    /// </summary>
    public static class Arte
    {
        // paleta
        public static readonly Color Panel = Hex("#241B4A");
        public static readonly Color PanelClaro = Hex("#342A66");
        public static readonly Color Blanco = Hex("#F7F5FF");
        public static readonly Color Gris = Hex("#B6AEDC");
        public static readonly Color Oscuro = Hex("#17102F");
        public static readonly Color Amarillo = Hex("#FFD166");
        public static readonly Color Rojo = Hex("#EF476F");
        public static readonly Color Azul = Hex("#3A86FF");
        public static readonly Color Verde = Hex("#06D6A0");
        public static readonly Color Naranja = Hex("#FF8C42");
        public static readonly Color Morado = Hex("#7B5CE0");

        /// <summary>
        /// Every palette field and every gradient stop in Calor goes through this parse of an
        /// HTML-style color string by Unity's ColorUtility.
        /// </summary>
        public static Color Hex(string h)
        {
            Color c;
            ColorUtility.TryParseHtmlString(h, out c);
            return c;
        }

        /// <summary>Del azul al rojo según lo caliente que está; verde al llegar a 100.</summary>
        public static Color Calor(float pct)
        {
            // Finds the first stop at or above pct and blends from the previous one. For pct 35
            // the loop stops at i = 2 (45) and returns the midpoint of stops 1 and 2, since
            // InverseLerp(25, 45, 35) is 0.5. Negative values fall in the first segment and clamp
            // to stop 0, and values between 99 and 100 fall through to the last stop.
            if (pct >= 100f) return Verde;
            Color[] paso = { Hex("#4C6FFF"), Hex("#3FC1F0"), Hex("#FFE066"), Hex("#FF9F1C"), Hex("#FF4D3D"), Hex("#E0103A") };
            // Stop positions in percent, paired by index with paso, so both arrays must keep the
            // same length.
            float[] donde = { 0f, 25f, 45f, 62f, 80f, 99f };
            for (int i = 1; i < donde.Length; i++)
                if (pct <= donde[i])
                    return Color.Lerp(paso[i - 1], paso[i], Mathf.InverseLerp(donde[i - 1], donde[i], pct));
            return paso[paso.Length - 1];
        }

        // ---- formas (se piden una sola vez y se guardan) ----

        static Sprite redondo;
        /// <summary>
        /// Each cache stays null until its property is first read; Dibujar marks the sprites
        /// HideAndDontSave, so they last for the whole run.
        /// </summary>
        static Sprite circulo;
        static Sprite sonrisa, triste, seria, asombro;
        static Sprite fondo;

        /// <summary>Caja de esquinas redondas, con bordes para estirarse.</summary>
        public static Sprite Redondo
        {
            get
            {
                // The 64x64 box has a flat 12-pixel centre, because dx and dy stay zero within 6
                // of 32, and corners of radius 26. Alpha is 26.5 - d, so (0, 32) has d = 26 and is
                // half opaque, and the far corner (0, 0) has d of about 36.8 and is transparent.
                // The 28-pixel borders cover those corners, so nine-slice stretching only scales
                // the middle.
                if (redondo == null)
                    redondo = Dibujar(64, 64, new Vector4(28, 28, 28, 28), (x, y) =>
                    {
                        float dx = Mathf.Max(Mathf.Abs(x - 32f) - 6f, 0f);
                        float dy = Mathf.Max(Mathf.Abs(y - 32f) - 6f, 0f);
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        return Blanca(26f - d + 0.5f);
                    });
                return redondo;
            }
        }

        public static Sprite Circulo
        {
            get
            {
                // A filled disc of radius 127 around (128, 128) that fades over its last pixel; it
                // has no borders because a circle is scaled whole.
                if (circulo == null)
                    circulo = Dibujar(256, 256, Vector4.zero, (x, y) =>
                    {
                        float d = Vector2.Distance(new Vector2(x, y), new Vector2(128f, 128f));
                        return Blanca(127f - d);
                    });
                return circulo;
            }
        }

        // las bocas: una curva gruesa dentro de una cajita de 128x64
        public static Sprite Sonrisa => sonrisa != null ? sonrisa : sonrisa = Boca(x => 22f + 26f * x * x);
        /// <summary>
        /// Rows grow upward, so Sonrisa (22 in the middle, 48 at the ends) turns its corners up and
        /// Triste (42 in the middle, 22 at the ends) turns them down; Seria stays flat at row 32.
        /// </summary>
        public static Sprite Triste => triste != null ? triste : triste = Boca(x => 42f - 20f * x * x);
        public static Sprite Seria => seria != null ? seria : seria = Boca(x => 32f);
        public static Sprite Asombro
        {
            get
            {
                // A filled ellipse centred at (64, 32) with radii 30 and 28; (1 - r) * 28 leaves
                // about one pixel of soft edge and is fully opaque once r is below 27/28.
                if (asombro == null)
                    asombro = Dibujar(128, 64, Vector4.zero, (x, y) =>
                    {
                        float dx = (x - 64f) / 30f;
                        float dy = (y - 32f) / 28f;
                        return Blanca((1f - Mathf.Sqrt(dx * dx + dy * dy)) * 28f);
                    });
                return asombro;
            }
        }

        /// <summary>
        /// Draws a stroke about 14 pixels thick, opaque within 6 pixels and gone at 7. Each pixel
        /// is measured against the curve point of its own column, clamped to 18–110, which gives
        /// the ends round caps. The curve receives u from -1 at column 18 to 1 at column 110, which
        /// is 64 ± 46.
        /// </summary>
        static Sprite Boca(System.Func<float, float> alto)
        {
            return Dibujar(128, 64, Vector4.zero, (x, y) =>
            {
                float px = Mathf.Clamp(x, 18f, 110f);
                float py = alto((px - 64f) / 46f);
                return Blanca(7f - Vector2.Distance(new Vector2(x, y), new Vector2(px, py)));
            });
        }

        /// <summary>El fondo de la pantalla: un degradado vertical.</summary>
        public static Sprite Fondo
        {
            get
            {
                if (fondo == null)
                {
                    Color arriba = Hex("#120B29"), abajo = Hex("#3B2375");
                    // Four columns are enough because the color changes only with y: abajo at row
                    // 0 (the bottom) and arriba at row 255.
                    fondo = Dibujar(4, 256, Vector4.zero, (x, y) =>
                        Color.Lerp(abajo, arriba, y / 255f));
                }
                return fondo;
            }
        }

        /// <summary>
        /// Turns coverage into white with that alpha: 0 or less is transparent, 1 or more is
        /// opaque, and 0.5 gives alpha 127, which smooths each shape's edge.
        /// </summary>
        static Color32 Blanca(float borde)
        {
            return new Color32(255, 255, 255, (byte)(Mathf.Clamp01(borde) * 255f));
        }

        static Sprite Dibujar(int ancho, int alto, Vector4 borde, System.Func<float, float, Color32> pixel)
        {
            var tex = new Texture2D(ancho, alto, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave
            };
            // Fills rows from the bottom up in row-major order, the order SetPixels32 expects;
            // Apply then uploads the pixels.
            var px = new Color32[ancho * alto];
            for (int y = 0; y < alto; y++)
                for (int x = 0; x < ancho; x++)
                    px[y * ancho + x] = pixel(x, y);
            tex.SetPixels32(px);
            tex.Apply();
            // The sprite is centred and uses 100 pixels per unit with a FullRect mesh. borde sets
            // the nine-slice margins, and Clamp wrapping keeps edge texels from blending with the
            // opposite side.
            var s = Sprite.Create(tex, new Rect(0, 0, ancho, alto), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, borde);
            // With HideAndDontSave the sprite stays out of the hierarchy and saved scenes and
            // isn't released when unused assets are unloaded, so the static caches stay valid.
            s.hideFlags = HideFlags.HideAndDontSave;
            return s;
        }
    }
}
