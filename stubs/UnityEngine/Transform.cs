// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, Find that creates missing children, positions).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        private Vector3 scale = Vector3.one;
        private Vector3 euler;

        internal Transform()
        {
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Vector3 localEulerAngles { get { return euler; } set { euler = value; } }

        public Vector3 position
        {
            // World position is the parent's position plus the local one, ignoring parent rotation
            // and scale, unlike Unity.
            get { return parentT == null ? localPos : parentT.position + localPos; }
            set { localPos = parentT == null ? value : value - parentT.position; }
        }

        internal Transform root { get { return parentT == null ? this : parentT.root; } }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        public void SetParent(Transform _parent)
        {
            if (_parent == parentT)
                return;
            Vector3 world = position;
            Engine.ChangeHierarchy(gameObject, () => Attach(_parent));
            position = world;
        }

        internal void Attach(Transform _parent)
        {
            Detach();
            parentT = _parent;
            _parent?.children.Add(this);
        }

        internal void Detach()
        {
            parentT?.children.Remove(this);
            parentT = null;
        }

        public int childCount { get { return children.Count; } }

        // Like Find, a child asked for by index comes into being when it does not exist (there are no prefab files).
        public Transform GetChild(int _index)
        {
            while (children.Count <= _index)
            {
                new GameObject("Child" + children.Count).transform.Attach(this);
            }
            return children[_index];
        }

        public Transform Find(string _n)
        {
            Transform t = this;
            foreach (string part in _n.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in t.children)
                    if (c.gameObject.name == part && !c.destroyed)
                    {
                        found = c;
                        break;
                    }
                // A missing part is created and attached here, unlike Unity, where Find returns
                // null.
                if (found == null)
                {
                    var go = new GameObject(part);
                    go.transform.Attach(t);
                    found = go.transform;
                }
                t = found;
            }
            return t;
        }

        public int GetSiblingIndex()
        {
            return parentT == null ? 0 : parentT.children.IndexOf(this);
        }

        public void SetSiblingIndex(int _index)
        {
            if (parentT == null)
                return;
            List<Transform> l = parentT.children;
            l.Remove(this);
            l.Insert(System.Math.Max(0, System.Math.Min(_index, l.Count)), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 size = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return localPos; }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }

        public Vector3 anchoredPosition3D { get { return localPos; } set { localPos = value; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
    }
}
