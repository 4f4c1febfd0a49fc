// Stand-in for Unity's assets and platform services: Sprite, Texture2D, Material, AudioClip,
// AudioSource, CanvasGroup, Application, RuntimePlatform, PlayerPrefs and WWW.
// Settings come from environment variables: DATA_PATH (persistentDataPath, ./data when unset) and
// PLATFORM (a RuntimePlatform name, Android when unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored and the sprite keeps only the texture's name and the rect, unlike
        /// Unity, whose sprite also holds its texture and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture.name, rect = rect };
        }
    }

    public sealed class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        // A blank texture: every pixel white.
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) raw.Write(new byte[] { 255, 255, 255, 255 });
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", zipped.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Unity encodes the pixels as JPEG; this stub always throws NotSupportedException.
        /// </summary>
        public byte[] EncodeToJPG() { throw new NotSupportedException("this stand-in encodes PNG only"); }

        // Reads the size from a PNG's header; the pixels are left blank.
        internal static Texture2D FromPng(string name, byte[] png)
        {
            if (png.Length < 24) return new Texture2D(0, 0) { name = name };
            return new Texture2D(ReadInt(png, 16), ReadInt(png, 20)) { name = name };
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            WriteInt(buf, 0, data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            data.CopyTo(buf, 8);
            WriteInt(buf, 8 + data.Length, (int)Crc(buf, 4, 4 + data.Length));
            s.Write(buf);
        }

        static uint Crc(byte[] data, int start, int count)
        {
            uint c = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                c ^= data[i];
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static int ReadInt(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
    }

    public sealed class Material : Object { }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        internal AudioClip lastShot;
        /// <summary>
        /// Play only sets isPlaying and makes no sound; unlike Unity, isPlaying stays true until
        /// Stop, as the clip never ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { lastShot = clip; }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(Environment.GetEnvironmentVariable("DATA_PATH") ?? "data").FullName; }
        }

        public static RuntimePlatform platform
        {
            get { return Enum.Parse<RuntimePlatform>(Environment.GetEnvironmentVariable("PLATFORM") ?? "Android"); }
        }

        // The phone would leave the game for the browser or the store.
        public static void OpenURL(string url) { Console.WriteLine("open URL: " + url); }
    }

    // Saved in PlayerPrefs.json under persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Values reach PlayerPrefs.json only through Save, unlike Unity, which also writes them
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, options));
        }
    }

    // Reads a URL from a local folder when its host is mapped to one in hostFolders; any other URL
    // ends with empty text, as an unreachable server would.
    public sealed class WWW : CustomYieldInstruction
    {
        public static readonly Dictionary<string, string> hostFolders = new Dictionary<string, string>();
        readonly byte[] bytes = new byte[0];
        readonly string url;

        public WWW(string url)
        {
            this.url = url;
            var uri = new Uri(url);
            string file = hostFolders.TryGetValue(uri.Host, out var folder) ? Path.Combine(folder, uri.AbsolutePath.TrimStart('/')) : null;
            if (file != null && File.Exists(file)) bytes = File.ReadAllBytes(file);
        }

        /// <summary>
        /// The file is read in the constructor, so isDone is true at once and a yield never waits,
        /// unlike Unity's WWW, which downloads in the background.
        /// </summary>
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.FromPng(Path.GetFileName(url), bytes); } }
    }
}
