/*
 * Stand-in for Google Play Games services (GooglePlayGames): sign-in succeeds; the cloud save is the file
 * cloud.json in the data folder when it exists.
 */
using System;
using System.IO;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; private set; }

        public static void Activate()
        {
            if (Instance == null)
            {
                Instance = new PlayGamesPlatform();
            }
        }

        public void Authenticate(Action<bool> _callback)
        {
            UnityEngine.Debug.Log("[PlayGames] signed in");
            PluginCallbacks.NextFrame(() => _callback(true));
        }

        public void LoadCloudSave(Action<bool, string> _callback)
        {
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, "cloud.json");
            if (File.Exists(path))
            {
                _callback(true, File.ReadAllText(path));
            }
            else
            {
                _callback(false, null);
            }
        }
    }
}
