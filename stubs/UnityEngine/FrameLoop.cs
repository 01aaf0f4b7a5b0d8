// Part of the plain stand-in for the Unity engine, but not engine API: the host side. It plays
// the engine's part for the start and the tests: one call runs one frame with the input set for
// it, another empties the scene as loading a new scene does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What the host feeds one frame: keys pressed in it (a press lasts one frame), keys held,
    /// the mouse movement and a left click at a screen point.
    /// </summary>
    public sealed class FrameInput
    {
        public readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public Vector2 Look;
        public Vector2? Click;
    }

    /// <summary>
    /// One GUI call of the frame: where, what text, in which colour, and the texture if any.
    /// </summary>
    public readonly struct GuiDraw
    {
        public GuiDraw(Rect rect, string text, Color color, Texture texture)
        {
            Rect = rect;
            Text = text;
            Color = color;
            Texture = texture;
        }

        public Rect Rect { get; }
        public string Text { get; }
        public Color Color { get; }
        public Texture Texture { get; }
    }

    public static class FrameLoop
    {
        internal static FrameInput input = new FrameInput();
        internal static readonly List<GuiDraw> drawn = new List<GuiDraw>();

        public static IReadOnlyList<GuiDraw> Drawn => drawn;
        public static IReadOnlyList<GameObject> Objects => GameObject.live;

        /// <summary>
        /// Start on each behaviour not yet started (also those added meanwhile), then Update on
        /// each enabled one, then OnGUI, then the frame's Destroy calls.
        /// </summary>
        public static void Run(FrameInput frameInput)
        {
            input = frameInput;
            if (frameInput.Click is Vector2 click)
            {
                Input.mousePosition = new Vector3(click.x, click.y, 0.0f);
            }

            List<MonoBehaviour> unstarted;
            while ((unstarted = Behaviours().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in unstarted)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started))
            {
                Call(behaviour, "Update");
            }

            drawn.Clear();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started))
            {
                Call(behaviour, "OnGUI");
            }

            Object.FlushDestroyed();
            input = new FrameInput();
        }

        public static void ClearScene()
        {
            foreach (GameObject item in GameObject.live.ToList())
            {
                Object.Destroy(item);
            }
            Object.FlushDestroyed();
            drawn.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return GameObject.live.SelectMany(item => item.components.OfType<MonoBehaviour>()).Where(b => b != null && b.enabled).ToList();
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (info != null)
            {
                ((Action)info.CreateDelegate(typeof(Action), behaviour))();
            }
        }
    }
}
