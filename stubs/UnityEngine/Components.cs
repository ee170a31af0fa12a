// Stand-in for the Unity engine: Canvas, Camera, audio, renderers, attributes and enums; placeholders for imported-only namespaces.
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The screen position comes back unchanged, with no camera projection as in Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 _position) { return _position; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        /// <summary>
        /// Once Play is called, isPlaying stays true until Stop or Pause, even after a non-looping
        /// clip would have ended, and nothing is heard.
        /// </summary>
        public bool isPlaying { get { return playing && !paused; } }

        public void Play() { playing = true; paused = false; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        E = 101,
        G = 103,
        H = 104,
        I = 105,
        O = 111,
        R = 114,
        U = 117,
        X = 120,
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8,
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1,
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int _scene_build_index) { Application.LoadLevel(_scene_build_index); }
    }
}

namespace UnityEngine.Analytics
{
    internal static class AnalyticsEvent
    {
    }
}

namespace UnityEngine.Advertisements
{
    internal static class Advertisement
    {
    }
}
