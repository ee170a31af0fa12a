// Stand-in for the Unity engine: the scheduler behind MonoBehaviour (messages, lifecycle, coroutines, end of frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static readonly List<Object> pendingDestroy = new List<Object>();
        public static bool suspend;
        public static int frame;
        public static int pendingRequests;
        public static Action buildScene;
        public static bool loadLevelPending;
        public static bool quit;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo FindMessage(Type _type, string _name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((_type, _name), out MethodInfo m))
                    return m;
                // Only parameterless methods match, plus OnApplicationPause with one parameter. A
                // message such as OnApplicationFocus(bool), which Unity calls with its argument,
                // is never found here.
                for (Type t = _type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == _name && (x.GetParameters().Length == 0 || (_name == "OnApplicationPause" && x.GetParameters().Length == 1)));
                methods[(_type, _name)] = m;
                return m;
            }
        }

        // Calls a message like Unity does: found by name at any access level; exceptions are logged, not thrown.
        public static object CallMessage(MonoBehaviour _mb, string _name, params object[] _args)
        {
            MethodInfo m = FindMessage(_mb.GetType(), _name);
            if (m == null)
                return null;
            object[] args = m.GetParameters().Length == 0 ? null : _args;
            return Guard(() => m.Invoke(_mb, BindingFlags.DoNotWrapExceptions, null, args, null));
        }

        public static object Guard(Func<object> _f)
        {
            try
            {
                return _f();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Awake (once) and OnEnable for a behaviour whose object is active; deferred while a scene is being built.
        public static void Activate(MonoBehaviour _mb)
        {
            if (suspend || _mb.destroyed || !_mb.gameObject.activeInHierarchy)
                return;
            if (!_mb.awoken)
            {
                _mb.awoken = true;
                CallMessage(_mb, "Awake");
            }
            if (_mb.isEnabled && !_mb.destroyed && _mb.gameObject.activeInHierarchy)
                CallMessage(_mb, "OnEnable");
        }

        public static void ActivateTree(GameObject _root)
        {
            foreach (GameObject go in Subtree(_root))
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb)
                            Activate(mb);
        }

        public static List<GameObject> Subtree(GameObject _root)
        {
            var l = new List<GameObject> { _root };
            for (int i = 0; i < l.Count; i++)
                foreach (Transform c in l[i].transform.children)
                    l.Add(c.gameObject);
            return l;
        }

        // Runs a change of active state or parent, then wakes what became active and stops the coroutines of what became inactive.
        public static void ChangeHierarchy(GameObject _root, Action _change)
        {
            List<GameObject> tree = Subtree(_root);
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            _change();
            tree = Subtree(_root);
            var was = new Dictionary<GameObject, bool>();
            for (int i = 0; i < before.Length && i < tree.Count; i++)
                was[tree[i]] = before[i];
            foreach (GameObject go in Subtree(_root))
            {
                was.TryGetValue(go, out bool b);
                bool a = go.activeInHierarchy;
                if (a && !b)
                {
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb)
                            Activate(mb);
                }
                else if (b && !a)
                {
                    // Deactivation here only ends coroutines. Unlike Unity, no OnDisable message
                    // is sent to the behaviours that became inactive.
                    foreach (Coroutine co in coroutines)
                        if (co.owner.gameObject == go)
                            co.done = true;
                }
            }
        }

        public static void StartPass()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.awoken || !mb.isActiveAndEnabled)
                        continue;
                    mb.started = true;
                    any = true;
                    if (CallMessage(mb, "Start") is IEnumerator e)
                        mb.StartCoroutine(e);
                }
                if (!any)
                    break;
            }
        }

        public static void UpdatePass(string _message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled)
                    CallMessage(mb, _message);
        }

        public static void CoroutinePass(bool _end_of_frame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (co.Ready(_end_of_frame))
                    co.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        public static void EndOfFrame()
        {
            CoroutinePass(true);
            // End-of-frame coroutines resume before pending destroys run here. Unity instead
            // destroys objects before rendering and resumes WaitForEndOfFrame after it.
            while (pendingDestroy.Count > 0)
            {
                Object[] l = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in l)
                    o.DestroyNow();
            }
            if (loadLevelPending)
            {
                loadLevelPending = false;
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.parentT == null && !go.dontDestroy && !go.isPrefab)
                        go.DestroyNow();
                Build();
            }
        }

        public static void Build()
        {
            suspend = true;
            try
            {
                buildScene?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                suspend = false;
            }
            Time.levelLoadTime = Time.now;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.awoken)
                    Activate(mb);
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                go.DestroyNow();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            suspend = false;
            frame = 0;
            buildScene = null;
            loadLevelPending = false;
            quit = false;
        }
    }
}
