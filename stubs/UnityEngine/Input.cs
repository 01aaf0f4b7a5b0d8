// A plain stand-in for the Unity engine: input, cursor, screen and time, answered from what the
// host (UnityEngine.StandIn.FrameLoop) set for the current frame.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        A,
        D,
        H,
        S,
        W,
        Escape
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => FrameLoop.input.Pressed.Contains(key);

        public static bool GetMouseButtonDown(int button) => button == 0 && FrameLoop.input.Click != null;

        /// <summary>
        /// "Horizontal" and "Vertical" come from the held W A S D keys, "Mouse X" and "Mouse Y"
        /// from the frame's mouse movement; with no smoothing both forms answer alike.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            FrameInput input = FrameLoop.input;
            switch (axisName)
            {
                case "Horizontal":
                    return (input.Held.Contains(KeyCode.D) ? 1.0f : 0.0f) - (input.Held.Contains(KeyCode.A) ? 1.0f : 0.0f);
                case "Vertical":
                    return (input.Held.Contains(KeyCode.W) ? 1.0f : 0.0f) - (input.Held.Contains(KeyCode.S) ? 1.0f : 0.0f);
                case "Mouse X":
                    return input.Look.x;
                case "Mouse Y":
                    return input.Look.y;
                default:
                    return 0.0f;
            }
        }

        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Time
    {
        /// <summary>
        /// A fixed frame time at the 90 frames a second that the scene asks for.
        /// </summary>
        public static float deltaTime => 1.0f / 90.0f;
    }

    public class UnityException : System.Exception
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class TextAreaAttribute : System.Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }
}
