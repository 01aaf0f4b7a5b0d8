// A plain stand-in for the Unity engine: textures, materials, lights, the camera and render
// settings. Nothing is rendered; the values are kept as they are set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat
    }

    public enum FilterMode
    {
        Trilinear
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    Array.Fill(white.pixels, Color.white);
                }
                return white;
            }
        }

        /// <summary>
        /// Coordinates are used directly as an array index, so an x past the width reads from the
        /// next row and any other coordinate out of range throws; Unity instead clamps or repeats
        /// by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Uploads to the graphics card in the engine; there is none here.
        /// </summary>
        public void Apply(bool updateMipmaps)
        {
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader with the given name; Unity returns null when no shader
        /// has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        internal readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.TryGetValue(name, out Texture value) ? value : null;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            textureScales[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The stand-in holds no assets, so nothing is ever found.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public enum AnisotropicFiltering
    {
        ForceEnable
    }

    public enum ShadowResolution
    {
        High
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
        public static AnisotropicFiltering anisotropicFiltering;
        public static ShadowResolution shadowResolution;
        public static float shadowDistance;
        public static int shadowCascades;
        public static float lodBias;
    }

    public enum FogMode
    {
        ExponentialSquared
    }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientLight;
        public static bool fog;
        public static Color fogColor;
        public static FogMode fogMode;
        public static float fogDensity;
    }

    public enum LightType
    {
        Directional
    }

    public enum LightShadows
    {
        Soft
    }

    public sealed class Light : Behaviour
    {
        public LightType type;
        public float intensity;
        public LightShadows shadows;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60.0f;
        /// <summary>
        /// These clip planes start at 0 here; a camera added in Unity starts at 0.3 and 1000.
        /// </summary>
        public float nearClipPlane;
        public float farClipPlane;
        public bool allowHDR;
        public bool allowMSAA;
        public Color backgroundColor;

        /// <summary>
        /// The enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject item in GameObject.live)
                {
                    Camera camera = item.GetComponent<Camera>();
                    if (camera != null && camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A ray from the camera's position through a screen point; screen y grows upward and
        /// the field of view is vertical.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float aspect = (float)Screen.width / Screen.height;
            float x = (position.x / Screen.width * 2.0f - 1.0f) * tan * aspect;
            float y = (position.y / Screen.height * 2.0f - 1.0f) * tan;
            // The ray starts at the camera's position; Unity's starts on the near clip plane.
            return new Ray(transform.position, transform.TransformDirection(new Vector3(x, y, 1.0f)));
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// The StreamingAssets folder beside the running program, as in a built player.
        /// </summary>
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Flat
    }
}
