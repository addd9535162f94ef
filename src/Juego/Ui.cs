/*
 * Builds uGUI pieces in code: positioned boxes, rounded panels, text, buttons, input fields and a
 * vertical scrolling list, plus helpers to remove objects. Caja is the base every other builder
 * goes through, so every piece uses a top-left origin with y measured downward. Panel creates the
 * image, and Boton and Campo build on it and add their label or text components as children. All
 * text shares one lazily created font.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Termo.Juego
{
    // Piezas de interfaz armadas en código: cajas, paneles, textos, botones, campos y listas
    public static class Ui
    {
        /// <summary>
        /// Shared font cache, filled on the first read of Letra and then reused by every Text this
        /// class creates.
        /// </summary>
        static Font letra;
        public static Font Letra
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed font as null, so the font
                // is rebuilt in that case as well.
                if (letra == null)
                {
                    letra = Font.CreateDynamicFontFromOSFont("Arial", 40);
                }
                return letra;
            }
        }

        // Caja anclada arriba a la izquierda; y crece hacia abajo
        public static RectTransform Caja(Transform padre, string nombre, float x, float y, float w, float h)
        {
            var caja = new GameObject(nombre, typeof(RectTransform)).GetComponent<RectTransform>();
            // Passing false keeps the local values set below instead of preserving the world
            // position.
            caja.SetParent(padre, false);
            var arribaIzquierda = new Vector2(0f, 1f);
            caja.pivot = arribaIzquierda;
            caja.anchorMax = arribaIzquierda;
            caja.anchorMin = arribaIzquierda;
            // With anchors and pivot at the parent's top-left corner, the position is measured
            // from that corner. Negating y makes larger values go down, so y = 100 gives
            // anchoredPosition (x, -100).
            caja.anchoredPosition = new Vector2(x, -y);
            caja.sizeDelta = new Vector2(w, h);
            return caja;
        }

        // Estira el rect hasta ocupar todo su padre, con márgenes
        public static void Llenar(RectTransform r, float margenX = 0f, float margenY = 0f)
        {
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.pivot = new Vector2(0.5f, 0.5f);
            // offsetMin sets the bottom-left inset and offsetMax the top-right inset. The negated
            // offsetMax pulls that corner inward, so margenX = 8 leaves 8 units free on both left
            // and right.
            r.offsetMin = new Vector2(margenX, margenY);
            r.offsetMax = new Vector2(-margenX, -margenY);
        }

        public static Image Panel(Transform padre, float x, float y, float w, float h, Color color, Sprite forma = null)
        {
            var panel = Caja(padre, "panel", x, y, w, h).gameObject.AddComponent<Image>();
            panel.sprite = forma != null ? forma : Arte.Redondo;
            // Only the default rounded sprite is sliced, so its corners keep their shape at any
            // size. A custom sprite is stretched as a simple image.
            panel.type = panel.sprite == Arte.Redondo ? Image.Type.Sliced : Image.Type.Simple;
            panel.color = color;
            // Plain panels do not catch clicks, so they never block controls underneath. Boton and
            // Campo turn this back on.
            panel.raycastTarget = false;
            return panel;
        }

        public static Text Texto(Transform padre, float x, float y, float w, float h, string texto, int tam, Color color,
            TextAnchor donde = TextAnchor.MiddleCenter, bool negrita = false)
        {
            var t = Caja(padre, "texto", x, y, w, h).gameObject.AddComponent<Text>();
            t.font = Letra;
            t.text = texto;
            t.fontSize = tam;
            t.color = color;
            t.alignment = donde;
            t.fontStyle = negrita ? FontStyle.Bold : FontStyle.Normal;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Lines wrap at the box width, but extra lines can spill past the box height instead
            // of being cut off.
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.raycastTarget = false;
            t.supportRichText = false;
            return t;
        }

        public static Button Boton(Transform padre, string nombre, float x, float y, float w, float h, string texto,
            Color fondo, System.Action alTocar, int tam = 34)
        {
            var imagen = Panel(padre, x, y, w, h, fondo, null);
            imagen.name = nombre;
            // Panel switched raycasts off, and without them the button would never receive clicks.
            imagen.raycastTarget = true;
            var boton = imagen.gameObject.AddComponent<Button>();
            boton.targetGraphic = imagen;

            var colores = boton.colors;
            colores.highlightedColor = new Color(0.86f, 0.86f, 0.86f);
            colores.pressedColor = new Color(0.65f, 0.65f, 0.65f);
            colores.selectedColor = Color.white;
            colores.disabledColor = new Color(0.45f, 0.45f, 0.45f, 0.65f);
            boton.colors = colores;

            var navegacion = boton.navigation;
            // Turning off navigation stops keyboard or gamepad focus from moving between buttons.
            navegacion.mode = Navigation.Mode.None;
            boton.navigation = navegacion;

            if (alTocar != null)
            {
                // When alTocar is null, the button is built with no click listener.
                boton.onClick.AddListener(() => alTocar());
            }

            // fondo claro lleva letra oscura, fondo oscuro lleva letra blanca
            bool claro = fondo.r * 0.3f + fondo.g * 0.6f + fondo.b * 0.1f > 0.6f;
            var etiqueta = Texto(imagen.transform, 0f, 0f, w, h, texto, tam, claro ? Arte.Oscuro : Arte.Blanco,
                TextAnchor.MiddleCenter, true);
            // The label is re-anchored to fill the button, with 8 units of horizontal and 4 of
            // vertical inset, which overrides the fixed size given to Texto.
            Llenar(etiqueta.rectTransform, 8f, 4f);
            return boton;
        }

        public static InputField Campo(Transform padre, string nombre, float x, float y, float w, float h, string ayuda,
            bool secreto = false)
        {
            var fondo = Panel(padre, x, y, w, h, Arte.Blanco, null);
            fondo.name = nombre;
            fondo.raycastTarget = true;

            // The typed text is inset 28 units on each side, which is why its width is w - 56.
            var escrito = Texto(fondo.transform, 28f, 0f, w - 56f, h, "", 42, Arte.Oscuro, TextAnchor.MiddleLeft, true);
            escrito.supportRichText = false;
            // Overflow instead of wrap keeps typed input on one line.
            escrito.horizontalOverflow = HorizontalWrapMode.Overflow;
            // Placeholder sits in the same spot as the typed text and shows while the field is
            // empty.
            var guia = Texto(fondo.transform, 28f, 0f, w - 56f, h, ayuda, 34, new Color(0.35f, 0.3f, 0.5f, 0.75f),
                TextAnchor.MiddleLeft, false);

            var campo = fondo.gameObject.AddComponent<InputField>();
            campo.textComponent = escrito;
            campo.placeholder = guia;
            campo.targetGraphic = fondo;
            campo.characterLimit = 28;
            campo.lineType = InputField.LineType.SingleLine;
            if (secreto)
            {
                campo.contentType = InputField.ContentType.Password;
            }
            campo.customCaretColor = true;
            campo.caretColor = Arte.Oscuro;
            campo.caretWidth = 3;
            return campo;
        }

        // Lista con desplazamiento vertical; devuelve el contenido donde van las filas
        public static RectTransform Lista(Transform padre, float x, float y, float w, float h)
        {
            var vista = Caja(padre, "lista", x, y, w, h);
            // A nearly invisible image gives empty parts of the view a raycast target, so dragging
            // or scrolling works anywhere inside the list.
            vista.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.001f);
            // Clips rows that move outside the view.
            vista.gameObject.AddComponent<RectMask2D>();
            // Content starts the same size as the view. With Clamped movement it only scrolls once
            // the caller makes it taller than the view.
            var contenido = Caja(vista, "contenido", 0f, 0f, w, h);
            var desplazar = vista.gameObject.AddComponent<ScrollRect>();
            desplazar.content = contenido;
            desplazar.viewport = vista;
            desplazar.horizontal = false;
            desplazar.movementType = ScrollRect.MovementType.Clamped;
            desplazar.scrollSensitivity = 40f;
            return contenido;
        }

        public static void Borrar(GameObject g)
        {
            if (g == null)
            {
                return;
            }
            // Destroy is deferred to the end of the frame, so deactivating first hides the object
            // right away.
            g.SetActive(false);
            if (Application.isPlaying)
            {
                Object.Destroy(g);
                return;
            }
            // Outside play mode, Destroy is not allowed, so the object is removed immediately.
            Object.DestroyImmediate(g);
        }

        public static void Vaciar(Transform t)
        {
            // Walking backwards keeps indices valid when DestroyImmediate removes children on the
            // spot.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Borrar(t.GetChild(i).gameObject);
            }
        }
    }
}
