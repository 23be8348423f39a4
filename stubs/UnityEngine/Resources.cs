// Stands in for UnityEngine.Resources, TextAsset and AudioClip: assets loaded by path from the
// Resources folder on disk (text from .txt, sounds from .wav), and prefabs the host registers as
// builder functions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static string root;
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>Folder the paths are relative to; default: the nearest "Resources" folder walking up from the current directory.</summary>
        public static string RootPath
        {
            get { return root ?? (root = FindRoot()); }
            set { root = value; cache.Clear(); }
        }

        static string FindRoot()
        {
            for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return Path.Combine(d.FullName, "Resources");
            return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
        }

        /// <summary>Host side: Load&lt;GameObject&gt;(path) returns a prefab whose Instantiate calls build.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabs[path] = build;
            cache.Remove((path, typeof(GameObject)));
        }

        public static T Load<T>(string path) where T : Object
        {
            if (cache.TryGetValue((path, typeof(T)), out var hit)) return (T)hit;
            Object asset = null;
            string file = Path.Combine(RootPath, path);
            string name = Path.GetFileName(path);
            // The asset type must match exactly, so Load<Object> finds nothing here. Only .txt
            // files load as text and only .wav files load as sound, whereas Unity also loads
            // .json, .bytes and other text files as TextAsset, and .mp3 and .ogg as AudioClip.
            if (typeof(T) == typeof(GameObject) && prefabs.TryGetValue(path, out var build))
                asset = new GameObject(name, build);
            else if (typeof(T) == typeof(TextAsset) && File.Exists(file + ".txt"))
                asset = new TextAsset(File.ReadAllBytes(file + ".txt")) { name = name };
            else if (typeof(T) == typeof(AudioClip) && File.Exists(file + ".wav"))
                asset = AudioClip.FromWav(name, File.ReadAllBytes(file + ".wav"));
            if (asset != null) cache[(path, typeof(T))] = asset;
            return (T)asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var kv in new List<KeyValuePair<(string, Type), Object>>(cache))
                if (kv.Value == (object)assetToUnload) cache.Remove(kv.Key);
        }

        internal static void Reset() { prefabs.Clear(); cache.Clear(); }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public override string ToString() { return text; }
    }

    public sealed class AudioClip : Object
    {
        int frequency, samples;
        /// <summary>Seconds, from the WAV header.</summary>
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        internal static AudioClip FromWav(string name, byte[] wav)
        {
            var clip = new AudioClip { name = name };
            int blockAlign = 0;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    clip.frequency = BitConverter.ToInt32(wav, pos + 12);
                    blockAlign = BitConverter.ToInt16(wav, pos + 20);
                }
                else if (id == "data" && blockAlign > 0)
                    clip.samples = Math.Min(size, wav.Length - pos - 8) / blockAlign;
                pos += 8 + size + (size & 1);
            }
            return clip;
        }
    }
}
