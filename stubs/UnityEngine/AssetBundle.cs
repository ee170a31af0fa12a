// Stand-in for the Unity engine: AssetBundle (a zip file whose entries are the assets) and its async load request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private ZipArchive zip;
        private readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        internal static AssetBundle FromBytes(byte[] _bytes, string _name)
        {
            try
            {
                return new AssetBundle { zip = new ZipArchive(new MemoryStream(_bytes), ZipArchiveMode.Read), name = _name };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string _path)
        {
            // The file is read and opened at once, inside this call; the request reports done only
            // on the next engine frame, while Unity loads the bundle in the background.
            var r = new AssetBundleCreateRequest { doneFrame = Engine.frame + 1 };
            if (File.Exists(_path))
                r.bundle = FromBytes(File.ReadAllBytes(_path), Path.GetFileName(_path));
            if (r.bundle == null)
                Debug.LogError("Unable to open archive file: " + _path);
            return r;
        }

        static string Stem(string _path)
        {
            return Path.GetFileNameWithoutExtension(_path.TrimEnd('/'));
        }

        public T LoadAsset<T>(string _name) where T : Object
        {
            if (zip == null)
                return null;
            string n = _name.Replace('\\', '/');
            if (loaded.TryGetValue((n, typeof(T)), out Object o) && o)
                return (T)o;
            var files = zip.Entries.Where(e => e.Name != "").ToList();
            ZipArchiveEntry hit = files.FirstOrDefault(e => string.Equals(e.FullName, n, StringComparison.OrdinalIgnoreCase));
            if (hit == null)
            {
                string pick = Assets.Pick(files.Where(e => string.Equals(Stem(e.FullName), n, StringComparison.OrdinalIgnoreCase)).Select(e => e.FullName), typeof(T));
                hit = pick == null ? null : zip.GetEntry(pick);
            }
            if (hit == null)
                return null;
            o = Make(hit, typeof(T));
            loaded[(n, typeof(T))] = o;
            return (T)o;
        }

        public T[] LoadAssetWithSubAssets<T>(string _name) where T : Object
        {
            if (zip == null)
                return new T[0];
            string n = _name.Replace('\\', '/').TrimEnd('/').ToLowerInvariant();
            var l = new List<T>();
            foreach (ZipArchiveEntry e in zip.Entries)
            {
                if (e.Name == "")
                    continue;
                // Sub-assets here are the files inside a folder named like _name, matched on the
                // last path parts without regard to case, with a single asset as the fallback; in
                // Unity they are the objects stored inside one asset, such as the sprites of a
                // texture.
                string dir = Path.GetDirectoryName(e.FullName).Replace('\\', '/').ToLowerInvariant();
                if (dir == n || dir.EndsWith("/" + n))
                    l.Add((T)Make(e, typeof(T)));
            }
            if (l.Count == 0 && LoadAsset<T>(_name) is T one)
                l.Add(one);
            return l.ToArray();
        }

        static Object Make(ZipArchiveEntry _e, Type _type)
        {
            return Assets.Make(_type, Stem(_e.FullName), Path.GetExtension(_e.FullName), () =>
            {
                using (Stream s = _e.Open())
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            });
        }

        public void Unload(bool _unload_all_loaded_objects)
        {
            if (_unload_all_loaded_objects)
                foreach (Object o in loaded.Values)
                    o.DestroyNow();
            loaded.Clear();
            zip?.Dispose();
            zip = null;
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;

        public AssetBundle assetBundle { get { return bundle; } }
    }
}
