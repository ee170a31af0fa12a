// Stand-in for the Unity engine: Vector2, Vector3, Color, Color32, Rect, Mathf.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y) { x = _x; y = _y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }
        /// <summary>
        /// The magnitude is internal here, so code outside this assembly cannot read it; Unity's
        /// Vector2.magnitude is public.
        /// </summary>
        internal float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        public void Scale(Vector2 _scale) { x *= _scale.x; y *= _scale.y; }

        public static Vector2 MoveTowards(Vector2 _current, Vector2 _target, float _max_distance_delta)
        {
            Vector2 d = _target - _current;
            float m = d.magnitude;
            if (m <= _max_distance_delta || m == 0f)
                return _target;
            return _current + d / m * _max_distance_delta;
        }

        public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
        public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
        public static Vector2 operator -(Vector2 _a) { return new Vector2(-_a.x, -_a.y); }
        public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
        public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }
        public static bool operator ==(Vector2 _l, Vector2 _r) { return (_l - _r).magnitude < 1e-5f; }
        public static bool operator !=(Vector2 _l, Vector2 _r) { return !(_l == _r); }
        public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }
        public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0f); }

        public override bool Equals(object _o) { return _o is Vector2 v && x == v.x && y == v.y; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        /// <summary>
        /// The magnitude is internal here, unlike Unity, where Vector3.magnitude is public.
        /// </summary>
        internal float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
        public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
        public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
        public static bool operator ==(Vector3 _l, Vector3 _r) { return (_l - _r).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 _l, Vector3 _r) { return !(_l == _r); }

        public override bool Equals(object _o) { return _o is Vector3 v && x == v.x && y == v.y && z == v.z; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        /// <summary>
        /// This stub has only the four-component constructor; Unity's Color also has a
        /// three-component one that sets alpha to 1.
        /// </summary>
        public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }


        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte _r, byte _g, byte _b, byte _a) { r = _r; g = _g; b = _b; a = _a; }

        static byte ToByte(float _f) { return (byte)Math.Round(Mathf.Clamp(_f, 0f, 1f) * 255f); }

        public static implicit operator Color32(Color _c) { return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a)); }
        public static implicit operator Color(Color32 _c) { return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f); }
        public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }
    }

    public struct Mathf
    {
        public static float Abs(float _f) { return Math.Abs(_f); }
        public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }
        public static int FloorToInt(float _f) { return (int)Math.Floor(_f); }
        public static int RoundToInt(float _f) { return (int)Math.Round(_f, MidpointRounding.ToEven); }
        public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
        /// <summary>
        /// Max and Min exist here for int only; Unity's Mathf also has float and params overloads,
        /// so float arguments do not bind in this stub.
        /// </summary>
        public static int Max(int _a, int _b) { return Math.Max(_a, _b); }
        public static int Min(int _a, int _b) { return Math.Min(_a, _b); }
    }
}
