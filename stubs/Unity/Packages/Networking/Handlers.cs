// Stand-in for UnityEngine.Networking's download and upload handlers (Unity engine, not available here).
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        volatile byte[] received;

        public byte[] data => received;

        public string text => received == null ? "" : Encoding.UTF8.GetString(received);

        internal virtual void Receive(byte[] bytes) => received = bytes;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        // Decoded on first use, on the caller's (main) thread; null when the bytes are not an image.
        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(data)) decoded = t;
                }
                return decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }
}
