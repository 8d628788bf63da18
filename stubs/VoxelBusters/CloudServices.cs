// Stand-in for the VoxelBusters Cross Platform Native Plugins cloud key-value store: the values live in a
// file under persistentDataPath; synchronising reads the file and raises KeyValueStoreDidSynchroniseEvent.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public static class CloudServices
    {
        public delegate void KeyValueStoreDidSynchronise(bool success);
        public static event KeyValueStoreDidSynchronise KeyValueStoreDidSynchroniseEvent;
        static Dictionary<string, string> _values;
        static string _path;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "cloud_store.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null || _path != FilePath)
                    Load();
                return _values;
            }
        }

        static void Load()
        {
            _path = FilePath;
            _values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                    _values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public static void Synchronise()
        {
            // Only rereads the local file and always reports success, whereas the plugin exchanges
            // values with the platform's cloud store, which can fail.
            Load();
            KeyValueStoreDidSynchroniseEvent?.Invoke(true);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : null; }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }
}
