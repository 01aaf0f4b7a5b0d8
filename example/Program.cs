// The start: plays the engine's part for CivicXRDemo. It runs the first frame, then one line of
// standard input a frame: 1 2 3 4 h esc are keys pressed, w a s d are held, "look DX DY" moves
// the mouse, "click X Y" clicks at that screen point, and a number at the end repeats the frame
// (presses and the click come in its first run only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melredor.UnityXR;
using UnityEngine;
using UnityEngine.StandIn;

namespace Melredor.UnityXR.Example
{
    public static class Program
    {
        /// <summary>
        /// Keys that count as pressed only in the first frame a line runs, since the host keeps a
        /// press for one frame.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> Pressed = new Dictionary<string, KeyCode>
        {
            ["1"] = KeyCode.Alpha1, ["2"] = KeyCode.Alpha2, ["3"] = KeyCode.Alpha3, ["4"] = KeyCode.Alpha4, ["h"] = KeyCode.H, ["esc"] = KeyCode.Escape
        };

        /// <summary>
        /// Keys held in every frame the line runs, repeats included.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> Held = new Dictionary<string, KeyCode>
        {
            ["w"] = KeyCode.W, ["a"] = KeyCode.A, ["s"] = KeyCode.S, ["d"] = KeyCode.D
        };

        public static void Main()
        {
            // The demo component exists before any frame runs, so the first FrameLoop.Run calls
            // its Start and the opening Print shows its first screen.
            new GameObject("CivicXRDemo").AddComponent<CivicXRDemo>();
            FrameLoop.Run(new FrameInput());
            Print();
            string line;
            // Reads until standard input ends; each line runs its frames and then prints once.
            while ((line = Console.ReadLine()) != null)
            {
                RunLine(line);
            }
        }

        private static void RunLine(string line)
        {
            // Runs of spaces are dropped; an empty line has no tokens and runs one frame with no
            // input.
            string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            FrameInput first = new FrameInput();
            Vector2 look = Vector2.zero;
            int repeat = 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                // Lower-cased so ESC or W match too, while the error message shows the token as
                // typed.
                string token = tokens[i].ToLowerInvariant();
                if (Pressed.TryGetValue(token, out KeyCode key))
                {
                    first.Pressed.Add(key);
                }
                else if (Held.TryGetValue(token, out KeyCode heldKey))
                {
                    first.Held.Add(heldKey);
                }
                else if ((token == "look" || token == "click") && i + 2 < tokens.Length && TryNumber(tokens[i + 1], out float a) && TryNumber(tokens[i + 2], out float b))
                {
                    if (token == "look")
                    {
                        look = new Vector2(a, b);
                    }
                    else
                    {
                        first.Click = new Vector2(a, b);
                    }
                    i += 2;
                }
                else if (i == tokens.Length - 1 && int.TryParse(token, out int count) && count > 0)
                {
                    repeat = count;
                }
                else
                {
                    Console.WriteLine("unknown token: " + tokens[i]);
                    // No frame has run yet, so a bad token drops the whole line.
                    return;
                }
            }

            for (int frame = 0; frame < repeat; frame++)
            {
                // Only the first frame carries the presses and the click.
                FrameInput input = frame == 0 ? first : new FrameInput();
                // For the first frame this adds the set to itself; for later frames it copies in
                // the held keys.
                input.Held.UnionWith(first.Held);
                // The same movement applies in each frame, so "look 2 0 5" moves the mouse by (2,
                // 0) five times.
                input.Look = look;
                FrameLoop.Run(input);
            }
            Print();
        }

        /// <summary>
        /// Invariant culture, so a decimal point parses whatever the machine's locale.
        /// </summary>
        private static bool TryNumber(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static void Print()
        {
            // Only draws with text make up the HUD line; textures are only counted.
            List<string> texts = FrameLoop.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text).ToList();
            int textures = FrameLoop.Drawn.Count(d => d.Texture != null);
            // Objects with a CivicSelectable component are counted as buildings.
            int buildings = FrameLoop.Objects.Count(o => o.GetComponent<CivicSelectable>() != null);
            Vector3 eye = Camera.main.transform.position;
            Console.WriteLine("screen: " + (texts.Count == 0 ? "(no HUD)" : string.Join(" | ", texts)));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "textures drawn: {0}, objects: {1}, buildings: {2}, camera: ({3:F2}, {4:F2}, {5:F2})", textures, FrameLoop.Objects.Count, buildings, eye.x, eye.y, eye.z));
        }
    }
}
