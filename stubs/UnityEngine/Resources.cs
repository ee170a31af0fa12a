// Stand-in for the Unity engine: Resources.Load and the asset types (TextAsset, Sprite, Font, AudioClip, ScriptableObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    /// <summary>
    /// Sprite, Font and AudioClip here carry no members beyond a name, unlike Unity's classes,
    /// which expose data such as a sprite's rect and texture or a clip's length.
    /// </summary>
    public sealed class Sprite : Object
    {
    }

    public sealed class Font : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        internal static void Forget() { cache.Clear(); }

        public static T Load<T>(string _path) where T : Object
        {
            return Load(_path, typeof(T)) as T;
        }

        public static Object Load(string _path, Type _system_type_instance)
        {
            string path = _path.Replace('\\', '/').Trim('/');
            if (cache.TryGetValue((path, _system_type_instance), out Object o) && o)
                return o;
            // Assets are read from disk at call time, from a Resources folder beside the
            // executable, matching each folder and the file name without regard to case, whereas
            // Unity loads them from Resources folders packed into the build.
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
            if (dir == null || !Directory.Exists(dir))
                return null;
            string[] files = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)).ToArray();
            string file = Assets.Pick(files, _system_type_instance);
            if (file == null)
                return null;
            o = Assets.Make(_system_type_instance, Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), () => File.ReadAllBytes(file));
            cache[(path, _system_type_instance)] = o;
            return o;
        }
    }

    // Makes an asset of the requested type from a file: text, blank named objects, prefabs (a hierarchy path a line), ScriptableObjects from JSON.
    internal static class Assets
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".psd", ".tga" };
        static readonly string[] sounds = { ".wav", ".mp3", ".ogg" };
        static readonly string[] fonts = { ".ttf", ".otf", ".fontsettings" };
        static readonly string[] prefabs = { ".prefab" };

        static string[] Preferred(Type _type)
        {
            if (_type == typeof(Sprite)) return images;
            if (_type == typeof(AudioClip)) return sounds;
            if (_type == typeof(Font)) return fonts;
            if (_type == typeof(GameObject)) return prefabs;
            return null;
        }

        public static string Pick(IEnumerable<string> _names, Type _type)
        {
            string[] pref = Preferred(_type);
            List<string> l = _names.ToList();
            bool Fits(string n)
            {
                string e = Path.GetExtension(n).ToLowerInvariant();
                return pref != null ? pref.Contains(e) : !images.Contains(e) && !sounds.Contains(e) && !fonts.Contains(e) && !prefabs.Contains(e);
            }
            return l.FirstOrDefault(Fits) ?? l.FirstOrDefault();
        }

        public static Object Make(Type _type, string _name, string _extension, Func<byte[]> _bytes)
        {
            Object o;
            if (_type == typeof(GameObject))
            {
                var go = new GameObject(_name);
                go.isPrefab = true;
                // A line of the file is a hierarchy path: the last name a new child, the missing parents made as Find makes them.
                foreach (string line in new TextAsset { data = _bytes() }.text.Split('\n'))
                {
                    string path = line.Trim();
                    int cut = path.LastIndexOf('/');
                    if (path != "")
                        new GameObject(path.Substring(cut + 1)).transform.Attach(cut < 0 ? go.transform : go.transform.Find(path.Substring(0, cut)));
                }
                return go;
            }
            if (_type == typeof(Object))
            {
                string e = _extension.ToLowerInvariant();
                _type = images.Contains(e) ? typeof(Sprite) : sounds.Contains(e) ? typeof(AudioClip) : fonts.Contains(e) ? typeof(Font) : typeof(TextAsset);
            }
            if (typeof(TextAsset).IsAssignableFrom(_type))
                o = new TextAsset { data = _bytes() };
            else if (typeof(ScriptableObject).IsAssignableFrom(_type))
            {
                o = (Object)Activator.CreateInstance(_type, true);
                JsonUtility.FromJsonOverwrite(new TextAsset { data = _bytes() }.text, o);
            }
            else if (typeof(Object).IsAssignableFrom(_type) && !typeof(Component).IsAssignableFrom(_type) && !_type.IsAbstract)
                o = (Object)Activator.CreateInstance(_type, true);
            else
                return null;
            o.name = _name;
            return o;
        }
    }
}
