/*
 * Builds a procedural city-fragment scene at runtime and lets the user switch between four layouts
 * of it. Start sets quality, shared materials, lighting and a first-person camera rig, loads two
 * city fragments, then builds the street layout. Keys 1 to 4 call a Build method that sets the
 * mode string, clears the previous scene and feeds one or two fragments through AddFragment.
 * AddFragment turns footprints into textured boxes with roofs, trim, windows and beacons, and
 * turns road polylines into ribbons. Every object and facade material a build creates is tracked
 * in lists so ClearScene can destroy it, and a mouse-driven picker plus an optional HUD and
 * minimap read what the build recorded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melredor.UnityXR
{
    /// <summary>
    /// A MonoBehaviour: Unity calls Start once, then Update every frame and OnGUI for each GUI
    /// event, and those three drive all of the work here.
    /// </summary>
    public sealed class CivicXRDemo : MonoBehaviour
    {
        /// <summary>
        /// Half-width in metres of the square over which AddNaturalInfill scatters patches, before
        /// fragment scaling. The minimap shows ±1.35 times this value, which is ±270 m.
        /// </summary>
        private const float RadiusMeters = 200.0f;

        /// <summary>
        /// Both fragments are loaded once in Start and reused by every rebuild, so switching
        /// layouts never reloads data.
        /// </summary>
        private CivicFragment kharkiv;
        private CivicFragment guanajuato;
        /// <summary>
        /// The building currently shown with selectedMaterial. It is null when nothing is picked
        /// and is reset by ClearScene, because its GameObject is destroyed there.
        /// </summary>
        private GameObject selected;
        /// <summary>
        /// The material the selected building had before highlighting, written back when another
        /// building is picked.
        /// </summary>
        private Material selectedOriginalMaterial;
        private Material selectedMaterial;
        /// <summary>
        /// The fields from here to wildGrassMaterial are shared materials made once in
        /// SetupMaterials. Many spawned objects use them as sharedMaterial, and ClearScene never
        /// destroys them.
        /// </summary>
        private Material roadMaterial;
        private Material sidewalkMaterial;
        private Material groundMaterial;
        private Material semanticHotMaterial;
        private Material semanticCalmMaterial;
        private Material windowMaterial;
        private Material roofMaterial;
        private Material trimMaterial;
        private Material doorMaterial;
        private Material laneMaterial;
        private Material lampMaterial;
        private Material grassMaterial;
        private Material dirtMaterial;
        private Material wildGrassMaterial;
        /// <summary>
        /// Set by SetupCamera and read by the minimap to draw the player's position.
        /// </summary>
        private Transform analystRig;
        /// <summary>
        /// Every object a build creates is added here, including lane marks that are also children
        /// of a ribbon. ClearScene destroys them all, so anything spawned without being added would
        /// survive layout switches.
        /// </summary>
        private readonly List<GameObject> spawned = new List<GameObject>();
        /// <summary>
        /// Holds a building's primary and secondary materials, two entries per building. ClearScene
        /// destroys these materials together with their textures.
        /// </summary>
        private readonly List<Material> buildingMaterials = new List<Material>();
        /// <summary>
        /// World-space XZ centres of the buildings, filled during a build and drawn as dots by
        /// DrawMinimap.
        /// </summary>
        private readonly List<Vector2> minimapBuildings = new List<Vector2>();
        /// <summary>
        /// Road endpoints stored as consecutive pairs, two entries per segment. DrawMinimap walks
        /// the list in steps of two.
        /// </summary>
        private readonly List<Vector2> minimapRoads = new List<Vector2>();
        /// <summary>
        /// Compared against literal strings such as "AR Table", so a layout's name must match those
        /// literals exactly for its variant logic to apply. Each Build method sets it before it
        /// builds.
        /// </summary>
        private string mode = "Street";
        /// <summary>
        /// False by default, so the HUD and minimap stay hidden until H is pressed.
        /// </summary>
        private bool showDebugOverlay;
        /// <summary>
        /// GUI styles are built lazily in EnsureGuiStyles, because GUI.skin can only be read inside
        /// OnGUI.
        /// </summary>
        private GUIStyle hudTitle;
        private GUIStyle hudBody;
        private GUIStyle hudChip;

        /// <summary>
        /// The order matters: materials must exist before any build, because AddFragment assigns
        /// groundMaterial, roadMaterial and the others. Both fragments must also be loaded before
        /// BuildStreet reads kharkiv.
        /// </summary>
        private void Start()
        {
            SetupQuality();
            // Unity ignores targetFrameRate while vSyncCount is above zero, so this cap of 90 only
            // applies when VSync is off.
            Application.targetFrameRate = 90;
            SetupMaterials();
            SetupLighting();
            SetupCamera();
            kharkiv = CivicFragmentData.Load(CityKey.Kharkiv);
            guanajuato = CivicFragmentData.Load(CityKey.Guanajuato);
            BuildStreet();
        }

        /// <summary>
        /// If several keys are pressed in the same frame, each build runs in turn. The last one
        /// clears the earlier result, so it wins.
        /// </summary>
        private void Update()
        {
            // A left click on the same frame as a rebuild picks against the old scene. Destroy is
            // deferred to the end of the frame, so the old colliders still exist.
            if (Input.GetMouseButtonDown(0))
            {
                PickBuilding();
            }

            // Generation is driven only by building indices and fixed seeds, so pressing the same
            // key again rebuilds an identical scene.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                BuildStreet();
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                BuildCompare();
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                BuildOverlay();
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                BuildArTable();
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                showDebugOverlay = !showDebugOverlay;
            }
        }

        /// <summary>
        /// These are global QualitySettings that persist for the whole application, not only for
        /// this scene.
        /// </summary>
        private static void SetupQuality()
        {
            QualitySettings.antiAliasing = 8;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            QualitySettings.shadowResolution = ShadowResolution.High;
            // Shadows are drawn out to 180 m, split across four cascades.
            QualitySettings.shadowDistance = 180.0f;
            QualitySettings.shadowCascades = 4;
            QualitySettings.lodBias = 2.0f;
        }

        /// <summary>
        /// Each NewResourceMaterial call first tries a texture under Resources and only runs its
        /// fallback generator when that load fails. The lambdas capture the RGB values for the
        /// concrete variants.
        /// </summary>
        private void SetupMaterials()
        {
            // Roughness 0.2 becomes Standard-shader smoothness 0.8 in NewMaterial, so the
            // highlight reads as glossy against the matte facades.
            selectedMaterial = NewMaterial(new Color(1.0f, 0.83f, 0.25f), 0.2f, 0.35f);
            roadMaterial = NewResourceMaterial(new Color(0.026f, 0.029f, 0.030f), "Textures/synthetic_asphalt", CreateAsphaltTexture, 0.98f, 0.010f, new Vector2(5.0f, 5.0f));
            sidewalkMaterial = NewResourceMaterial(new Color(0.44f, 0.48f, 0.46f), "Textures/synthetic_concrete", () => CreateConcreteTexture(82, 86, 82), 0.95f, 0.010f, new Vector2(3.0f, 3.0f));
            // The ground uses 28×28 tiling because it covers the 450 m pad, where a lower tiling
            // would stretch the 96-pixel texture.
            groundMaterial = NewResourceMaterial(new Color(0.38f, 0.43f, 0.41f), "Textures/synthetic_concrete", () => CreateConcreteTexture(72, 78, 74), 0.97f, 0.010f, new Vector2(28.0f, 28.0f));
            semanticHotMaterial = NewMaterial(new Color(1.0f, 0.36f, 0.18f), 0.58f, 0.03f);
            semanticCalmMaterial = NewMaterial(new Color(0.10f, 0.66f, 0.70f), 0.70f, 0.03f);
            windowMaterial = NewMaterial(new Color(0.035f, 0.075f, 0.090f), 0.18f, 0.08f);
            roofMaterial = NewResourceMaterial(new Color(0.20f, 0.22f, 0.21f), "Textures/synthetic_concrete", () => CreateConcreteTexture(48, 50, 48), 0.92f, 0.01f, new Vector2(2.0f, 2.0f));
            trimMaterial = NewResourceMaterial(new Color(0.30f, 0.34f, 0.32f), "Textures/synthetic_concrete", () => CreateConcreteTexture(74, 78, 74), 0.86f, 0.01f, new Vector2(1.5f, 1.5f));
            doorMaterial = NewMaterial(new Color(0.12f, 0.08f, 0.055f), 0.42f, 0.02f);
            laneMaterial = NewMaterial(new Color(0.86f, 0.86f, 0.78f), 0.72f, 0.0f);
            lampMaterial = NewMaterial(new Color(1.0f, 0.78f, 0.38f), 0.24f, 0.02f);
            grassMaterial = NewResourceMaterial(new Color(0.33f, 0.35f, 0.30f), "Textures/synthetic_natural", CreateDirtTexture, 0.98f, 0.0f, new Vector2(4.0f, 4.0f));
            dirtMaterial = NewResourceMaterial(new Color(0.28f, 0.22f, 0.16f), "Textures/synthetic_natural", CreateDirtTexture, 0.98f, 0.0f, new Vector2(4.0f, 4.0f));
            wildGrassMaterial = NewMaterial(new Color(0.26f, 0.28f, 0.24f), 0.96f, 0.0f);
        }

        /// <summary>
        /// The Standard shader takes smoothness in _Glossiness, so roughness is inverted: 0.98
        /// gives 0.02 and 0.2 gives 0.8. The clamp keeps the result within 0..1 for any roughness
        /// passed in.
        /// </summary>
        private static Material NewMaterial(Color color, float roughness, float metallic)
        {
            Material material = new Material(Shader.Find("Standard"))
            {
                color = color
            };
            material.SetFloat("_Glossiness", Mathf.Clamp01(1.0f - roughness));
            material.SetFloat("_Metallic", metallic);
            return material;
        }

        /// <summary>
        /// The texture is changed in place: wrap, filter and aniso are set on the object passed in.
        /// The normal map is derived from this same texture and given the same tiling, so bumps
        /// line up with the albedo.
        /// </summary>
        private static Material NewTexturedMaterial(Color color, Texture2D texture, float roughness, float metallic, Vector2? tiling = null)
        {
            Material material = NewMaterial(color, roughness, metallic);
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            material.mainTexture = texture;
            material.mainTextureScale = tiling ?? Vector2.one;

            // GetPixel throws UnityException on a texture that is not CPU-readable. The catch then
            // leaves the material with albedo only and without _NORMALMAP.
            try
            {
                Texture2D normal = CreateNormalMap(texture, 1.65f);
                material.SetTexture("_BumpMap", normal);
                material.SetTextureScale("_BumpMap", tiling ?? Vector2.one);
                // The Standard shader samples _BumpMap only when this keyword is enabled. Setting
                // the texture alone would have no visible effect.
                material.EnableKeyword("_NORMALMAP");
            }
            catch (UnityException)
            {
            }

            return material;
        }

        /// <summary>
        /// Only the fallback branch gets a generated normal map. A texture loaded from Resources is
        /// used as albedo only, with the same tiling and sampling settings.
        /// </summary>
        private static Material NewResourceMaterial(Color color, string resourcePath, System.Func<Texture2D> fallback, float roughness, float metallic, Vector2 tiling)
        {
            Texture2D externalTexture = Resources.Load<Texture2D>(resourcePath);
            if (externalTexture == null)
            {
                // fallback is invoked only here, so a procedural texture is generated only when no
                // resource texture exists.
                return NewTexturedMaterial(color, fallback(), roughness, metallic, tiling);
            }

            Material material = NewMaterial(color, roughness, metallic);
            externalTexture.wrapMode = TextureWrapMode.Repeat;
            externalTexture.filterMode = FilterMode.Trilinear;
            externalTexture.anisoLevel = 8;
            material.mainTexture = externalTexture;
            material.mainTextureScale = tiling;
            return material;
        }

        /// <summary>
        /// Builds a tangent-space normal map from the luminance slope of the source, using central
        /// differences. Example: left 0.3, right 0.1, strength 1.65 gives nx 0.33. The vector
        /// (0.33, 0, 1) normalises to about (0.313, 0, 0.950) and is stored as colour (0.657, 0.5,
        /// 0.975).
        /// </summary>
        private static Texture2D CreateNormalMap(Texture2D source, float strength)
        {
            Texture2D normal = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true);
            for (int y = 0; y < source.height; y++)
            {
                for (int x = 0; x < source.width; x++)
                {
                    // Neighbour indices wrap around the edges, so x = 0 reads column width-1. The
                    // normal map therefore tiles without a seam, just as the Repeat-wrapped albedo
                    // does.
                    float left = Luminance(source.GetPixel((x - 1 + source.width) % source.width, y));
                    float right = Luminance(source.GetPixel((x + 1) % source.width, y));
                    float down = Luminance(source.GetPixel(x, (y - 1 + source.height) % source.height));
                    float up = Luminance(source.GetPixel(x, (y + 1) % source.height));
                    float nx = (left - right) * strength;
                    float ny = (down - up) * strength;
                    Vector3 vector = new Vector3(nx, ny, 1.0f).normalized;
                    // Maps each component from -1..1 into the 0..1 colour range. A flat area
                    // encodes as (0.5, 0.5, 1).
                    normal.SetPixel(x, y, new Color(vector.x * 0.5f + 0.5f, vector.y * 0.5f + 0.5f, vector.z * 0.5f + 0.5f, 1.0f));
                }
            }

            // Apply(true) uploads the pixels and rebuilds mipmaps, which trilinear filtering
            // needs.
            normal.Apply(true);
            normal.wrapMode = TextureWrapMode.Repeat;
            normal.filterMode = FilterMode.Trilinear;
            normal.anisoLevel = 8;
            return normal;
        }

        /// <summary>
        /// Uses Rec. 601 luma weights, so green dominates the height signal read by
        /// CreateNormalMap.
        /// </summary>
        private static float Luminance(Color color)
        {
            return color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
        }

        /// <summary>
        /// Grey lies between 0.055 and about 0.25: a base of 0.055, plus Perlin up to 0.035, plus a
        /// hash grain up to 0.16. Green and blue are raised by 3 and 4 percent for a slight cool
        /// tint.
        /// </summary>
        private static Texture2D CreateAsphaltTexture()
        {
            Texture2D texture = new Texture2D(96, 96, TextureFormat.RGBA32, true);
            for (int y = 0; y < 96; y++)
            {
                for (int x = 0; x < 96; x++)
                {
                    float noise = Mathf.PerlinNoise(x * 0.18f, y * 0.18f);
                    float grain = Random01(x, y) * 0.16f;
                    float v = 0.055f + noise * 0.035f + grain;
                    texture.SetPixel(x, y, new Color(v, v * 1.03f, v * 1.04f, 1.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// r, g and b are 0..255 base values, so 82 becomes about 0.322. Seams darken every pixel
        /// whose x or y is a multiple of 32. Because 96 is 3×32, the joint grid repeats cleanly
        /// when tiled.
        /// </summary>
        private static Texture2D CreateConcreteTexture(int r, int g, int b)
        {
            Texture2D texture = new Texture2D(96, 96, TextureFormat.RGBA32, true);
            for (int y = 0; y < 96; y++)
            {
                for (int x = 0; x < 96; x++)
                {
                    float seam = (x % 32 == 0 || y % 32 == 0) ? -0.10f : 0.0f;
                    // The Perlin value is centred on zero, so concrete varies by ±0.05 around the
                    // base colour instead of only getting brighter.
                    float noise = (Mathf.PerlinNoise(x * 0.12f, y * 0.12f) - 0.5f) * 0.10f;
                    float grain = Random01(x + 17, y + 31) * 0.05f;
                    texture.SetPixel(x, y, new Color(r / 255.0f + noise + grain + seam, g / 255.0f + noise + grain + seam, b / 255.0f + noise + grain + seam, 1.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Blade noise samples x four times faster than y (0.32 against 0.08), which makes streaks.
        /// Clumps at 0.045 set the broad colour, and the speckle adds to green and, at 30 percent,
        /// to red.
        /// </summary>
        private static Texture2D CreateGrassTexture()
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float blade = Mathf.PerlinNoise(x * 0.32f, y * 0.08f);
                    float clumps = Mathf.PerlinNoise(x * 0.045f, y * 0.045f);
                    float speckle = Random01(x + 103, y + 211) * 0.08f;
                    float g = 0.22f + clumps * 0.24f + blade * 0.10f + speckle;
                    float r = 0.09f + clumps * 0.10f + speckle * 0.3f;
                    float b = 0.08f + clumps * 0.09f;
                    texture.SetPixel(x, y, new Color(r, g, b, 1.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Pebbles appear where the hash exceeds 0.985, about 1.5 percent of pixels, and brighten
        /// all channels by 0.18. Grain is added less to green and blue, which keeps the colour
        /// brown.
        /// </summary>
        private static Texture2D CreateDirtTexture()
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float broad = Mathf.PerlinNoise(x * 0.08f, y * 0.08f);
                    float grain = Random01(x + 41, y + 67) * 0.13f;
                    float pebbles = Random01(x * 3 + 9, y * 7 + 13) > 0.985f ? 0.18f : 0.0f;
                    texture.SetPixel(x, y, new Color(0.18f + broad * 0.18f + grain + pebbles, 0.13f + broad * 0.13f + grain * 0.6f + pebbles, 0.08f + broad * 0.08f + grain * 0.45f + pebbles, 1.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Lays a grid of 18×22-pixel cells. Glass fills rows 7 to 14 and columns 6 to 12 of each
        /// cell. Pixels on a cell's first row or column are scaled by 0.76 to draw frame lines.
        /// </summary>
        private static Texture2D CreateFacadeTexture(Color baseColor)
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    int row = y % 22;
                    int col = x % 18;
                    bool glass = row > 6 && row < 15 && col > 5 && col < 13;
                    float plaster = (Mathf.PerlinNoise(x * 0.08f, y * 0.08f) - 0.5f) * 0.11f;
                    Color color = glass ? new Color(0.05f, 0.12f, 0.14f, 1.0f) : baseColor + new Color(plaster, plaster, plaster, 0.0f);
                    if (row == 0 || col == 0)
                    {
                        color *= 0.76f;
                    }
                    texture.SetPixel(x, y, color);
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Chooses the family from the same seed and size that AddFragment passes to
        /// GetStreetBuildingFamily. The primary material therefore always matches the family used
        /// for the secondary material and facade details.
        /// </summary>
        private static Material CreateBuildingMaterial(CityKey city, int seed, float width, float depth, float height)
        {
            StreetBuildingFamily family = GetStreetBuildingFamily(seed, width, depth, height);
            Color baseColor = FamilyColor(family, seed, city);
            Vector2 tiling = FamilyTiling(family, width, height);
            Texture2D texture = CreateFamilyTexture(family, baseColor, seed);
            // Tile and concrete facades are a little smoother (0.74 roughness) than brick and
            // plaster (0.84).
            float roughness = family == StreetBuildingFamily.FacadeTiles || family == StreetBuildingFamily.ModularConcrete ? 0.74f : 0.84f;
            return NewTexturedMaterial(baseColor, texture, roughness, 0.01f, tiling);
        }

        /// <summary>
        /// Size rules come before seed rules. Example: 20×15 m gives a footprint of 300 and
        /// ModularConcrete for an even seed. For 10×12×8.75 m, footprint 120 and elongation 0.875
        /// pass both size rules, so seed 14 gives Brick because 14 % 7 is 0. Since 7 is tested
        /// before 5 and 3, seed 35 is Brick and 15 is PlasterCool.
        /// </summary>
        private static StreetBuildingFamily GetStreetBuildingFamily(int seed, float width, float depth, float height)
        {
            float footprint = width * depth;
            // Height over the narrower side, with that side floored at 1 m. Tall, thin buildings
            // above 2.05 therefore count as small.
            float elongation = height / Mathf.Max(Mathf.Min(width, depth), 1.0f);
            if (footprint > 230.0f || height > 11.2f)
            {
                return seed % 2 == 0 ? StreetBuildingFamily.ModularConcrete : StreetBuildingFamily.FacadeTiles;
            }

            if (footprint < 58.0f || elongation > 2.05f)
            {
                return seed % 2 == 0 ? StreetBuildingFamily.Brick : StreetBuildingFamily.PlasterWarm;
            }

            if (seed % 7 == 0)
            {
                return StreetBuildingFamily.Brick;
            }

            if (seed % 5 == 0)
            {
                return StreetBuildingFamily.PlasterCool;
            }

            if (seed % 3 == 0)
            {
                return StreetBuildingFamily.FacadeTiles;
            }

            return StreetBuildingFamily.PlasterLight;
        }

        /// <summary>
        /// Picks one of three tones per family, indexed by |seed| % 3. It then shifts all three
        /// channels by the same hash noise within ±0.04. PlasterLight, the default, uses a warmer
        /// palette for Guanajuato than for the other city.
        /// </summary>
        private static Color FamilyColor(StreetBuildingFamily family, int seed, CityKey city)
        {
            Color[] palette;
            switch (family)
            {
                case StreetBuildingFamily.Brick:
                    palette = new Color[] { new Color(0.66f, 0.28f, 0.20f), new Color(0.78f, 0.38f, 0.26f), new Color(0.52f, 0.28f, 0.22f) };
                    break;
                case StreetBuildingFamily.FacadeTiles:
                    palette = new Color[] { new Color(0.48f, 0.64f, 0.68f), new Color(0.58f, 0.70f, 0.68f), new Color(0.68f, 0.66f, 0.56f) };
                    break;
                case StreetBuildingFamily.ModularConcrete:
                    palette = new Color[] { new Color(0.47f, 0.52f, 0.50f), new Color(0.56f, 0.58f, 0.54f), new Color(0.40f, 0.48f, 0.50f) };
                    break;
                case StreetBuildingFamily.PlasterCool:
                    palette = new Color[] { new Color(0.58f, 0.78f, 0.74f), new Color(0.68f, 0.84f, 0.78f), new Color(0.52f, 0.70f, 0.68f) };
                    break;
                case StreetBuildingFamily.PlasterWarm:
                    palette = new Color[] { new Color(0.90f, 0.62f, 0.48f), new Color(0.82f, 0.56f, 0.43f), new Color(0.96f, 0.70f, 0.54f) };
                    break;
                default:
                    palette = city == CityKey.Guanajuato
                        ? new Color[] { new Color(0.82f, 0.70f, 0.54f), new Color(0.76f, 0.62f, 0.46f), new Color(0.88f, 0.78f, 0.62f) }
                        : new Color[] { new Color(0.90f, 0.88f, 0.76f), new Color(0.82f, 0.88f, 0.78f), new Color(0.86f, 0.82f, 0.70f) };
                    break;
            }

            // For seed 7 the index is 7 % 3 = 1, so the second palette entry is used.
            Color chosen = palette[Mathf.Abs(seed) % palette.Length];
            float noise = (Random01(seed + 5, seed + 11) - 0.5f) * 0.08f;
            return chosen + new Color(noise, noise, noise, 0.0f);
        }

        /// <summary>
        /// Repeats grow with size, at one unit per 4 m of width and per 3 m of height, each at
        /// least 1. Example: brick, 12 m wide and 9 m tall, gives horizontal 3 and vertical 3.
        /// Tiling is then (2.2 + 1.05, 2.5 + 1.26) = (3.25, 3.76).
        /// </summary>
        private static Vector2 FamilyTiling(StreetBuildingFamily family, float width, float height)
        {
            float horizontal = Mathf.Max(1.0f, width / 4.0f);
            float vertical = Mathf.Max(1.0f, height / 3.0f);
            if (family == StreetBuildingFamily.Brick)
            {
                return new Vector2(2.2f + horizontal * 0.35f, 2.5f + vertical * 0.42f);
            }

            if (family == StreetBuildingFamily.FacadeTiles || family == StreetBuildingFamily.ModularConcrete)
            {
                return new Vector2(1.4f + horizontal * 0.24f, 1.8f + vertical * 0.28f);
            }

            return new Vector2(1.8f + horizontal * 0.22f, 2.4f + vertical * 0.22f);
        }

        /// <summary>
        /// FacadeTiles and ModularConcrete share the panel generator and differ only in joint
        /// spacing: 18×22 pixels against 30×28. Every plaster family falls through to the plaster
        /// texture.
        /// </summary>
        private static Texture2D CreateFamilyTexture(StreetBuildingFamily family, Color baseColor, int seed)
        {
            if (family == StreetBuildingFamily.Brick)
            {
                return CreateBrickTexture(baseColor, seed);
            }

            if (family == StreetBuildingFamily.FacadeTiles)
            {
                return CreatePanelTexture(baseColor, seed, 18, 22);
            }

            if (family == StreetBuildingFamily.ModularConcrete)
            {
                return CreatePanelTexture(baseColor, seed, 30, 28);
            }

            return CreatePlasterTexture(baseColor, seed);
        }

        /// <summary>
        /// The seed shifts the Perlin sampling along x, so buildings with the same base colour
        /// still get different washes. A darker vertical line falls every 37 pixels.
        /// </summary>
        private static Texture2D CreatePlasterTexture(Color baseColor, int seed)
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float wash = (Mathf.PerlinNoise((x + seed * 7) * 0.09f, y * 0.12f) - 0.5f) * 0.16f;
                    float fleck = (Mathf.PerlinNoise((x + seed) * 0.025f, y * 0.2f) - 0.5f) * 0.08f;
                    float seamLike = (x % 37 == 0) ? -0.08f : 0.0f;
                    texture.SetPixel(x, y, baseColor + new Color(wash + fleck + seamLike, wash + fleck + seamLike, wash + fleck + seamLike, 0.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Courses are 12 pixels high, and odd courses are shifted by 14 pixels, half a 28-pixel
        /// brick, for a running bond. Example: y = 13 is course 1, so localX is x + 14 and the
        /// vertical joints fall at x = 14, 42, 70 and so on.
        /// </summary>
        private static Texture2D CreateBrickTexture(Color baseColor, int seed)
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    int course = y / 12;
                    int localX = x + ((course % 2) * 14);
                    bool mortar = (y % 12 == 0) || (localX % 28 == 0);
                    float noise = (Mathf.PerlinNoise((x + seed * 3) * 0.18f, (y + seed) * 0.18f) - 0.5f) * 0.18f;
                    // About 3 percent of pixels, where the hash exceeds 0.97, are darkened by 0.16
                    // to suggest chipped bricks.
                    float chip = Random01(x + seed * 13, y + seed * 17) > 0.97f ? -0.16f : 0.0f;
                    Color color = mortar ? new Color(0.68f, 0.62f, 0.54f) : baseColor + new Color(noise + chip, noise * 0.7f + chip, noise * 0.55f + chip, 0.0f);
                    texture.SetPixel(x, y, color);
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Joints are darkened by 0.18. Panel interiors vary by tonal - 0.09, which is within
        /// ±0.09. About 6 percent of interior pixels get an extra 0.12 chalky highlight.
        /// </summary>
        private static Texture2D CreatePanelTexture(Color baseColor, int seed, int panelW, int panelH)
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    bool joint = x % panelW == 0 || y % panelH == 0;
                    float tonal = Mathf.PerlinNoise((x + seed * 5) * 0.055f, (y + seed * 11) * 0.08f) * 0.18f;
                    float chalky = (Random01(x + seed * 19, y + seed * 23) > 0.94f) ? 0.12f : 0.0f;
                    float color = joint ? -0.18f : tonal - 0.09f + chalky;
                    texture.SetPixel(x, y, baseColor + new Color(color, color, color, 0.0f));
                }
            }

            texture.Apply(true);
            return texture;
        }

        /// <summary>
        /// Gives each family a contrasting accent material for plinths and panels: grey panels for
        /// brick, brick for tile and concrete, panels for plaster. Seed offsets of 31, 47 and 59
        /// keep the accent pattern from repeating the primary texture.
        /// </summary>
        private static Material CreateSecondaryMaterial(StreetBuildingFamily family, int seed)
        {
            if (family == StreetBuildingFamily.Brick)
            {
                Color mortar = new Color(0.52f, 0.54f, 0.50f);
                return NewTexturedMaterial(mortar, CreatePanelTexture(mortar, seed + 31, 24, 24), 0.88f, 0.01f, new Vector2(2.6f, 1.4f));
            }

            if (family == StreetBuildingFamily.FacadeTiles || family == StreetBuildingFamily.ModularConcrete)
            {
                Color contrast = seed % 2 == 0 ? new Color(0.64f, 0.32f, 0.23f) : new Color(0.76f, 0.42f, 0.30f);
                return NewTexturedMaterial(contrast, CreateBrickTexture(contrast, seed + 47), 0.82f, 0.01f, new Vector2(3.4f, 1.8f));
            }

            Color plaster = seed % 2 == 0 ? new Color(0.46f, 0.60f, 0.62f) : new Color(0.70f, 0.64f, 0.54f);
            return NewTexturedMaterial(plaster, CreatePanelTexture(plaster, seed + 59, 18, 20), 0.80f, 0.01f, new Vector2(3.2f, 1.5f));
        }

        /// <summary>
        /// A deterministic integer hash. Equal (x, y) always gives the same value, so rebuilds are
        /// identical. The multiplications wrap on overflow under C#'s default unchecked arithmetic.
        /// The low 16 bits divided by 65535 give a value between 0 and 1 inclusive.
        /// </summary>
        private static float Random01(int x, int y)
        {
            int value = x * 374761393 + y * 668265263;
            value = (value ^ (value >> 13)) * 1274126177;
            return ((value ^ (value >> 16)) & 0xffff) / 65535.0f;
        }

        /// <summary>
        /// Flat ambient light with exponential-squared fog: visibility is exp(-(0.0022 ×
        /// distance)²). At 300 m that is exp(-0.4356), about 0.65. At the 900 m far plane it is
        /// exp(-3.92), about 0.02, so distant geometry fades out before it is clipped.
        /// </summary>
        private void SetupLighting()
        {
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.38f, 0.43f, 0.45f);
            RenderSettings.fog = true;
            RenderSettings.fogColor = new Color(0.70f, 0.80f, 0.84f);
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = 0.0022f;

            // The sun is not added to spawned, so it outlives every ClearScene and is created only
            // once, from Start.
            GameObject sun = new GameObject("Analyst Sun");
            Light directional = sun.AddComponent<Light>();
            directional.type = LightType.Directional;
            directional.intensity = 1.08f;
            directional.shadows = LightShadows.Soft;
            directional.transform.rotation = Quaternion.Euler(34.0f, -42.0f, 0.0f);
        }

        /// <summary>
        /// Builds a hierarchy of rig, then eye-height pivot, then camera. The rig carries the
        /// CharacterController and the first-person component, and the pivot's transform is handed
        /// to that component. None of these objects are in spawned, so rebuilds keep the player
        /// where they stand.
        /// </summary>
        private void SetupCamera()
        {
            GameObject rig = new GameObject("Analyst Rig");
            analystRig = rig.transform;
            rig.transform.position = new Vector3(-18.0f, 0.1f, 52.0f);
            rig.transform.rotation = Quaternion.Euler(0.0f, 156.0f, 0.0f);

            GameObject pivot = new GameObject("Camera Pivot");
            pivot.transform.SetParent(rig.transform, false);
            pivot.transform.localPosition = new Vector3(0.0f, 1.65f, 0.0f);

            GameObject cameraObject = new GameObject("Main Camera");
            Camera cam = cameraObject.AddComponent<Camera>();
            // The MainCamera tag is what lets Camera.main in PickBuilding find this camera.
            cam.tag = "MainCamera";
            cam.fieldOfView = 62.0f;
            cam.nearClipPlane = 0.03f;
            cam.farClipPlane = 900.0f;
            cam.allowHDR = true;
            cam.allowMSAA = true;
            cam.backgroundColor = new Color(0.88f, 0.97f, 0.98f);
            cameraObject.transform.SetParent(pivot.transform, false);

            CharacterController controller = rig.AddComponent<CharacterController>();
            controller.height = 1.74f;
            controller.radius = 0.34f;
            // The centre sits at half the 1.74 m height, so the capsule's bottom lies at the rig
            // origin, 0.1 m above the pad surface at y = 0.
            controller.center = new Vector3(0.0f, 0.87f, 0.0f);
            controller.stepOffset = 0.28f;

            CivicFirstPersonController firstPerson = rig.AddComponent<CivicFirstPersonController>();
            firstPerson.CameraPivot = pivot.transform;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame. The null test relies on Unity's overloaded
        /// equality, which treats already destroyed objects as null. Lane marks are both children
        /// of ribbons and list entries, so some are queued twice, which Destroy tolerates.
        /// </summary>
        private void ClearScene()
        {
            foreach (GameObject item in spawned)
            {
                if (item != null)
                {
                    Destroy(item);
                }
            }

            spawned.Clear();
            // Building and facade materials are made per building, each with its own texture and
            // normal map, so they go with the scene.
            foreach (Material material in buildingMaterials)
            {
                Destroy(material.mainTexture);
                Destroy(material.GetTexture("_BumpMap"));
                Destroy(material);
            }

            buildingMaterials.Clear();
            minimapBuildings.Clear();
            minimapRoads.Clear();
            // Cleared because the highlighted building was just destroyed, so the next pick does
            // not try to restore a material on a dead object.
            selected = null;
        }

        /// <summary>
        /// Full-scale single fragment with up to 160 buildings and 54 roads, centred on the origin
        /// where the rig starts.
        /// </summary>
        private void BuildStreet()
        {
            mode = "Street";
            ClearScene();
            AddFragment(kharkiv, Vector3.zero, 1.0f, 1.0f, 160, 54);
        }

        /// <summary>
        /// Two fragments at 0.86 scale, 235 m either side of the origin. Each pad is 450 × 0.86 =
        /// 387 m wide, so they span -428.5..-41.5 and 41.5..428.5, leaving an 83 m gap. Both lie
        /// partly beyond the minimap's ±270 m window.
        /// </summary>
        private void BuildCompare()
        {
            mode = "Compare";
            ClearScene();
            AddFragment(kharkiv, new Vector3(-235.0f, 0.0f, 0.0f), 0.82f, 0.86f, 130, 44);
            AddFragment(guanajuato, new Vector3(235.0f, 0.0f, 0.0f), 0.82f, 0.86f, 130, 38);
        }

        /// <summary>
        /// Both fragments share the origin at 0.95 scale. The second is lifted 0.35 m so its pad
        /// lies above the first instead of occupying the same plane.
        /// </summary>
        private void BuildOverlay()
        {
            mode = "Overlay";
            ClearScene();
            AddFragment(kharkiv, Vector3.zero, 0.55f, 0.95f, 140, 50);
            AddFragment(guanajuato, new Vector3(0.0f, 0.35f, 0.0f), 0.46f, 0.95f, 140, 38);
        }

        /// <summary>
        /// A 0.38-scale tabletop version. Because mode is set before AddFragment runs, buildings
        /// get 0.55 height, and both infill and facade details are skipped.
        /// </summary>
        private void BuildArTable()
        {
            mode = "AR Table";
            ClearScene();
            AddFragment(kharkiv, Vector3.zero, 0.75f, 0.38f, 150, 44);
        }

        /// <summary>
        /// The pad is a 0.16 m cube sunk by half its thickness, so its top is flush with offset.y.
        /// It keeps its collider as the walkable floor. Building and road counts are capped by the
        /// max arguments and by the fragment's own list sizes.
        /// </summary>
        private void AddFragment(CivicFragment fragment, Vector3 offset, float alpha, float scale, int maxBuildings, int maxRoads)
        {
            GameObject pad = GameObject.CreatePrimitive(PrimitiveType.Cube);
            pad.name = fragment.Label + " base";
            pad.transform.position = offset + new Vector3(0.0f, -0.08f, 0.0f);
            pad.transform.localScale = new Vector3(450.0f * scale, 0.16f, 450.0f * scale);
            pad.GetComponent<Renderer>().sharedMaterial = groundMaterial;
            spawned.Add(pad);
            AddNaturalInfill(offset, scale);

            int buildingCount = Mathf.Min(maxBuildings, fragment.Buildings.Count);
            for (int i = 0; i < buildingCount; i++)
            {
                Rect r = CivicFragmentData.Bounds(fragment.Buildings[i]);
                Vector2 c = CivicFragmentData.Center(fragment.Buildings[i]);
                // Footprint size comes from the bounding rectangle and is clamped to 1.8..28 m, so
                // tiny or huge footprints still give a usable box.
                float width = Mathf.Clamp(r.width * scale, 1.8f, 28.0f);
                float depth = Mathf.Clamp(r.height * scale, 1.8f, 28.0f);
                // Height cycles through eight steps of 1.45 m by index, from 4.4 m (i = 0) to
                // 14.55 m (i = 7). Example: i = 5 gives 11.65 m, which is over 11.2 and so lands
                // in the large families.
                float height = (4.4f + (i % 8) * 1.45f) * (mode == "AR Table" ? 0.55f : 1.0f);
                StreetBuildingFamily family = GetStreetBuildingFamily(i, width, depth, height);
                Material secondaryMaterial = CreateSecondaryMaterial(family, i);
                GameObject building = GameObject.CreatePrimitive(PrimitiveType.Cube);
                building.name = fragment.City + " building " + i;
                // Lifting the box by half its height puts its base at offset.y, because a
                // primitive cube is centred on its position.
                building.transform.position = offset + new Vector3(c.x * scale, height * 0.5f, c.y * scale);
                building.transform.localScale = new Vector3(width, height, depth);
                building.GetComponent<Renderer>().sharedMaterial = CreateBuildingMaterial(fragment.City, i, width, depth, height);
                // Both the primary and the secondary material are recorded so ClearScene can
                // destroy them and their textures. They are unique per building.
                buildingMaterials.Add(building.GetComponent<Renderer>().sharedMaterial);
                buildingMaterials.Add(secondaryMaterial);
                // The cube keeps its BoxCollider from CreatePrimitive, which is what
                // PickBuilding's raycast hits before it reads this component.
                CivicSelectable selectable = building.AddComponent<CivicSelectable>();
                selectable.Metadata = fragment.Label + " / building " + i + " / " + family;
                spawned.Add(building);
                minimapBuildings.Add(new Vector2(offset.x + c.x * scale, offset.z + c.y * scale));
                // Runs after scale and position are set, because the detail code reads the
                // renderer's world bounds.
                AddFacadeDetails(building, i, family, secondaryMaterial);

                // Multiples of 11 get a hot beacon and other multiples of 7 a calm one. Index 0
                // and index 77 are both hot, since the hot flag tests 11.
                if (i % 11 == 0 || i % 7 == 0)
                {
                    AddSemanticBeacon(building, height, i % 11 == 0);
                }
            }

            // Roads are drawn after the buildings. Their ribbons lie at ground level, so order
            // only affects the sequence in spawned.
            int roadCount = Mathf.Min(maxRoads, fragment.Roads.Count);
            for (int i = 0; i < roadCount; i++)
            {
                AddRoad(fragment.Roads[i], offset, scale);
            }
        }

        /// <summary>
        /// Skipped on the AR table. Otherwise it places three large fixed patches and 18 hashed
        /// ones, all scaled with the fragment. Each sits at its own height between 0.018 and about
        /// 0.027 m, so overlapping flat cubes never share a plane.
        /// </summary>
        private void AddNaturalInfill(Vector3 offset, float scale)
        {
            if (mode == "AR Table")
            {
                return;
            }

            AddPatch("dry earth infill", offset + new Vector3(-56.0f * scale, 0.018f, 44.0f * scale), new Vector3(190.0f * scale, 0.012f, 84.0f * scale), Quaternion.Euler(0.0f, -13.0f, 0.0f), dirtMaterial);
            AddPatch("concrete infill", offset + new Vector3(68.0f * scale, 0.019f, -48.0f * scale), new Vector3(156.0f * scale, 0.012f, 100.0f * scale), Quaternion.Euler(0.0f, 18.0f, 0.0f), sidewalkMaterial);
            AddPatch("muted ground infill", offset + new Vector3(-90.0f * scale, 0.020f, -88.0f * scale), new Vector3(100.0f * scale, 0.012f, 76.0f * scale), Quaternion.Euler(0.0f, 34.0f, 0.0f), groundMaterial);

            for (int i = 0; i < 18; i++)
            {
                // Maps a 0..1 hash to ±RadiusMeters × scale, so patches land within a 400 m square
                // at full scale.
                float x = (Random01(i * 13 + 2, i * 7 + 3) - 0.5f) * RadiusMeters * 2.0f * scale;
                float z = (Random01(i * 19 + 4, i * 11 + 5) - 0.5f) * RadiusMeters * 2.0f * scale;
                float pick = Random01(i, 3);
                // Thresholds split the hash into rough thirds: above 0.68 uses the ground
                // material, above 0.34 dirt, anything lower the sidewalk material.
                Material material = pick > 0.68f ? groundMaterial : (pick > 0.34f ? dirtMaterial : sidewalkMaterial);
                AddPatch("surface infill", offset + new Vector3(x, 0.024f + i * 0.0002f, z), new Vector3(8.0f + Random01(i, 1) * 24.0f, 0.012f, 2.6f + Random01(i, 2) * 9.0f), Quaternion.Euler(0.0f, Random01(i, i + 77) * 180.0f, 0.0f), material);
            }
        }

        /// <summary>
        /// Removing the collider keeps these thin decals out of physics and picking. Destroy on a
        /// component is also deferred to the end of the frame.
        /// </summary>
        private void AddPatch(string name, Vector3 position, Vector3 scale, Quaternion rotation, Material material)
        {
            GameObject patch = GameObject.CreatePrimitive(PrimitiveType.Cube);
            patch.name = name;
            patch.transform.SetPositionAndRotation(position, rotation);
            patch.transform.localScale = scale;
            patch.GetComponent<Renderer>().sharedMaterial = material;
            Collider collider = patch.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
            spawned.Add(patch);
        }

        /// <summary>
        /// Each segment becomes two ribbons. A 7 m sidewalk band is centred near y 0.005, and a 4.2
        /// m asphalt band with markings is centred near y 0.06. A polyline with fewer than two
        /// points adds nothing.
        /// </summary>
        private void AddRoad(List<Vector2> line, Vector3 offset, float scale)
        {
            for (int i = 0; i < line.Count - 1; i++)
            {
                AddRoadSegment(line[i], line[i + 1], offset + Vector3.up * 0.010f, scale, 7.0f * scale, sidewalkMaterial, -0.005f, false, i);
                AddRoadSegment(line[i], line[i + 1], offset + Vector3.up * 0.040f, scale, 4.2f * scale, roadMaterial, 0.020f, true, i);
                minimapRoads.Add(new Vector2(line[i].x * scale + offset.x, line[i].y * scale + offset.z));
                minimapRoads.Add(new Vector2(line[i + 1].x * scale + offset.x, line[i + 1].y * scale + offset.z));
            }
        }

        /// <summary>
        /// A cube is aimed along the segment with LookRotation, and its local z scale is set to the
        /// segment length. Segments shorter than 0.2 m are skipped, which also keeps LookRotation
        /// away from a zero direction. Ribbons keep their colliders.
        /// </summary>
        private void AddRoadSegment(Vector2 a, Vector2 b, Vector3 offset, float scale, float width, Material material, float y, bool markings, int seed)
        {
            Vector3 start = new Vector3(a.x * scale, y, a.y * scale) + offset;
            Vector3 end = new Vector3(b.x * scale, y, b.y * scale) + offset;
            Vector3 delta = end - start;
            if (delta.magnitude < 0.2f)
            {
                return;
            }

            GameObject ribbon = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ribbon.name = "street ribbon";
            ribbon.transform.position = (start + end) * 0.5f;
            ribbon.transform.rotation = Quaternion.LookRotation(delta.normalized, Vector3.up);
            ribbon.transform.localScale = new Vector3(width, 0.035f, delta.magnitude);
            ribbon.GetComponent<Renderer>().sharedMaterial = material;
            spawned.Add(ribbon);

            if (markings)
            {
                AddLaneMarks(ribbon.transform, delta.magnitude, width, seed);
            }
        }

        /// <summary>
        /// Marks are children of the ribbon, so their local coordinates are fractions of the
        /// ribbon's size, with local z running -0.5..0.5 along its length. Example: length 40 m
        /// gives 3 dashes centred at -1/3, 0 and 1/3. Each is 3.5/40 = 0.0875 local, which is 3.5
        /// m.
        /// </summary>
        private void AddLaneMarks(Transform road, float length, float width, int seed)
        {
            if (length < 10.0f)
            {
                return;
            }

            // One dash per 12 m, at least 1 and at most 8. Segments under 10 m already returned
            // above.
            int dash = Mathf.Clamp(Mathf.FloorToInt(length / 12.0f), 1, 8);
            for (int i = 0; i < dash; i++)
            {
                GameObject mark = GameObject.CreatePrimitive(PrimitiveType.Cube);
                mark.name = "lane dash";
                mark.transform.SetParent(road, false);
                // A local y of 0.62 on a 0.035 m ribbon sits about 0.022 m above its centre, just
                // over the top face at 0.0175.
                mark.transform.localPosition = new Vector3(0.0f, 0.62f, -0.5f + (i + 0.5f) / dash);
                // Width and length are divided by the parent's size so the world size stays fixed.
                // A 4.2 m road gives 0.42/4.2 = 0.1 local, which is 0.42 m. The caps of 0.18 and
                // 0.42 apply only to narrow or short ribbons.
                mark.transform.localScale = new Vector3(Mathf.Min(0.42f / Mathf.Max(width, 0.1f), 0.18f), 0.08f, Mathf.Min(3.5f / Mathf.Max(length, 0.1f), 0.42f));
                mark.GetComponent<Renderer>().sharedMaterial = laneMaterial;
                Collider collider = mark.GetComponent<Collider>();
                if (collider != null)
                {
                    Destroy(collider);
                }
                spawned.Add(mark);
            }

            // Segments whose index is a multiple of 11 get five crosswalk stripes across the road,
            // at local x -0.36..0.36 and a third of the way in from the start.
            if (seed % 11 == 0)
            {
                for (int offset = -2; offset <= 2; offset++)
                {
                    GameObject crosswalk = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    crosswalk.name = "crosswalk stripe";
                    crosswalk.transform.SetParent(road, false);
                    crosswalk.transform.localPosition = new Vector3(offset * 0.18f, 0.64f, -0.33f);
                    crosswalk.transform.localScale = new Vector3(0.045f, 0.08f, Mathf.Min(5.2f / Mathf.Max(length, 0.1f), 0.42f));
                    crosswalk.GetComponent<Renderer>().sharedMaterial = laneMaterial;
                    Collider collider = crosswalk.GetComponent<Collider>();
                    if (collider != null)
                    {
                        Destroy(collider);
                    }
                    spawned.Add(crosswalk);
                }
            }
        }

        /// <summary>
        /// Extrudes a footprint into a prism mesh. The first points.Count vertices form the ground
        /// ring and the rest the roof ring. The top cap uses the triangulation order, while the
        /// bottom cap reverses each triangle so the two caps face opposite ways. Each edge adds a
        /// two-triangle side quad. Fewer than three usable points fall back to a 2×2 square.
        /// </summary>
        private static GameObject CreateExtrudedBuilding(List<Vector2> footprint, Vector3 offset, float scale, float height)
        {
            GameObject root = new GameObject("extruded footprint");
            root.transform.position = offset;

            List<Vector2> points = CleanFootprint(footprint);
            if (points.Count < 3)
            {
                points = new List<Vector2> { new Vector2(-1.0f, -1.0f), new Vector2(1.0f, -1.0f), new Vector2(1.0f, 1.0f), new Vector2(-1.0f, 1.0f) };
            }

            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < points.Count; i++)
            {
                vertices.Add(new Vector3(points[i].x * scale, 0.0f, points[i].y * scale));
            }
            for (int i = 0; i < points.Count; i++)
            {
                vertices.Add(new Vector3(points[i].x * scale, height, points[i].y * scale));
            }

            List<int> triangles = new List<int>();
            List<int> cap = Triangulate(points);
            for (int i = 0; i < cap.Count; i += 3)
            {
                // Adding points.Count moves each cap index from the ground ring to the matching
                // roof vertex.
                triangles.Add(cap[i] + points.Count);
                triangles.Add(cap[i + 1] + points.Count);
                triangles.Add(cap[i + 2] + points.Count);
            }
            for (int i = 0; i < cap.Count; i += 3)
            {
                triangles.Add(cap[i + 2]);
                triangles.Add(cap[i + 1]);
                triangles.Add(cap[i]);
            }

            for (int i = 0; i < points.Count; i++)
            {
                // The modulo closes the ring, joining the last point back to the first.
                int next = (i + 1) % points.Count;
                triangles.Add(i);
                triangles.Add(i + points.Count);
                triangles.Add(next + points.Count);
                triangles.Add(i);
                triangles.Add(next + points.Count);
                triangles.Add(next);
            }

            Mesh mesh = new Mesh();
            mesh.name = "Civic footprint extrusion";
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            // Caps and sides share vertices, so RecalculateNormals averages normals across the
            // edges between them.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            MeshFilter filter = root.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            root.AddComponent<MeshRenderer>();
            root.AddComponent<MeshCollider>().sharedMesh = mesh;
            return root;
        }

        /// <summary>
        /// Merges consecutive points closer than 5 cm, drops a repeated closing point, and reverses
        /// the ring if its signed area is negative. The result is counter-clockwise, which IsEar's
        /// positive-cross test requires. Empty input returns an empty list.
        /// </summary>
        private static List<Vector2> CleanFootprint(List<Vector2> footprint)
        {
            List<Vector2> points = new List<Vector2>();
            foreach (Vector2 point in footprint)
            {
                if (points.Count == 0 || Vector2.Distance(points[points.Count - 1], point) > 0.05f)
                {
                    points.Add(point);
                }
            }

            if (points.Count > 2 && Vector2.Distance(points[0], points[points.Count - 1]) < 0.05f)
            {
                points.RemoveAt(points.Count - 1);
            }

            if (SignedArea(points) < 0.0f)
            {
                points.Reverse();
            }

            return points;
        }

        /// <summary>
        /// Ear clipping: it repeatedly finds a convex vertex whose triangle contains no other
        /// remaining vertex, emits that triangle and removes the vertex. Example: a square clips
        /// one ear, leaving three indices that form the second triangle. If no ear is found,
        /// clipping stops.
        /// </summary>
        private static List<int> Triangulate(List<Vector2> points)
        {
            List<int> triangles = new List<int>();
            List<int> indices = new List<int>();
            for (int i = 0; i < points.Count; i++)
            {
                indices.Add(i);
            }

            int guard = 0;
            // Each pass removes one vertex, so the 512-pass guard bounds the loop and stops early
            // only for polygons with more than 515 vertices.
            while (indices.Count > 3 && guard++ < 512)
            {
                bool earFound = false;
                for (int i = 0; i < indices.Count; i++)
                {
                    int previous = indices[(i - 1 + indices.Count) % indices.Count];
                    int current = indices[i];
                    int next = indices[(i + 1) % indices.Count];
                    if (IsEar(points, indices, previous, current, next))
                    {
                        triangles.Add(previous);
                        triangles.Add(current);
                        triangles.Add(next);
                        indices.RemoveAt(i);
                        earFound = true;
                        break;
                    }
                }

                if (!earFound)
                {
                    break;
                }
            }

            if (indices.Count == 3)
            {
                triangles.Add(indices[0]);
                triangles.Add(indices[1]);
                triangles.Add(indices[2]);
            }

            // If clipping produced nothing, such as for a fully collinear ring, it falls back to a
            // fan from vertex 0. That is correct for convex input.
            if (triangles.Count == 0)
            {
                for (int i = 1; i < points.Count - 1; i++)
                {
                    triangles.Add(0);
                    triangles.Add(i);
                    triangles.Add(i + 1);
                }
            }

            return triangles;
        }

        /// <summary>
        /// A vertex is an ear when its corner turns left by more than the 0.001 threshold, which
        /// rejects collinear points. No other remaining vertex may lie inside the triangle or on
        /// its edges.
        /// </summary>
        private static bool IsEar(List<Vector2> points, List<int> indices, int previous, int current, int next)
        {
            Vector2 a = points[previous];
            Vector2 b = points[current];
            Vector2 c = points[next];
            if (Cross(a, b, c) <= 0.001f)
            {
                return false;
            }

            foreach (int index in indices)
            {
                if (index == previous || index == current || index == next)
                {
                    continue;
                }
                if (PointInTriangle(points[index], a, b, c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shoelace formula, positive for counter-clockwise order. Example: the unit square (0,0),
        /// (1,0), (1,1), (0,1) sums to 0 + 1 + 1 + 0 = 2, giving an area of 1.
        /// </summary>
        private static float SignedArea(List<Vector2> points)
        {
            float sum = 0.0f;
            for (int i = 0; i < points.Count; i++)
            {
                int next = (i + 1) % points.Count;
                sum += points[i].x * points[next].y - points[next].x * points[i].y;
            }
            return sum * 0.5f;
        }

        /// <summary>
        /// The z component of (b-a)×(c-a). It is positive when c lies to the left of the direction
        /// from a to b.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        /// <summary>
        /// Assumes a counter-clockwise triangle. All three cross products must be non-negative, so
        /// points exactly on an edge or vertex count as inside.
        /// </summary>
        private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float c1 = Cross(p, a, b);
            float c2 = Cross(p, b, c);
            float c3 = Cross(p, c, a);
            return c1 >= 0.0f && c2 >= 0.0f && c3 >= 0.0f;
        }

        /// <summary>
        /// Reads the world bounds of the box, which is never rotated, so they match its faces
        /// exactly. Windows are spread evenly, with edges excluded. Example: a 10×12×11.65 m
        /// building gives 5 rows, 4 columns on the z faces and 5 on the x faces. That makes 18
        /// windows per row, 90 in all, each with four frame cubes.
        /// </summary>
        private void AddFacadeDetails(GameObject building, int seed, StreetBuildingFamily family, Material secondaryMaterial)
        {
            if (mode == "AR Table")
            {
                return;
            }

            Bounds bounds = building.GetComponent<Renderer>().bounds;
            AddRoof(building, bounds, family);
            AddBaseTrim(bounds, family, secondaryMaterial);
            AddMaterialPanels(bounds, family, secondaryMaterial, seed);
            AddDoor(bounds, seed);

            // One row per 2.2 m of height and one column per 2.3 m of width, each clamped to 1..8.
            int rows = Mathf.Clamp(Mathf.FloorToInt(bounds.size.y / 2.2f), 1, 8);
            int colsX = Mathf.Clamp(Mathf.FloorToInt(bounds.size.x / 2.3f), 1, 8);
            int colsZ = Mathf.Clamp(Mathf.FloorToInt(bounds.size.z / 2.3f), 1, 8);

            for (int row = 1; row <= rows; row++)
            {
                // Dividing by rows + 1 keeps every window off the bottom and top edges.
                float y = bounds.min.y + row * bounds.size.y / (rows + 1);
                for (int col = 1; col <= colsX; col++)
                {
                    float x = bounds.min.x + col * bounds.size.x / (colsX + 1);
                    // Windows sit 3.2 cm outside the face so they do not occupy the same plane as
                    // the wall.
                    AddWindow(new Vector3(x, y, bounds.min.z - 0.032f), new Vector3(0.58f, 0.42f, 0.032f), Quaternion.identity);
                    AddWindow(new Vector3(x, y, bounds.max.z + 0.032f), new Vector3(0.58f, 0.42f, 0.032f), Quaternion.identity);
                }
                for (int col = 1; col <= colsZ; col++)
                {
                    float z = bounds.min.z + col * bounds.size.z / (colsZ + 1);
                    AddWindow(new Vector3(bounds.min.x - 0.032f, y, z), new Vector3(0.032f, 0.42f, 0.58f), Quaternion.identity);
                    AddWindow(new Vector3(bounds.max.x + 0.032f, y, z), new Vector3(0.032f, 0.42f, 0.58f), Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Tile and concrete families get a taller plinth (0.92 m) than the others (0.58 m). The
        /// plinth wraps all four faces, but the trim band above it is added only on the two
        /// z-facing sides.
        /// </summary>
        private void AddBaseTrim(Bounds bounds, StreetBuildingFamily family, Material secondaryMaterial)
        {
            float baseHeight = family == StreetBuildingFamily.FacadeTiles || family == StreetBuildingFamily.ModularConcrete ? 0.92f : 0.58f;
            AddDetailCube("street material plinth", new Vector3(bounds.center.x, bounds.min.y + baseHeight * 0.5f, bounds.min.z - 0.052f), new Vector3(bounds.size.x * 1.02f, baseHeight, 0.080f), secondaryMaterial);
            AddDetailCube("street material plinth", new Vector3(bounds.center.x, bounds.min.y + baseHeight * 0.5f, bounds.max.z + 0.052f), new Vector3(bounds.size.x * 1.02f, baseHeight, 0.080f), secondaryMaterial);
            AddDetailCube("street material plinth", new Vector3(bounds.min.x - 0.052f, bounds.min.y + baseHeight * 0.5f, bounds.center.z), new Vector3(0.080f, baseHeight, bounds.size.z * 1.02f), secondaryMaterial);
            AddDetailCube("street material plinth", new Vector3(bounds.max.x + 0.052f, bounds.min.y + baseHeight * 0.5f, bounds.center.z), new Vector3(0.080f, baseHeight, bounds.size.z * 1.02f), secondaryMaterial);
            AddDetailCube("street level trim", new Vector3(bounds.center.x, bounds.min.y + baseHeight + 0.08f, bounds.min.z - 0.06f), new Vector3(bounds.size.x * 1.04f, 0.12f, 0.06f), trimMaterial);
            AddDetailCube("street level trim", new Vector3(bounds.center.x, bounds.min.y + baseHeight + 0.08f, bounds.max.z + 0.06f), new Vector3(bounds.size.x * 1.04f, 0.12f, 0.06f), trimMaterial);
        }

        /// <summary>
        /// Only facades at least 7.5 m wide get panels, and only on the min-z face. Brick buildings
        /// with odd seeds get just the left panel. Separators divide the height into floor bands.
        /// Example: 11.65 m gives floor(11.65/2.4) = 4 rows, so 3 separators at one quarter, one
        /// half and three quarters of the height.
        /// </summary>
        private void AddMaterialPanels(Bounds bounds, StreetBuildingFamily family, Material secondaryMaterial, int seed)
        {
            if (bounds.size.x < 7.5f)
            {
                return;
            }

            float panelHeight = Mathf.Clamp(bounds.size.y * 0.42f, 1.8f, 4.4f);
            // The panel centre sits at 58 percent of the height but no more than 4.6 m up, so on
            // tall buildings it stays near street level.
            float y = bounds.min.y + Mathf.Min(bounds.size.y * 0.58f, 4.6f);
            float panelWidth = bounds.size.x * (family == StreetBuildingFamily.Brick ? 0.14f : 0.18f);
            float leftX = bounds.center.x - bounds.size.x * 0.27f;
            float rightX = bounds.center.x + bounds.size.x * 0.27f;
            AddDetailCube("secondary facade panel", new Vector3(leftX, y, bounds.min.z - 0.060f), new Vector3(panelWidth, panelHeight, 0.075f), secondaryMaterial);
            if (family != StreetBuildingFamily.Brick || seed % 2 == 0)
            {
                AddDetailCube("secondary facade panel", new Vector3(rightX, y, bounds.min.z - 0.060f), new Vector3(panelWidth, panelHeight, 0.075f), secondaryMaterial);
            }

            int rows = Mathf.Clamp(Mathf.FloorToInt(bounds.size.y / 2.4f), 1, 7);
            for (int row = 1; row < rows; row++)
            {
                float rowY = bounds.min.y + row * bounds.size.y / rows;
                AddDetailCube("floor material separator", new Vector3(bounds.center.x, rowY, bounds.min.z - 0.062f), new Vector3(bounds.size.x * 0.95f, 0.055f, 0.055f), trimMaterial);
                AddDetailCube("floor material separator", new Vector3(bounds.center.x, rowY, bounds.max.z + 0.062f), new Vector3(bounds.size.x * 0.95f, 0.055f, 0.055f), trimMaterial);
            }
        }

        /// <summary>
        /// Buildings under 3.2 m get no door. seed % 4 picks the face: 0 for min z, 1 for max z, 2
        /// for min x, 3 for max x. The 1.75 m door is centred 0.95 m up, leaving its bottom 7.5 cm
        /// above the base.
        /// </summary>
        private void AddDoor(Bounds bounds, int seed)
        {
            if (bounds.size.y < 3.2f)
            {
                return;
            }

            int side = seed % 4;
            if (side == 0)
            {
                AddDetailCube("street door", new Vector3(bounds.center.x, bounds.min.y + 0.95f, bounds.min.z - 0.060f), new Vector3(0.90f, 1.75f, 0.080f), doorMaterial);
            }
            else if (side == 1)
            {
                AddDetailCube("street door", new Vector3(bounds.center.x, bounds.min.y + 0.95f, bounds.max.z + 0.060f), new Vector3(0.90f, 1.75f, 0.080f), doorMaterial);
            }
            else if (side == 2)
            {
                AddDetailCube("street door", new Vector3(bounds.min.x - 0.060f, bounds.min.y + 0.95f, bounds.center.z), new Vector3(0.080f, 1.75f, 0.90f), doorMaterial);
            }
            else
            {
                AddDetailCube("street door", new Vector3(bounds.max.x + 0.060f, bounds.min.y + 0.95f, bounds.center.z), new Vector3(0.080f, 1.75f, 0.90f), doorMaterial);
            }
        }

        /// <summary>
        /// A window is thin along the axis normal to its wall. scale.x &gt; scale.z therefore means
        /// it lies on a z-facing wall, so its frame runs along x. Otherwise the frame runs along z.
        /// </summary>
        private void AddWindow(Vector3 position, Vector3 scale, Quaternion rotation)
        {
            GameObject window = GameObject.CreatePrimitive(PrimitiveType.Cube);
            window.name = "facade window";
            window.transform.position = position;
            window.transform.rotation = rotation;
            window.transform.localScale = scale;
            window.GetComponent<Renderer>().sharedMaterial = windowMaterial;
            Collider collider = window.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
            spawned.Add(window);

            if (scale.x > scale.z)
            {
                // Frame bars sit 0.55 of the window height above and below its centre, and side
                // bars 0.56 of its width to each side, just outside the glass.
                AddDetailCube("window frame", position + Vector3.up * (scale.y * 0.55f), new Vector3(scale.x + 0.14f, 0.045f, scale.z * 0.8f), trimMaterial);
                AddDetailCube("window frame", position - Vector3.up * (scale.y * 0.55f), new Vector3(scale.x + 0.14f, 0.045f, scale.z * 0.8f), trimMaterial);
                AddDetailCube("window frame", position + Vector3.right * (scale.x * 0.56f), new Vector3(0.045f, scale.y + 0.10f, scale.z * 0.8f), trimMaterial);
                AddDetailCube("window frame", position - Vector3.right * (scale.x * 0.56f), new Vector3(0.045f, scale.y + 0.10f, scale.z * 0.8f), trimMaterial);
            }
            else
            {
                AddDetailCube("window frame", position + Vector3.up * (scale.y * 0.55f), new Vector3(scale.x * 0.8f, 0.045f, scale.z + 0.14f), trimMaterial);
                AddDetailCube("window frame", position - Vector3.up * (scale.y * 0.55f), new Vector3(scale.x * 0.8f, 0.045f, scale.z + 0.14f), trimMaterial);
                AddDetailCube("window frame", position + Vector3.forward * (scale.z * 0.56f), new Vector3(scale.x * 0.8f, scale.y + 0.10f, 0.045f), trimMaterial);
                AddDetailCube("window frame", position - Vector3.forward * (scale.z * 0.56f), new Vector3(scale.x * 0.8f, scale.y + 0.10f, 0.045f), trimMaterial);
            }
        }

        /// <summary>
        /// Tile and concrete families reuse the shared roofMaterial. The others get a fresh
        /// brick-patterned tile material seeded from a hash of the building's name. Every building
        /// gets a flat cap, and a pair of ±9° slabs is added for tiled roofs when both sides exceed
        /// 2.8 m.
        /// </summary>
        private void AddRoof(GameObject building, Bounds bounds, StreetBuildingFamily family)
        {
            bool concreteRoof = family == StreetBuildingFamily.ModularConcrete || family == StreetBuildingFamily.FacadeTiles;
            Material cover = concreteRoof ? roofMaterial : CreateTileRoofMaterial(family, building.name.GetHashCode());
            GameObject roof = GameObject.CreatePrimitive(PrimitiveType.Cube);
            roof.name = "flat roof cap";
            roof.transform.position = new Vector3(bounds.center.x, bounds.max.y + 0.04f, bounds.center.z);
            roof.transform.localScale = new Vector3(bounds.size.x * 1.02f, 0.08f, bounds.size.z * 1.02f);
            roof.GetComponent<Renderer>().sharedMaterial = cover;
            Collider roofCollider = roof.GetComponent<Collider>();
            if (roofCollider != null)
            {
                Destroy(roofCollider);
            }
            spawned.Add(roof);

            if (!concreteRoof && bounds.size.x > 2.8f && bounds.size.z > 2.8f)
            {
                GameObject a = GameObject.CreatePrimitive(PrimitiveType.Cube);
                a.name = "pitched tile roof";
                // The slabs sit 18 percent of the depth either side of the centre and tilt in
                // opposite directions about x, forming a shallow ridge along the building's x
                // axis.
                a.transform.position = new Vector3(bounds.center.x, bounds.max.y + 0.24f, bounds.center.z - bounds.size.z * 0.18f);
                a.transform.rotation = Quaternion.Euler(-9.0f, 0.0f, 0.0f);
                a.transform.localScale = new Vector3(bounds.size.x * 1.06f, 0.08f, bounds.size.z * 0.58f);
                a.GetComponent<Renderer>().sharedMaterial = cover;
                Collider aCollider = a.GetComponent<Collider>();
                if (aCollider != null)
                {
                    Destroy(aCollider);
                }
                spawned.Add(a);

                GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
                b.name = "pitched tile roof";
                b.transform.position = new Vector3(bounds.center.x, bounds.max.y + 0.24f, bounds.center.z + bounds.size.z * 0.18f);
                b.transform.rotation = Quaternion.Euler(9.0f, 0.0f, 0.0f);
                b.transform.localScale = new Vector3(bounds.size.x * 1.06f, 0.08f, bounds.size.z * 0.58f);
                b.GetComponent<Renderer>().sharedMaterial = cover;
                Collider bCollider = b.GetComponent<Collider>();
                if (bCollider != null)
                {
                    Destroy(bCollider);
                }
                spawned.Add(b);
            }

            // Parapets 0.28 m tall line all four edges, with their centres at the same 0.24 m lift
            // as the slabs.
            AddDetailCube("roof parapet", new Vector3(bounds.center.x, bounds.max.y + 0.24f, bounds.min.z - 0.04f), new Vector3(bounds.size.x * 1.05f, 0.28f, 0.08f), trimMaterial);
            AddDetailCube("roof parapet", new Vector3(bounds.center.x, bounds.max.y + 0.24f, bounds.max.z + 0.04f), new Vector3(bounds.size.x * 1.05f, 0.28f, 0.08f), trimMaterial);
            AddDetailCube("roof parapet", new Vector3(bounds.min.x - 0.04f, bounds.max.y + 0.24f, bounds.center.z), new Vector3(0.08f, 0.28f, bounds.size.z * 1.05f), trimMaterial);
            AddDetailCube("roof parapet", new Vector3(bounds.max.x + 0.04f, bounds.max.y + 0.24f, bounds.center.z), new Vector3(0.08f, 0.28f, bounds.size.z * 1.05f), trimMaterial);
        }

        /// <summary>
        /// PlasterCool roofs get a muted brown tile, and every other family a red one, both drawn
        /// with the brick generator.
        /// </summary>
        private static Material CreateTileRoofMaterial(StreetBuildingFamily family, int seed)
        {
            Color tile = family == StreetBuildingFamily.PlasterCool ? new Color(0.52f, 0.44f, 0.38f) : new Color(0.72f, 0.30f, 0.20f);
            return NewTexturedMaterial(tile, CreateBrickTexture(tile, seed + 71), 0.82f, 0.01f, new Vector2(2.8f, 1.6f));
        }

        /// <summary>
        /// The common path for decorative cubes: position, scale and material are set, the collider
        /// is removed so the cube does not block movement or picking, and it is registered for
        /// ClearScene.
        /// </summary>
        private void AddDetailCube(string name, Vector3 position, Vector3 scale, Material material)
        {
            GameObject detail = GameObject.CreatePrimitive(PrimitiveType.Cube);
            detail.name = name;
            detail.transform.position = position;
            detail.transform.localScale = scale;
            detail.GetComponent<Renderer>().sharedMaterial = material;
            Collider collider = detail.GetComponent<Collider>();
            if (collider != null)
            {
                Destroy(collider);
            }
            spawned.Add(detail);
        }

        /// <summary>
        /// A sphere is set 0.42 m above the given height. Its size is 6 percent of the height,
        /// clamped to 0.22..0.52. Example: 4.4 m gives 0.264, and 14.55 m clamps to 0.52. It keeps
        /// its collider but has no CivicSelectable, so a click that hits it selects nothing.
        /// </summary>
        private void AddSemanticBeacon(GameObject building, float height, bool hot)
        {
            Bounds bounds = building.GetComponent<Renderer>().bounds;
            GameObject beacon = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            beacon.name = hot ? "citizen concern beacon" : "semantic calm beacon";
            beacon.transform.position = new Vector3(bounds.center.x, height + 0.42f, bounds.center.z);
            beacon.transform.localScale = Vector3.one * Mathf.Clamp(height * 0.06f, 0.22f, 0.52f);
            beacon.GetComponent<Renderer>().sharedMaterial = hot ? semanticHotMaterial : semanticCalmMaterial;
            spawned.Add(beacon);
        }

        /// <summary>
        /// Only the first collider within 300 m counts, so a decal with a collider or a beacon in
        /// front of a building stops the pick. The previous building's material is restored before
        /// the new one is read. Clicking the highlighted building again therefore restores it,
        /// re-reads its real material and highlights it again.
        /// </summary>
        private void PickBuilding()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }

            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(ray, out RaycastHit hit, 300.0f))
            {
                return;
            }

            CivicSelectable selectable = hit.collider.GetComponent<CivicSelectable>();
            if (selectable == null)
            {
                return;
            }

            if (selected != null)
            {
                selected.GetComponent<Renderer>().sharedMaterial = selectedOriginalMaterial;
            }

            selected = selectable.gameObject;
            selectedOriginalMaterial = selected.GetComponent<Renderer>().sharedMaterial;
            selected.GetComponent<Renderer>().sharedMaterial = selectedMaterial;
        }

        /// <summary>
        /// OnGUI can run several times per frame, once per GUI event. Everything drawn here is
        /// cheap and recomputed on each call.
        /// </summary>
        private void OnGUI()
        {
            if (!showDebugOverlay)
            {
                return;
            }

            EnsureGuiStyles();
            DrawHud();
            DrawMinimap(new Rect(Screen.width - 232.0f, Screen.height - 232.0f, 196.0f, 196.0f));
        }

        /// <summary>
        /// Runs once, the first time the overlay is shown, because hudTitle stays non-null
        /// afterwards.
        /// </summary>
        private void EnsureGuiStyles()
        {
            if (hudTitle != null)
            {
                return;
            }

            hudTitle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 22,
                fontStyle = FontStyle.Bold,
                normal = { textColor = Color.white }
            };
            hudBody = new GUIStyle(GUI.skin.label)
            {
                fontSize = 15,
                normal = { textColor = new Color(0.78f, 0.92f, 0.94f) }
            };
            hudChip = new GUIStyle(GUI.skin.box)
            {
                fontSize = 13,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                normal = { textColor = Color.white }
            };
        }

        /// <summary>
        /// The panel grows from 178 to 218 pixels when a building is selected, to fit the metadata
        /// line. GUI.color tints every later GUI call, so it is reset to white after each tinted
        /// draw.
        /// </summary>
        private void DrawHud()
        {
            Rect panel = new Rect(24.0f, 24.0f, 438.0f, selected == null ? 178.0f : 218.0f);
            GUI.color = new Color(0.02f, 0.12f, 0.13f, 0.84f);
            GUI.Box(panel, GUIContent.none);
            GUI.color = Color.white;

            GUI.Label(new Rect(panel.x + 20.0f, panel.y + 18.0f, 380.0f, 32.0f), "Melredor Unity XR", hudTitle);
            GUI.Label(new Rect(panel.x + 20.0f, panel.y + 56.0f, 390.0f, 24.0f), "Mode: " + mode, hudBody);
            GUI.Label(new Rect(panel.x + 20.0f, panel.y + 84.0f, 390.0f, 24.0f), "WASD + mouse. H overlay. Esc unlocks cursor.", hudBody);

            DrawChip(panel.x + 20.0f, panel.y + 124.0f, "1 Street");
            DrawChip(panel.x + 118.0f, panel.y + 124.0f, "2 Compare");
            DrawChip(panel.x + 228.0f, panel.y + 124.0f, "3 Overlay");
            DrawChip(panel.x + 332.0f, panel.y + 124.0f, "4 AR");

            if (selected != null)
            {
                // Falls back to the GameObject name when the selected object has no
                // CivicSelectable.
                GUI.Label(new Rect(panel.x + 20.0f, panel.y + 174.0f, 390.0f, 30.0f), selected.GetComponent<CivicSelectable>()?.Metadata ?? selected.name, hudBody);
            }
        }

        private void DrawChip(float x, float y, string text)
        {
            GUI.color = new Color(0.02f, 0.54f, 0.58f, 0.94f);
            GUI.Box(new Rect(x, y, 88.0f, 34.0f), text, hudChip);
            GUI.color = Color.white;
        }

        /// <summary>
        /// The inner square is inset 16 pixels on each side, which is 164 pixels for the 196-pixel
        /// rect. Roads are drawn only as endpoint dots, then buildings, then the player last so it
        /// lies on top.
        /// </summary>
        private void DrawMinimap(Rect rect)
        {
            GUI.color = new Color(0.02f, 0.12f, 0.13f, 0.82f);
            GUI.Box(rect, GUIContent.none);
            Rect inner = new Rect(rect.x + 16.0f, rect.y + 16.0f, rect.width - 32.0f, rect.height - 32.0f);
            GUI.color = new Color(0.88f, 0.98f, 0.97f, 0.92f);
            GUI.DrawTexture(inner, Texture2D.whiteTexture);

            for (int i = 0; i + 1 < minimapRoads.Count; i += 2)
            {
                DrawMiniPoint(inner, minimapRoads[i], new Color(0.28f, 0.38f, 0.39f, 0.85f), 3.0f);
                DrawMiniPoint(inner, minimapRoads[i + 1], new Color(0.28f, 0.38f, 0.39f, 0.85f), 3.0f);
            }

            foreach (Vector2 b in minimapBuildings)
            {
                DrawMiniPoint(inner, b, new Color(0.02f, 0.58f, 0.62f, 0.82f), 4.0f);
            }

            if (analystRig != null)
            {
                DrawMiniPoint(inner, new Vector2(analystRig.position.x, analystRig.position.z), new Color(1.0f, 0.36f, 0.18f), 8.0f);
            }

            GUI.color = Color.white;
            GUI.Label(new Rect(rect.x + 18.0f, rect.y + rect.height - 28.0f, rect.width - 36.0f, 22.0f), "LIVE QUERY FRAGMENT", hudChip);
        }

        /// <summary>
        /// Maps world ±270 m onto the inner square. InverseLerp clamps, so points outside pile up
        /// on the border. The y range is reversed because GUI y grows downward. Example: world x
        /// 235 gives (235 + 270)/540 = 0.935, which is 153 pixels in.
        /// </summary>
        private static void DrawMiniPoint(Rect inner, Vector2 world, Color color, float size)
        {
            float x = inner.x + inner.width * Mathf.InverseLerp(-RadiusMeters * 1.35f, RadiusMeters * 1.35f, world.x);
            float y = inner.y + inner.height * Mathf.InverseLerp(RadiusMeters * 1.35f, -RadiusMeters * 1.35f, world.y);
            GUI.color = color;
            GUI.DrawTexture(new Rect(x - size * 0.5f, y - size * 0.5f, size, size), Texture2D.whiteTexture);
        }

        /// <summary>
        /// The family name appears in the selection metadata through its ToString text, so renaming
        /// a member changes what the HUD shows.
        /// </summary>
        private enum StreetBuildingFamily
        {
            PlasterLight = 0,
            PlasterCool = 1,
            PlasterWarm = 2,
            Brick = 3,
            FacadeTiles = 4,
            ModularConcrete = 5
        }
    }
}
