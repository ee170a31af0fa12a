// Stand-in for the Unity engine: UnityEngine.Object (fake null, Destroy, Instantiate, Find), Component, Behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objName = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return objName; }
        internal virtual void SetName(string _value) { objName = _value ?? ""; }

        internal static bool IsNull(Object _o)
        {
            return ReferenceEquals(_o, null) || _o.destroyed;
        }

        public static implicit operator bool(Object _exists)
        {
            return !IsNull(_exists);
        }

        public static bool operator ==(Object _x, Object _y)
        {
            bool xn = IsNull(_x), yn = IsNull(_y);
            if (xn || yn)
                return xn && yn;
            return ReferenceEquals(_x, _y);
        }

        public static bool operator !=(Object _x, Object _y)
        {
            return !(_x == _y);
        }

        public override bool Equals(object _other)
        {
            if (_other is Object o)
                return this == o;
            return _other == null && IsNull(this);
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object _obj)
        {
            if (!IsNull(_obj))
                Engine.pendingDestroy.Add(_obj);
        }

        public static void DontDestroyOnLoad(Object _target)
        {
            GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
            // Unity applies this only to root objects and warns otherwise. Here the root of the
            // target's hierarchy is marked instead.
            if (go != null)
                go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                if (go is T tg)
                    return tg;
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed)
                        return t;
            }
            return null;
        }

        public static T Instantiate<T>(T _original) where T : Object
        {
            if (_original is GameObject go)
                return (T)(Object)Cloner.Clone(go);
            if (_original is Component c)
            {
                GameObject copy = Cloner.Clone(c.gameObject);
                return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
            }
            T o = (T)_original.MemberwiseClone();
            o.name = _original.name + "(Clone)";
            return o;
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        internal override string GetName() { return go != null ? go.name : base.GetName(); }
        internal override void SetName(string _value) { if (go != null) go.name = _value; else base.SetName(_value); }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        internal override void DestroyNow()
        {
            if (destroyed || (this is Transform && go != null && !go.destroyed))
                return;
            destroyed = true;
            go?.components.Remove(this);
            if (this is MonoBehaviour mb)
                Engine.behaviours.Remove(mb);
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                // Disabling sends no OnDisable here, unlike Unity, which calls it on an active
                // behaviour that gets disabled.
                isEnabled = value;
                if (value && this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy)
                    Engine.CallMessage(mb, "OnEnable");
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && go.activeInHierarchy; } }
    }

    // Instantiate: copies a hierarchy with its components; references into the copied hierarchy point at the copy.
    internal static class Cloner
    {
        static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static GameObject Clone(GameObject _src)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            bool was = Engine.suspend;
            Engine.suspend = true;
            GameObject copy;
            try
            {
                copy = Copy(_src, null, map, pairs);
                copy.name = _src.name + "(Clone)";
                foreach (var (s, d) in pairs)
                    CopyFields(s, d, map);
            }
            finally
            {
                Engine.suspend = was;
            }
            Engine.ActivateTree(copy);
            return copy;
        }

        static GameObject Copy(GameObject _src, Transform _parent, Dictionary<Object, Object> _map, List<(Component, Component)> _pairs)
        {
            var go = new GameObject(_src.name);
            go.activeSelfFlag = _src.activeSelfFlag;
            RectTransform st = _src.transform, dt = go.transform;
            dt.localPos = st.localPos; dt.localScale = st.localScale; dt.localEulerAngles = st.localEulerAngles; dt.sizeDelta = st.sizeDelta;
            if (_parent != null)
                dt.Attach(_parent);
            _map[_src] = go;
            _map[st] = dt;
            foreach (Component c in _src.components.ToArray())
            {
                if (c == st || c.destroyed)
                    continue;
                Component n = go.AddComponentOfType(c.GetType());
                _map[c] = n;
                _pairs.Add((c, n));
            }
            foreach (Transform ch in st.children.ToArray())
                Copy(ch.gameObject, dt, _map, _pairs);
            return go;
        }

        static void CopyFields(Component _s, Component _d, Dictionary<Object, Object> _map)
        {
            if (_s is Behaviour sb)
                ((Behaviour)_d).isEnabled = sb.isEnabled;
            for (Type t = _s.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(_d, Remap(f.GetValue(_s), _map));
                }
            }
        }

        // Like Unity's serializer: UnityEvents start without runtime listeners, [Serializable] classes and lists are copied by value.
        static object Remap(object _v, Dictionary<Object, Object> _map, int _depth = 0)
        {
            if (_v is Object o)
                return _map.TryGetValue(o, out Object n) ? n : o;
            if (_v == null || _depth > 7)
                return _v;
            Type t = _v.GetType();
            if (_v is Events.UnityEventBase)
                return Activator.CreateInstance(t, true);
            if (_v is Array a)
            {
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++)
                    na.SetValue(Remap(na.GetValue(i), _map, _depth + 1), i);
                return na;
            }
            if (_v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in l)
                    nl.Add(Remap(e, _map, _depth + 1));
                return nl;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !(_v is Delegate))
            {
                object c = clone.Invoke(_v, null);
                for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, Remap(f.GetValue(c), _map, _depth + 1));
                return c;
            }
            return _v;
        }
    }
}
