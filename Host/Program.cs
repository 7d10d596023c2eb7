// The start: stands in for the Unity player. Builds the scene it is asked for, runs frames at 60 per
// second of game time, and reads commands from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public const string FirstScene = "0_Gdpr";
        // The scenes that run on their own; the others are reached through them.
        public static readonly string[] Starts = { FirstScene, "EasyStoreDemo" };

        public static int Main(string[] args)
        {
            string scene = FirstScene;
            // The loop stops one short of the end, so args[i + 1] always exists. A trailing
            // "--scene" with no value is ignored, and when "--scene" appears twice the later pair
            // wins.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--scene") scene = args[i + 1];
            }
            // Only names in Starts may begin a run. For example, "--scene 1_Load" prints the
            // allowed names and exits with code 2 before anything is registered or loaded.
            if (Array.IndexOf(Starts, scene) < 0)
            {
                Console.WriteLine("scene '" + scene + "' does not start on its own; --scene takes: " + string.Join(", ", Starts));
                return 2;
            }
            Player.Start(scene);
            string line;
            // ReadLine returns null at the end of input, so both end of input and a "quit" line
            // fall through to Engine.Quit and exit code 0.
            while ((line = Console.ReadLine()) != null)
            {
                if (!Player.Execute(line, Console.Out)) break;
            }
            Engine.Quit();
            return 0;
        }
    }

    /// What the player does: frames, taps, drags, and reading the screen.
    public static class Player
    {
        /// <summary>
        /// One frame is 1/60 s, about 0.0167 s of game time. It is also the deltaTime of every
        /// synthetic touch.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Copies each builder in Scenes.All into Engine.SceneBuilders by key. Calling it again
        /// rewrites the same entries rather than adding duplicates.
        /// </summary>
        public static void Register()
        {
            foreach (var scene in Scenes.All)
            {
                Engine.SceneBuilders[scene.Key] = scene.Value;
            }
        }

        /// <summary>
        /// Registration happens before LoadScene so the builders are in Engine.SceneBuilders when
        /// the scene is loaded by name. One frame then runs.
        /// </summary>
        public static void Start(string scene)
        {
            Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
            Frames(1);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Engine.Frame(FrameTime);
        }

        static Touch MakeTouch(Vector2 at, Vector2 delta, TouchPhase phase, int finger = 0)
        {
            return new Touch { fingerId = finger, position = at, deltaPosition = delta, phase = phase, tapCount = 1, deltaTime = FrameTime };
        }

        /// <summary>
        /// A tap takes three frames: one with the touch Began, then one with it Ended at the same
        /// point, then two more. Both touches have zero movement.
        /// </summary>
        public static void Tap(float x, float y)
        {
            var at = new Vector2(x, y);
            Engine.SetTouches(MakeTouch(at, Vector2.zero, TouchPhase.Began));
            Frames(1);
            Engine.SetTouches(MakeTouch(at, Vector2.zero, TouchPhase.Ended));
            Frames(2);
        }

        public static void Drag(float x1, float y1, float x2, float y2, int steps = 10)
        {
            var from = new Vector2(x1, y1);
            var last = from;
            Engine.SetTouches(MakeTouch(from, Vector2.zero, TouchPhase.Began));
            Frames(1);
            for (int i = 1; i <= steps; i++)
            {
                // Step i sits at from + (to - from) * i / steps, and deltaPosition is the move
                // since the previous step. For example, drag 0 0 100 0 with 10 steps moves 10 px a
                // frame and ends at 100,0, taking 1 + 10 + 2 = 13 frames.
                var at = Vector2.Lerp(from, new Vector2(x2, y2), (float)i / steps);
                Engine.SetTouches(MakeTouch(at, at - last, TouchPhase.Moved));
                Frames(1);
                last = at;
            }
            Engine.SetTouches(MakeTouch(last, Vector2.zero, TouchPhase.Ended));
            Frames(2);
        }

        /// Two fingers about (x, y), moving from d1 to d2 pixels apart.
        public static void Pinch(float x, float y, float d1, float d2, int steps = 10)
        {
            // Runs steps + 2 times. At i = 0 the touches are Began at d1 apart, at 1..steps they
            // are Moved, and at steps + 1 they are Ended, with Min holding the factor at 1. For
            // example, d1 100, d2 200 and 10 steps take each finger from 50 to 100 px off x. The
            // fingers have ids 0 and 1.
            for (int i = 0; i <= steps + 1; i++)
            {
                float d = Mathf.Lerp(d1, d2, (float)Mathf.Min(i, steps) / steps) / 2;
                var phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
                Engine.SetTouches(MakeTouch(new Vector2(x - d, y), Vector2.zero, phase), MakeTouch(new Vector2(x + d, y), Vector2.zero, phase, 1));
                Frames(1);
            }
            Frames(1);
        }

        /// Runs one command line; false on quit.
        public static bool Execute(string line, TextWriter o)
        {
            var w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return true;
            // Parses word i in the invariant culture, so "1.5" reads the same under any locale. A
            // missing or bad word throws, and the catch below reports it.
            Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            try
            {
                switch (w[0])
                {
                    case "quit": return false;
                    case "frames": Frames(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                    case "tap":
                        // Exactly two words after "tap", the first of them numeric, are
                        // coordinates, so "tap 10 20" taps a point. Anything else is joined with
                        // single spaces and looked up as a name, so "tap Start  new" looks for
                        // "Start new".
                        if (w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) Tap(f(1), f(2));
                        else if (!Screens.TapNamed(string.Join(" ", w.Skip(1)))) o.WriteLine("no touch target named '" + string.Join(" ", w.Skip(1)) + "'");
                        break;
                    case "drag": Drag(f(1), f(2), f(3), f(4)); break;
                    case "pinch": Pinch(f(1), f(2), f(3), f(4)); break;
                    case "screen": o.Write(Screens.Describe()); break;
                    default: o.WriteLine("commands: frames N, tap NAME, tap X Y, drag X1 Y1 X2 Y2, pinch X Y D1 D2, screen, quit"); break;
                }
            }
            catch (Exception e)
            {
                // The error is printed with its full exception text, and the method still returns
                // true, so the read loop carries on.
                o.WriteLine("error: " + e);
            }
            return true;
        }
    }
}
