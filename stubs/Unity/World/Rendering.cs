// Stand-in for UnityEngine textures, sprites, renderers, materials, shaders, camera, light, audio, particles and Gizmos (engine stand-in, not Unity; nothing is drawn or played).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, RGBA32 }

    public enum FilterMode { Bilinear }

    public enum TextureWrapMode { Repeat }

    /// <summary>Sampling settings are fixed: bilinear, repeat, no mipmaps.</summary>
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>
        /// Read-only and fixed here; in Unity, filterMode, wrapMode and anisoLevel can be set.
        /// </summary>
        public FilterMode filterMode => FilterMode.Bilinear;
        public TextureWrapMode wrapMode => TextureWrapMode.Repeat;
        public int anisoLevel => 1;
        public int mipmapCount => 1;
    }

    /// <summary>An RGBA pixel buffer; LoadImage and EncodeToJPG hand on to StbImageSharp / StbImageWriteSharp.</summary>
    public class Texture2D : Texture
    {
        private static Texture2D white;
        private byte[] pixels;

        /// <summary>
        /// mipChain is ignored, so mipmapCount stays 1, where Unity builds the mip chain when
        /// asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new byte[width * height * 4];
        }

        public TextureFormat format { get; private set; }

        /// <summary>A 4x4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    Array.Fill(white.pixels, (byte)255);
                }
                return white;
            }
        }

        /// <summary>Decodes PNG/JPG data and resizes the texture to the image; false when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                pixels = img.Data;
                // PNG and JPG both come out as RGBA32 here; Unity loads JPG as RGB24 and PNG as
                // ARGB32.
                format = TextureFormat.RGBA32;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }

        /// <summary>A texture from a .png/.jpg file (Resources.Load).</summary>
        internal static Texture2D ReadFile(string file)
        {
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            return tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // The rect, pivot and pixelsPerUnit are ignored; Unity uses them to cut out and place
            // the sprite.
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    /// <summary>Any name gives a shader of that name.</summary>
    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; }
    }

    /// <summary>Draws nothing; keeps the settings the code reads back.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material { set => sharedMaterial = value; }
        /// <summary>
        /// Fixed and read-only here; Unity lets code set the sorting layer by name.
        /// </summary>
        public string sortingLayerName => "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>
        /// Unity calls a renderer visible only when some camera sees it; here it only has to be
        /// enabled and active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>Orthographic camera of size 5; screen math uses Screen.width/height.</summary>
    public class Camera : Behaviour
    {
        private const float OrthographicSize = 5f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in EngineHost.AllObjects(false))
                {
                    var cam = go.CompareTag("MainCamera") ? go.GetComponent<Camera>() : null;
                    if (cam != null && cam.enabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = 2f * OrthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Plays nothing; isPlaying follows Play/Stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Editor drawing; no-ops.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
