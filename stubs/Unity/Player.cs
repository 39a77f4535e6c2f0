// Unity stand-in: the player. It runs frames in real time and, between frames, takes typed
// commands from standard input, one a line, in place of a screen, a mouse and a keyboard:
//   click PATH            press a Button or Toggle (nothing happens on an inactive or off one)
//   type PATH TEXT        set an InputField's text (\n in TEXT is a new line); the caret ends after it
//   select PATH FROM TO   select an InputField's text from one position to another (mouse drag)
//   key KEY [KEY...]      hold keys for one frame (KeyCode names: LeftControl Z, DownArrow ...)
//   mouse down|move|up X Y   the left mouse button at a screen point
//   scroll N              the mouse wheel for one frame
//   rightclick PATH       right mouse button over the object at PATH (what Physics.Raycast hits)
//   wait SECONDS          let the frames run
//   show [PATH]           print the active objects under PATH with their texts: the screen
//   quit                  end the program; the end of input does the same once pending work is done
// PATH is the path from the object tagged UI, as the scripts write it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly bool[] buttonDown = new bool[3], buttonHeld = new bool[3], buttonUp = new bool[3];
        internal static float scroll;
        internal static GameObject rayTarget;

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonUp[button]; }
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll : 0f; }

        /// <summary>What a command holds for one frame is let go after it.</summary>
        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(buttonDown, 0, 3);
            Array.Clear(buttonUp, 0, 3);
            scroll = 0;
            rayTarget = null;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public class Camera : Behaviour
    {
        static Camera mainCamera;
        public static Camera main { get { return mainCamera ?? (mainCamera = new GameObject("Main Camera", false).AddComponent<Camera>()); } }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray { origin = position }; }
    }

    public static class Physics
    {
        /// <summary>Hits the object a `rightclick` command named, in the frame after it.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (Input.rayTarget == null) return false;
            hit.collider = Input.rayTarget.GetComponent<Collider>();
            hit.point = ray.origin;
            return true;
        }
    }

    public static class Player
    {
        internal static volatile bool quitting;
        const float FrameSeconds = 0.02f;

        /// <summary>Runs the frames until quit, then gives every script its OnDestroy and empties the scene.</summary>
        public static void Run(string[] args)
        {
            Debug.Log("Player started, arguments: " + string.Join(" ", args));
            quitting = false;
            BlockingCollection<string> lines = new BlockingCollection<string>();
            // The next line is read only once the one before has run, so that a dialog reading the
            // same terminal gets the line typed for it.
            SemaphoreSlim ran = new SemaphoreSlim(0);
            TextReader input = Console.In;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                    ran.Wait();
                }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            float waitUntil = 0, idleSince = -1, inputEndedAt = -1;
            bool started = false;
            while (!quitting)
            {
                float now = (float)clock.Elapsed.TotalSeconds;
                Time.deltaTime = Math.Max(now - Time.time, 0.001f);
                Time.time = now;
                string command;
                // No input reaches the program before its first frame (the scripts' Start).
                if (started && now >= waitUntil && lines.TryTake(out command))
                {
                    waitUntil = Execute(command, now);
                    ran.Release();
                    idleSince = -1;
                }
                else if (started && lines.IsCompleted && now >= waitUntil)
                {
                    if (inputEndedAt < 0) inputEndedAt = now;
                    if (Scene.Busy) idleSince = -1;
                    else if (idleSince < 0) idleSince = now;
                    if ((idleSince >= 0 && now - idleSince > 2f) || now - inputEndedAt > 60f) break;
                }
                Scene.Frame();
                Input.EndFrame();
                started = true;
                int rest = (int)((FrameSeconds - ((float)clock.Elapsed.TotalSeconds - now)) * 1000);
                if (rest > 0) Thread.Sleep(rest);
            }
            Scene.DestroyAll();
            Scene.roots.Clear();
            Application.dataPathMade = false;
            Debug.Log("Player quit");
        }

        static Transform Root { get { return GameObject.FindGameObjectWithTag("UI").transform; } }

        /// <summary>Carries out one typed command; answers until when the next one waits.</summary>
        static float Execute(string line, float now)
        {
            Console.WriteLine("> " + line);
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return now;
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "click": Click(rest); break;
                    case "type": Type(rest); break;
                    case "select": Select(rest); break;
                    case "key":
                        foreach (string k in rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), k, true));
                        break;
                    case "mouse": Mouse(rest); break;
                    case "scroll": Input.scroll = float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "rightclick":
                        Transform target = Root.Lookup(rest);
                        if (target == null) Console.WriteLine("no object at " + rest);
                        else
                        {
                            Input.rayTarget = target.gameObject;
                            Input.buttonDown[1] = true;
                        }
                        break;
                    case "wait": return now + float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                    case "show": Show(rest); break;
                    case "quit": quitting = true; break;
                    default: Console.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return now;
        }

        static void Click(string path)
        {
            Transform t = Root.Lookup(path);
            if (t == null)
            {
                Console.WriteLine("no object at " + path);
                return;
            }
            UI.Button button = t.gameObject.components.OfType<UI.Button>().FirstOrDefault();
            UI.Toggle toggle = t.gameObject.components.OfType<UI.Toggle>().FirstOrDefault();
            UI.Selectable control = (UI.Selectable)button ?? toggle;
            if (control == null) Console.WriteLine("nothing to click at " + path);
            else if (!control.Clickable) Console.WriteLine("(not clickable: inactive or off)");
            else if (button != null) button.onClick.Invoke();
            else toggle.isOn = !toggle.isOn;
        }

        /// <summary>The path is the longest start of the line that names an input field; the rest is the text.</summary>
        static void Type(string rest)
        {
            List<int> cuts = new List<int> { rest.Length };
            for (int i = rest.Length - 1; i >= 0; i--) if (rest[i] == ' ') cuts.Add(i);
            foreach (int cut in cuts)
            {
                Transform t = Root.Lookup(rest.Substring(0, cut));
                UI.InputField field = t == null ? null : t.gameObject.components.OfType<UI.InputField>().FirstOrDefault();
                if (field == null) continue;
                if (!field.Clickable) Console.WriteLine("(not clickable: inactive or off)");
                else
                {
                    field.text = cut < rest.Length ? rest.Substring(cut + 1).Replace("\\n", "\n") : string.Empty;
                    field.caretPosition = field.selectionAnchorPosition = field.text.Length;
                }
                return;
            }
            Console.WriteLine("no input field at the start of " + rest);
        }

        static void Select(string rest)
        {
            string[] p = rest.Split(' ');
            Transform t = Root.Lookup(string.Join(" ", p, 0, p.Length - 2));
            UI.InputField field = t == null ? null : t.gameObject.components.OfType<UI.InputField>().FirstOrDefault();
            if (field == null) Console.WriteLine("no input field at " + rest);
            else
            {
                field.selectionAnchorPosition = Mathf.Clamp(int.Parse(p[p.Length - 2]), 0, field.text.Length);
                field.caretPosition = Mathf.Clamp(int.Parse(p[p.Length - 1]), 0, field.text.Length);
            }
        }

        static void Mouse(string rest)
        {
            string[] p = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Input.mousePosition = new Vector3(float.Parse(p[1]), float.Parse(p[2]), 0);
            if (p[0] == "down")
            {
                Input.buttonDown[0] = true;
                Input.buttonHeld[0] = true;
            }
            else if (p[0] == "up")
            {
                Input.buttonUp[0] = true;
                Input.buttonHeld[0] = false;
            }
        }

        static void Show(string path)
        {
            Transform t = path.Length == 0 ? Root : Root.Lookup(path);
            if (t == null) Console.WriteLine("no object at " + path);
            else if (!t.gameObject.activeInHierarchy) Console.WriteLine(path + " (not shown)");
            else Print(t, 0);
        }

        static void Print(Transform t, int depth)
        {
            string texts = string.Join(" ", t.gameObject.components.Select(c => c.Describe()).Where(d => d != null).ToArray());
            Console.WriteLine(new string(' ', depth * 2) + t.name + (texts.Length > 0 ? " " + texts : string.Empty));
            foreach (Transform child in t.children)
            {
                if (child.gameObject.activeSelf) Print(child, depth + 1);
            }
        }
    }
}
