/*
 * Each test drives the demo scene through FrameLoop and reads back what it holds. The constructor
 * clears the scene, adds the CivicXRDemo object and runs one frame so that the scene is built. The
 * helpers turn key presses, clicks and held input into further frames. The tests then look up
 * scene objects by name or by their CivicSelectable component, and the HUD through the text and
 * texture entries in FrameLoop.Drawn. FrameLoop's scene is static and shared, so these tests rely
 * on the assembly-wide setting that turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Melredor.UnityXR.Tests
{
    public class CivicXRDemoTests
    {
        /// <summary>
        /// The highlight colour a selected building's material takes; it is compared with Equals,
        /// so it must match exactly.
        /// </summary>
        private static readonly Color Selection = new Color(1.0f, 0.83f, 0.25f);

        /// <summary>
        /// xUnit builds a fresh instance for every test, so each test starts from a cleared scene
        /// with one frame already run.
        /// </summary>
        public CivicXRDemoTests()
        {
            FrameLoop.ClearScene();
            new GameObject("CivicXRDemo").AddComponent<CivicXRDemo>();
            FrameLoop.Run(new FrameInput());
        }

        [Fact]
        public void StartBuildsTheKharkivStreet()
        {
            Assert.Single(Named("Kharkiv / Constitution Square base"));
            // The Standard shader reads smoothness from _Glossiness; the ground's roughness is 0.97.
            Assert.Equal(0.03f, Named("Kharkiv / Constitution Square base")[0].GetComponent<Renderer>().sharedMaterial.floats["_Glossiness"], 3);
            List<GameObject> buildings = Buildings();
            Assert.Equal(12, buildings.Count);
            GameObject first = buildings[0];
            Assert.Equal("Kharkiv building 0", first.name);
            Assert.StartsWith("Kharkiv / Constitution Square / building 0 / ", first.GetComponent<CivicSelectable>().Metadata);
            // The closed 20 m ring's vertex average lies at (-2, -2); the first height step is 4.4 m.
            AssertNear(new Vector3(-2f, 2.2f, -2f), first.transform.position);
            // The x and z scale of 20 match the 20 m ring.
            AssertNear(new Vector3(20f, 4.4f, 20f), first.transform.localScale);
            Assert.NotEmpty(Named("facade window"));
            Assert.NotEmpty(Named("roof parapet"));
            Assert.NotEmpty(Named("dry earth infill"));
            // A road of n points has n − 1 segments; for example, a 5-point road gives 4 segments
            // and so 8 ribbons.
            int segments = CivicFragmentData.Load(CityKey.Kharkiv).Roads.Sum(road => road.Count - 1);
            Assert.Equal(2 * segments, Named("street ribbon").Count);
            Assert.NotEmpty(Named("lane dash"));
            Assert.Equal(LightType.Directional, Named("Analyst Sun")[0].GetComponent<Light>().type);
            GameObject rig = Named("Analyst Rig")[0];
            Assert.NotNull(rig.GetComponent<CharacterController>());
            Assert.Equal("Camera Pivot", rig.GetComponent<CivicFirstPersonController>().CameraPivot.gameObject.name);
            AssertNear(new Vector3(-18f, 1.75f, 52f), Camera.main.transform.position, 0.02f);
        }

        [Fact]
        public void NumberKeysRebuildTheScene()
        {
            // These are captured before the key press so that afterwards `== null` can show they
            // were destroyed.
            Material material = Buildings()[0].GetComponent<Renderer>().sharedMaterial;
            Texture texture = material.mainTexture;
            Texture normal = material.GetTexture("_BumpMap");
            Press(KeyCode.Alpha2);
            // The old buildings' own materials and textures go; the shared ground stays.
            Assert.True(material == null && texture == null && normal == null);
            Assert.False(Named("Kharkiv / Constitution Square base").Single().GetComponent<Renderer>().sharedMaterial == null);
            // 12 Kharkiv buildings plus 11 Guanajuato ones, with the two bases placed at x −235
            // and +235.
            Assert.Equal(23, Buildings().Count);
            Assert.Equal(-235f, Named("Kharkiv / Constitution Square base").Single().transform.position.x);
            Assert.Equal(235f, Named("Guanajuato / Centro base").Single().transform.position.x);

            Press(KeyCode.Alpha3);
            Assert.Equal(23, Buildings().Count);
            // Overlay keeps both cities, but the Guanajuato base moves to x 0.
            Assert.Equal(0f, Named("Guanajuato / Centro base").Single().transform.position.x);

            Press(KeyCode.Alpha4);
            Assert.Equal(12, Buildings().Count);
            Assert.Empty(Named("Guanajuato / Centro base"));
            Assert.Empty(Named("facade window"));
            Assert.Empty(Named("dry earth infill"));
            // The 0.01 margin allows for float error on a height limit of about 8 m.
            Assert.All(Buildings(), b => Assert.True(b.transform.localScale.y <= 8.01f));

            // Returning to Street brings back the single-city scene and its details.
            Press(KeyCode.Alpha1);
            Assert.Equal(12, Buildings().Count);
            Assert.Single(Named("Kharkiv / Constitution Square base"));
            Assert.NotEmpty(Named("facade window"));
            // Buildings 0 and 11 get the hot beacon, building 7 the calm one.
            List<GameObject> hot = Named("citizen concern beacon");
            Assert.Equal(2, hot.Count);
            Assert.Single(Named("semantic calm beacon"));
            Assert.All(hot, beacon => Assert.Equal(new Color(1.0f, 0.36f, 0.18f), beacon.GetComponent<Renderer>().sharedMaterial.color));
        }

        [Fact]
        public void HTogglesTheHud()
        {
            // The HUD starts hidden, so nothing is drawn.
            Assert.Empty(FrameLoop.Drawn);
            Press(KeyCode.H);
            List<string> texts = Texts();
            // Until a building is picked, the eighth line shows this placeholder heading.
            Assert.Equal(new[] { "Melredor Unity XR", "Mode: Street", "WASD + mouse. H overlay. Esc unlocks cursor.", "1 Street", "2 Compare", "3 Overlay", "4 AR", "LIVE QUERY FRAGMENT" }, texts);
            // The map's backdrop, both ends of each road segment, each building and the camera.
            int segments = CivicFragmentData.Load(CityKey.Kharkiv).Roads.Sum(road => road.Count - 1);
            // For example, 30 road segments would give 1 + 60 + 12 + 1 = 74 textured draws.
            Assert.Equal(1 + 2 * segments + 12 + 1, FrameLoop.Drawn.Count(d => d.Texture != null));

            Press(KeyCode.Alpha4);
            Assert.Contains("Mode: AR Table", Texts());
            Press(KeyCode.H);
            // H hides the HUD again even in AR mode.
            Assert.Empty(FrameLoop.Drawn);
        }

        [Fact]
        public void ClickSelectsTheBuildingInFront()
        {
            Press(KeyCode.H);
            List<string> before = Texts();
            // A click low on the screen that hits no building changes neither the HUD text nor any
            // building's colour.
            Click(640f, 719f);
            Assert.Equal(before, Texts());
            Assert.DoesNotContain(Buildings(), b => b.GetComponent<Renderer>().sharedMaterial.color.Equals(Selection));

            GameObject first = Buildings()[0];
            Material original = first.GetComponent<Renderer>().sharedMaterial;
            // From the start pose, a ray through this point meets building 0.
            Click(640f, 360f);
            Assert.Equal(Selection, first.GetComponent<Renderer>().sharedMaterial.color);
            Assert.Contains(first.GetComponent<CivicSelectable>().Metadata, Texts());
            // After a selection, the eighth text entry holds the picked building's metadata in
            // place of the placeholder.
            Assert.StartsWith("Kharkiv / Constitution Square / building 0 / ", Texts()[7]);

            // Picking another building gives the first its own material back.
            Click(100f, 400f);
            // Assert.Same checks reference identity: the very material instance comes back, not an
            // equal copy.
            Assert.Same(original, first.GetComponent<Renderer>().sharedMaterial);
            Assert.Equal(Selection, Buildings()[1].GetComponent<Renderer>().sharedMaterial.color);
        }

        [Fact]
        public void TheRigWalksAndLooks()
        {
            // The first frame, run in the constructor, has already locked and hidden the cursor.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
            Transform rig = Named("Analyst Rig")[0].transform;
            // The start point is recorded only after 30 idle frames.
            Run(30, new FrameInput());
            Vector3 start = rig.position;
            FrameInput walk = new FrameInput();
            walk.Held.Add(KeyCode.W);
            Run(90, walk);
            // 90 frames of 1/90 s at 7 m/s along the 156° heading, on the pad's top.
            Vector3 facing = Quaternion.Euler(0f, 156f, 0f) * Vector3.forward;
            AssertNear(start + facing * 7f, rig.position);
            Assert.True(rig.GetComponent<CharacterController>().isGrounded);

            // The heading turns from 156 to 178 degrees, 22 degrees for the 10 units of horizontal
            // look; the −100 vertical look would carry the pitch past the limit.
            Run(1, new FrameInput { Look = new Vector2(10f, -100f) });
            AssertNear(Quaternion.Euler(0f, 178f, 0f) * Vector3.forward, rig.TransformDirection(Vector3.forward));
            // The pitch stops at 65 degrees down.
            Vector3 view = Camera.main.transform.TransformDirection(Vector3.forward);
            // At the 65-degree limit the forward y is −sin 65° ≈ −0.906.
            Assert.Equal(-MathF.Sin(65f * MathF.PI / 180f), view.y, 3);

            Press(KeyCode.Escape);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            // With the cursor unlocked, look input is ignored and the heading stays at 178
            // degrees.
            Run(1, new FrameInput { Look = new Vector2(10f, 0f) });
            AssertNear(Quaternion.Euler(0f, 178f, 0f) * Vector3.forward, rig.TransformDirection(Vector3.forward));
            Press(KeyCode.Escape);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void ARigWithNoGroundFallsAndIsPutBack()
        {
            Transform rig = Named("Analyst Rig")[0].transform;
            // The Compare pads leave the start pose over the gap between them.
            Press(KeyCode.Alpha2);
            float lowest = 0f;
            // The loop stops once the rig has dropped below −7 and then come back above 0, or
            // after 200 frames.
            for (int frame = 0; frame < 200 && !(lowest < -7f && rig.position.y > 0f); frame++)
            {
                FrameLoop.Run(new FrameInput());
                lowest = Math.Min(lowest, rig.position.y);
            }
            Assert.True(lowest < -7.5f);
            // The rig is put back at the start x and z, with y 0.1.
            AssertNear(new Vector3(-18f, 0.1f, 52f), rig.position);
        }

        /// <summary>
        /// The key sits in Pressed for this single frame only.
        /// </summary>
        private static void Press(KeyCode key)
        {
            FrameInput input = new FrameInput();
            input.Pressed.Add(key);
            FrameLoop.Run(input);
        }

        private static void Click(float x, float y)
        {
            FrameLoop.Run(new FrameInput { Click = new Vector2(x, y) });
        }

        /// <summary>
        /// The same input object is reused every frame, so a key in Held stays held throughout.
        /// </summary>
        private static void Run(int frames, FrameInput input)
        {
            for (int i = 0; i < frames; i++)
            {
                FrameLoop.Run(input);
            }
        }

        /// <summary>
        /// Matches the exact name against every object in the scene.
        /// </summary>
        private static List<GameObject> Named(string name) => FrameLoop.Objects.Where(o => o.name == name).ToList();

        /// <summary>
        /// A building is any object that carries a CivicSelectable component.
        /// </summary>
        private static List<GameObject> Buildings() => FrameLoop.Objects.Where(o => o.GetComponent<CivicSelectable>() != null).ToList();

        /// <summary>
        /// Only the text entries, in the order they were drawn.
        /// </summary>
        private static List<string> Texts() => FrameLoop.Drawn.Where(d => d.Text != null).Select(d => d.Text).ToList();

        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            Assert.True((expected - actual).magnitude <= tolerance, $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");
        }
    }
}
