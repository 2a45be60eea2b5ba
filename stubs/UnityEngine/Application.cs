// Stand-in for UnityEngine's Application, Resources, TextAsset and asynchronous operations (Unity engine, absent here).
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        static string _version;

        // Game.csproj's <Version>, "a.b.c".
        public static string version {
            get {
                if (_version != null) return _version;
                Assembly asm = typeof(Application).Assembly;
                var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                string v = info != null ? info.InformationalVersion : null;
                if (string.IsNullOrEmpty(v)) {
                    Version n = asm.GetName().Version;
                    v = n.Major + "." + n.Minor + "." + n.Build;
                }
                int plus = v.IndexOf('+');
                return _version = plus >= 0 ? v.Substring(0, plus) : v;
            }
        }

        // The setting GAME_DATA_DIR, else ~/.local/share/unity3d-game; created on first use.
        public static string persistentDataPath {
            get {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity3d-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Only prints the address to standard output, while Unity opens it in the system's default
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("[url] " + url); }

        public static void Quit() { Engine.Quit(0); }

        // Loads at the first frame after allowSceneActivation is true (Engine.LoadScene), then isDone.
        public static AsyncOperation LoadLevelAsync(string levelName) {
            var op = new AsyncOperation { scene = levelName, frame = Engine.frameCount };
            Engine.loads.Add(op);
            return op;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        internal int frame;

        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        internal override bool KeepWaiting { get { return !isDone; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
    }

    // Unity's Resources folder is Resources/ beside the program.
    public static class Resources
    {
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type) {
            if (type == typeof(GameObject)) return Prefabs.Load(path);
            // Besides prefabs, only text is loaded: a texture, audio clip or any other asset type
            // gives null here, whereas Unity loads it.
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        // Done at once; a coroutine yielding it goes on at the next frame.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object {
            return new ResourceRequest { asset = Load(path, typeof(T)), isDone = true };
        }

        /// <summary>
        /// Unloads nothing and is finished at once, while Unity releases the assets that are no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        // Inactive objects and prefab templates too.
        public static Object[] FindObjectsOfTypeAll(Type type) {
            return Engine.ToArray(Engine.FindAll(type, true, Prefabs.Templates), type);
        }

        // Resources/<path>.<any extension>, the first in ordinal order.
        internal static string FindFile(string path) {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files) if (!f.EndsWith(".meta")) return f;
            return null;
        }
    }
}
