// Stand-in for UnityEngine's Resources, Texture, Texture2D, Sprite and TextAsset (Unity engine, not available here); images decode through StbImageSharp.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                // Only the size is kept; Unity's LoadImage also stores the decoded pixels.
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text) => data = System.Text.Encoding.UTF8.GetBytes(text);

        TextAsset(byte[] data) => this.data = data;

        public string text => new StreamReader(new MemoryStream(data), true).ReadToEnd();

        public byte[] bytes => data;

        internal static TextAsset FromFile(string path) => new TextAsset(File.ReadAllBytes(path)) { name = Path.GetFileNameWithoutExtension(path) };
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes", "" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".gif" };

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Loose files under Resources beside the program are read, trying each extension in
            // turn; Unity reads assets built into the player.
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in textExtensions)
                    if (File.Exists(basePath + ext)) return TextAsset.FromFile(basePath + ext);
            bool sprite = systemTypeInstance.IsAssignableFrom(typeof(Sprite));
            if (!sprite && !systemTypeInstance.IsAssignableFrom(typeof(Texture2D))) return null;
            foreach (var ext in imageExtensions)
            {
                if (!File.Exists(basePath + ext)) continue;
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                if (!tex.LoadImage(File.ReadAllBytes(basePath + ext))) return null;
                if (!sprite) return tex;
                var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = tex.name;
                return s;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing and is done at once, unlike Unity's.
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
