// Stand-in for the Unity engine: the player that runs frames (in real time or stepped by tests) and executes commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        static readonly List<string> pendingGui = new List<string>();
        static bool pendingMouseUp;

        public static void Run(Action _build_scene)
        {
            Load(_build_scene);
            var queue = new ConcurrentQueue<string>();
            bool eof = false;
            var reader = new Thread(() =>
            {
                string l;
                while ((l = Console.In.ReadLine()) != null)
                    queue.Enqueue(l);
                eof = true;
            });
            reader.IsBackground = true;
            reader.Start();
            var clock = Stopwatch.StartNew();
            double last = 0, waitUntil = 0;
            while (!Engine.quit)
            {
                double now = clock.Elapsed.TotalSeconds;
                while (now >= waitUntil && !Engine.quit && queue.TryDequeue(out string line))
                {
                    line = line.Trim();
                    if (line == "")
                        continue;
                    Console.WriteLine("> " + line);
                    string[] t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (t[0] == "wait" && t.Length > 1 && float.TryParse(t[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
                    {
                        waitUntil = now + s;
                        break;
                    }
                    string o = Command(line);
                    if (o != "")
                        Console.WriteLine(o);
                }
                if (Engine.quit || (eof && queue.IsEmpty && now >= waitUntil))
                    break;
                Frame(last == 0 ? 1f / 30f : (float)Math.Min(now - last, 1.0 / 3.0));
                last = now;
                int ms = (int)(1000.0 / 30.0 - (clock.Elapsed.TotalSeconds - now) * 1000.0);
                if (ms > 0)
                    Thread.Sleep(ms);
            }
        }

        public static void Load(Action _build_scene)
        {
            Engine.buildScene = _build_scene;
            Engine.Build();
        }

        public static void Frame(float _dt = 1f / 30f)
        {
            Engine.frame++;
            Time.dt = _dt;
            Input.keysUp.UnionWith(pendingKeys);
            pendingKeys.Clear();
            Input.mouseUp = pendingMouseUp;
            pendingMouseUp = false;
            Engine.StartPass();
            Engine.UpdatePass("Update");
            Engine.CoroutinePass(false);
            GUI.clicks.AddRange(pendingGui);
            pendingGui.Clear();
            GUI.inOnGUI = true;
            Engine.UpdatePass("OnGUI");
            GUI.inOnGUI = false;
            GUI.clicks.Clear();
            Engine.EndOfFrame();
            Input.keysUp.Clear();
            Input.mouseUp = false;
            Time.now += _dt;
        }

        public static void Frames(int _n, float _dt = 1f / 30f)
        {
            for (int i = 0; i < _n && !Engine.quit; i++)
                Frame(_dt);
        }

        public static void RunUntil(Func<bool> _cond, float _max_seconds, float _dt = 1f / 30f)
        {
            var clock = Stopwatch.StartNew();
            while (!_cond() && !Engine.quit && clock.Elapsed.TotalSeconds < _max_seconds)
            {
                Frame(_dt);
                if (Engine.pendingRequests > 0)
                    Thread.Sleep(5);
            }
        }

        public static void Reset()
        {
            Engine.Reset();
            pendingKeys.Clear();
            pendingGui.Clear();
            pendingMouseUp = false;
            Input.keysUp.Clear();
            Input.mouseDown = Input.mouseUp = false;
            Input.mouse = new Vector3(540f, 960f, 0f);
            GUI.clicks.Clear();
            Time.now = Time.levelLoadTime = 0;
            Time.dt = 1f / 30f;
            PlayerPrefs.Forget();
            Resources.Forget();
        }

        public static string Command(string _line)
        {
            List<string> t = Regex.Matches(_line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (t.Count == 0)
                return "";
            string rest = _line.Trim().Substring(t[0].Length).Trim();
            switch (t[0])
            {
                case "call":
                    return t.Count < 2 ? "error: usage: call <Component>.<Method> [args]" : Call(t[1], t.Skip(2).ToArray());
                case "tap":
                    return Tap(rest);
                case "drag":
                    return t.Count < 3 || !float.TryParse(t[t.Count - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                        ? "error: usage: drag <path> <dx>" : Drag(rest.Substring(0, rest.LastIndexOf(' ')).Trim(), dx);
                case "key":
                    if (t.Count < 2 || !Enum.TryParse(t[1], true, out KeyCode k))
                        return "error: unknown key " + rest;
                    pendingKeys.Add(k);
                    return "";
                case "gui":
                    pendingGui.Add(rest);
                    return "";
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
                        return "error: usage: wait <seconds>";
                    for (int i = (int)Math.Ceiling(s * 30f - 1e-3f); i > 0 && !Engine.quit; i--)
                    {
                        Frame();
                        if (Engine.pendingRequests > 0)
                            Thread.Sleep(5);
                    }
                    return "";
                case "screen":
                    var sb = new StringBuilder();
                    foreach (GameObject go in Engine.objects.ToArray())
                        if (go.transform.parentT == null && go.activeInHierarchy)
                            Tree(sb, go, 0);
                    return sb.ToString().TrimEnd('\n');
                case "pause":
                    bool paused = rest != "false";
                    foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                        if (mb.isActiveAndEnabled)
                            Engine.CallMessage(mb, "OnApplicationPause", paused);
                    return "";
                case "quit":
                    Engine.quit = true;
                    return "";
            }
            return "error: unknown command " + t[0];
        }

        static void Tree(StringBuilder _sb, GameObject _go, int _depth)
        {
            _sb.Append(' ', _depth * 2).Append(_go.name);
            foreach (Component c in _go.components)
            {
                if (c is Text tx && tx.text != "")
                    _sb.Append(" \"").Append(tx.text.Replace("\n", "\\n")).Append('"');
                Sprite sp = c is Image im ? im.sprite : c is SpriteRenderer sr ? sr.sprite : null;
                if (sp != null)
                    _sb.Append(" [").Append(sp.name).Append(']');
            }
            _sb.Append('\n');
            foreach (Transform ch in _go.transform.children.ToArray())
                if (ch.gameObject.activeSelf)
                    Tree(_sb, ch.gameObject, _depth + 1);
        }

        internal static GameObject FindPath(string _path)
        {
            string[] parts = _path.Split('/');
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.transform.parentT == null && Descend(go, parts, 0) is GameObject hit)
                    return hit;
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.transform.parentT != null && Descend(go, parts, 0) is GameObject hit)
                    return hit;
            return null;
        }

        // A path step is a name, or name[i]: the i-th (from 0) active child of that name.
        static bool Fits(GameObject _go, string _step)
        {
            if (_go.name == _step)
                return true;
            int b = _step.EndsWith("]") ? _step.LastIndexOf('[') : -1;
            Transform p = _go.transform.parentT;
            if (b < 0 || p == null || _go.name != _step.Substring(0, b))
                return false;
            var same = p.children.Where(c => c.gameObject.name == _go.name && c.gameObject.activeInHierarchy).ToList();
            return same.IndexOf(_go.transform).ToString() == _step.Substring(b + 1, _step.Length - b - 2);
        }

        static GameObject Descend(GameObject _go, string[] _parts, int _i)
        {
            if (!Fits(_go, _parts[_i]) || !_go.activeInHierarchy)
                return null;
            if (_i == _parts.Length - 1)
                return _go;
            foreach (Transform c in _go.transform.children.ToArray())
                if (Descend(c.gameObject, _parts, _i + 1) is GameObject hit)
                    return hit;
            return null;
        }

        // Sends a pointer event to the first object from _go upwards that has a handler for it, as the event system does.
        static bool Send<T>(GameObject _go, PointerEventData _data, Action<T, PointerEventData> _call) where T : class, IEventSystemHandler
        {
            for (Transform t = _go.transform; t != null; t = t.parentT)
            {
                List<T> handlers = t.gameObject.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0)
                    continue;
                foreach (T h in handlers)
                    Engine.Guard(() => { _call(h, _data); return null; });
                return true;
            }
            return false;
        }

        static string Tap(string _path)
        {
            if (_path == "")
            {
                pendingMouseUp = true;
                return "";
            }
            GameObject go = FindPath(_path);
            if (go == null)
                return "error: no active object at " + _path;
            // The object is found by path, not by a raycast at the pointer, and the event position
            // is the stored mouse point rather than where that object lies, so objects hidden
            // behind others or without a raycast target still get the tap.
            var data = new PointerEventData { position = Input.mouse };
            Input.mouseDown = true;
            // Down, up and click each climb from the tapped object on their own, so up and click
            // can reach an object that took no down, and click is sent even when nothing took the
            // press; Unity's input module sends up to the object that took the press and click
            // only when that same object is the click handler under the release.
            bool any = Send<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown(d));
            Input.mouseDown = false;
            pendingMouseUp = true;
            any |= Send<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp(d));
            any |= Send<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick(d));
            return any ? "" : "warning: nothing handles a tap at " + _path;
        }

        static string Drag(string _path, float _dx)
        {
            GameObject go = FindPath(_path);
            if (go == null)
                return "error: no active object at " + _path;
            const int steps = 6;
            var data = new PointerEventData { position = Input.mouse };
            Input.mouseDown = true;
            Send<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown(d));
            // Begin drag is sent before any movement and no IInitializePotentialDragHandler call
            // is made, whereas Unity sends that call on press and begins the drag only once the
            // pointer has moved past the drag threshold.
            Send<IBeginDragHandler>(go, data, (h, d) => h.OnBeginDrag(d));
            Frame();
            for (int i = 0; i < steps; i++)
            {
                Input.mouse += new Vector3(_dx / steps, 0f, 0f);
                data.delta = new Vector2(_dx / steps, 0f);
                data.position = Input.mouse;
                Send<IDragHandler>(go, data, (h, d) => h.OnDrag(d));
                Frame();
            }
            Send<IEndDragHandler>(go, data, (h, d) => h.OnEndDrag(d));
            Input.mouseDown = false;
            pendingMouseUp = true;
            Send<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp(d));
            Frame();
            Input.mouse = new Vector3(540f, 960f, 0f);
            return "";
        }

        static string Call(string _target, string[] _args)
        {
            int dot = _target.LastIndexOf('.');
            if (dot <= 0)
                return "error: usage: call <Component>.<Method> [args]";
            string type = _target.Substring(0, dot), method = _target.Substring(dot + 1);
            Component target = Engine.objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .FirstOrDefault(c => !c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
            if (target == null)
                return "error: no active component " + type;
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.Name == method && x.GetParameters().Length >= _args.Length && x.GetParameters().Skip(_args.Length).All(p => p.IsOptional))
                .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            if (m == null)
                return "error: no public method " + method + " on " + type + " taking " + _args.Length + " argument(s)";
            ParameterInfo[] ps = m.GetParameters();
            var values = new object[ps.Length];
            try
            {
                for (int i = 0; i < ps.Length; i++)
                    values[i] = i < _args.Length ? Convert(_args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            }
            catch (Exception e)
            {
                return "error: bad argument: " + e.Message;
            }
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
                return r == null ? "" : r.ToString();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return "error: " + e.GetType().Name + ": " + e.Message;
            }
        }

        static object Convert(string _s, Type _type)
        {
            if (_type == typeof(string))
                return _s;
            if (_type.IsEnum)
                return Enum.Parse(_type, _s, true);
            if (_type == typeof(bool))
                return _s == "1" || (_s != "0" && bool.Parse(_s));
            return System.Convert.ChangeType(_s, _type, CultureInfo.InvariantCulture);
        }
    }
}
