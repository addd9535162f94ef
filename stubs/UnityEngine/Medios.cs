// Stand-in for the Unity engine (not Unity): textures, sprites, fonts, sound, camera and canvas.
// There is no renderer and no sound device: pictures and clips are kept, never shown or played.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        private Color32[] pixeles;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            pixeles = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) { pixeles = (Color32[])colors.Clone(); }
        /// <summary>
        /// Unity uploads the pixels to the GPU here; with no renderer this does nothing.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            // Pivot, pixelsPerUnit, extrude and meshType are ignored.
            return new Sprite { texture = texture, rect = rect, border = border };
        }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font { name = fontname }; }
    }

    public class AudioClip : Object
    {
        private float[] muestras;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, muestras = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, muestras, offsetSamples, System.Math.Min(data.Length, muestras.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public AudioClip clip { get; set; }
        /// <summary>
        /// Nothing is played. The clip is stored in clip, which Unity's PlayOneShot leaves
        /// unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { this.clip = clip; }
    }

    public class AudioListener : Behaviour { }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }

        public static Camera main
        {
            get
            {
                // Unlike Unity, a disabled Camera component still counts, as long as its object is
                // active in the hierarchy.
                foreach (GameObject g in Motor.Objetos)
                    if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() != null) return g.GetComponent<Camera>();
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }
}
