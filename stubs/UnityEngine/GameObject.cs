// Stand-in for the Unity engine: UnityEngine.GameObject (components, active state, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isPrefab;
        internal bool dontDestroy;
        private readonly RectTransform rt;

        public GameObject(string _name)
        {
            name = _name;
            // Every object gets a RectTransform here, whereas Unity gives a new GameObject a plain
            // Transform.
            rt = new RectTransform();
            rt.go = this;
            components.Add(rt);
            Engine.objects.Add(this);
        }

        public RectTransform transform { get { return rt; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag)
                    return false;
                Transform p = rt.parentT;
                return p == null ? !isPrefab : p.gameObject.activeInHierarchy;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponentOfType(typeof(T));
        }

        internal Component AddComponentOfType(Type _type)
        {
            if (typeof(Transform).IsAssignableFrom(_type))
                return rt;
            var c = (Component)Activator.CreateInstance(_type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                Engine.Activate(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    return t;
            // Unity returns null when no component matches. Here a missing concrete component type
            // is added and returned instead.
            Type type = typeof(T);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !destroyed)
                return (T)(object)AddComponentOfType(type);
            return default(T);
        }

        public void SetActive(bool _value)
        {
            if (activeSelfFlag == _value)
                return;
            Engine.ChangeHierarchy(this, () => activeSelfFlag = _value);
        }

        public void SetActiveRecursively(bool _state)
        {
            Engine.ChangeHierarchy(this, () => SetRecursive(this, _state));
        }

        static void SetRecursive(GameObject _go, bool _state)
        {
            _go.activeSelfFlag = _state;
            foreach (Transform c in _go.rt.children)
                SetRecursive(c.gameObject, _state);
        }

        public static GameObject Find(string _name)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.name == _name && go.activeInHierarchy)
                    return go;
            if (_name.Contains('/'))
                return Player.FindPath(_name);
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            destroyed = true;
            foreach (Transform c in rt.children.ToArray())
                c.gameObject.DestroyNow();
            foreach (Component c in components.ToArray())
                c.DestroyNow();
            rt.Detach();
            Engine.objects.Remove(this);
        }
    }
}
