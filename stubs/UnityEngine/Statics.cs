// Stand-in for the Unity engine: Time, Screen, Input, Application, Debug, Random, PlayerPrefs, JsonUtility, Caching, GUI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        internal static double levelLoadTime;
        internal static float dt = 1f / 30f;

        public static float deltaTime { get { return dt; } }
        public static float time { get { return (float)now; } }
        public static float timeSinceLevelLoad { get { return (float)(now - levelLoadTime); } }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1080 by 1920 in this stub, unlike Unity, which reports the actual screen size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static Vector3 mouse = new Vector3(540f, 960f, 0f);
        internal static bool mouseDown;
        internal static bool mouseUp;

        public static Vector3 mousePosition { get { return mouse; } }
        /// <summary>
        /// Always zero here, unlike Unity, which reads the device accelerometer.
        /// </summary>
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static bool GetKeyUp(KeyCode _key) { return keysUp.Contains(_key); }
        public static bool GetMouseButton(int _button) { return _button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int _button) { return _button == 0 && mouseUp; }
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            // Chosen by the UNITY_PLATFORM environment variable, Android unless it reads
            // IPhonePlayer, whereas Unity reports the platform actually running.
            get { return Environment.GetEnvironmentVariable("UNITY_PLATFORM") == "IPhonePlayer" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android; }
        }

        public static string persistentDataPath
        {
            get { return Folder(Environment.GetEnvironmentVariable("GAME_DATA") is string s && s != "" ? s : ".gamedata"); }
        }

        /// <summary>
        /// This path and streamingAssetsPath both nest under persistentDataPath and are created on
        /// first read, unlike Unity, where they point into the installed game's own data.
        /// </summary>
        public static string dataPath { get { return Folder(Path.Combine(persistentDataPath, "Data")); } }
        public static string streamingAssetsPath { get { return Folder(Path.Combine(dataPath, "StreamingAssets")); } }
        public static int targetFrameRate { get; set; } = -1;

        static string Folder(string _path)
        {
            string p = Path.GetFullPath(_path);
            Directory.CreateDirectory(p);
            return p;
        }

        public static void OpenURL(string _url)
        {
            // Only prints the link, where Unity opens it.
            Console.WriteLine("OpenURL " + _url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            Engine.quit = true;
        }

        /// <summary>
        /// The index is ignored and any call reloads the one scene, where Unity loads the scene
        /// with that index.
        /// </summary>
        public static void LoadLevel(int _index)
        {
            Engine.loadLevelPending = true;
        }

        public static void LoadLevel(string _name)
        {
            Console.WriteLine("LoadLevel " + _name + ": only the main scene exists, it is loaded again");
            Engine.loadLevelPending = true;
        }
    }

    public static class Debug
    {
        static readonly object sync = new object();

        public static void Log(object _message) { Write(Console.Out, "[Log] ", _message); }
        public static void LogWarning(object _message) { Write(Console.Error, "[Warning] ", _message); }
        public static void LogError(object _message) { Write(Console.Error, "[Error] ", _message); }

        internal static void LogException(Exception _e)
        {
            var frames = (_e.StackTrace ?? "").Split('\n').Select(f => f.Trim()).Where(f => f != "" && !f.Contains(" System.Reflection.") && !f.Contains("InvokeStub_") && !f.Contains("UnityEngine.Engine."));
            LogError(_e.GetType().FullName + ": " + _e.Message + "\n" + string.Join("\n", frames));
        }

        static void Write(TextWriter _w, string _prefix, object _message)
        {
            string s = (_message == null ? "Null" : _message.ToString()).Replace("\r", "").Replace("\n", " | ");
            lock (sync)
            {
                _w.WriteLine(_prefix + s);
                _w.Flush();
            }
        }
    }

    public static class Random
    {
        static readonly System.Random rnd = new System.Random();

        public static int Range(int _min, int _max) { return _max <= _min ? _min : rnd.Next(_min, _max); }
        public static int RandomRange(int _min, int _max) { return Range(_min, _max); }
    }

    public static class PlayerPrefs
    {
        static JObject data;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static JObject Data
        {
            get
            {
                if (data == null)
                    data = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                return data;
            }
        }

        internal static void Forget() { data = null; }

        static void Set(string _key, JToken _value)
        {
            Data[_key] = _value;
            // Every change writes the whole file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static int GetInt(string _key, int _default_value = 0) { return Data[_key] is JValue v && v.Type == JTokenType.Integer ? (int)v : _default_value; }
        public static float GetFloat(string _key, float _default_value = 0f) { return Data[_key] is JValue v && v.Type == JTokenType.Float ? (float)v : _default_value; }
        public static string GetString(string _key, string _default_value = "") { return Data[_key] is JValue v && v.Type == JTokenType.String ? (string)v : _default_value; }
        public static void SetInt(string _key, int _value) { Set(_key, new JValue(_value)); }
        public static void SetFloat(string _key, float _value) { Set(_key, new JValue((double)_value)); }
        public static void SetString(string _key, string _value) { Set(_key, new JValue(_value ?? "")); }
        public static bool HasKey(string _key) { return Data.ContainsKey(_key); }
        public static void DeleteKey(string _key) { Data.Remove(_key); Save(); }
        public static void DeleteAll() { Data.RemoveAll(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, Data.ToString()); }
    }

    // Unity's serializer rules: public fields and [SerializeField] fields; no properties, no dictionaries; enums as numbers.
    public static class JsonUtility
    {
        class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type _type)
            {
                var l = new List<MemberInfo>();
                for (Type t = _type; t != null && t != typeof(object); t = t.BaseType)
                {
                    int at = 0;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))
                            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                            l.Insert(at++, f);
                }
                return l;
            }

            protected override JsonProperty CreateProperty(MemberInfo _member, MemberSerialization _ms)
            {
                JsonProperty p = base.CreateProperty(_member, _ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object _obj)
        {
            return _obj == null ? "" : JsonConvert.SerializeObject(_obj, Formatting.None, settings);
        }

        public static T FromJson<T>(string _json) { return JsonConvert.DeserializeObject<T>(_json, settings); }

        public static void FromJsonOverwrite(string _json, object _object_to_overwrite)
        {
            JsonConvert.PopulateObject(_json, _object_to_overwrite, settings);
        }
    }

    public static class Caching
    {
        internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "cache"); } }

        public static bool ready { get { return true; } }

        public static bool ClearCache()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            return true;
        }
    }

    public static class GUI
    {
        internal static readonly List<string> clicks = new List<string>();
        internal static bool inOnGUI;

        /// <summary>
        /// The position is ignored and nothing is drawn: the result is true only during OnGUI when
        /// a queued click carries the same text, and that click is used up.
        /// </summary>
        public static bool Button(Rect _position, string _text)
        {
            return inOnGUI && clicks.Remove(_text);
        }
    }
}
