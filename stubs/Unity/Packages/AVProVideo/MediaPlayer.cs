// Stand-in for RenderHeads' AVPro Video MediaPlayer (Unity asset, not available here): opens MP4/MP3 files and URLs and keeps a playback clock; nothing is rendered.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Keeps only a playback clock for a media file or URL and decodes nothing, so no picture is
    /// drawn and no sound is heard; a source opens only if its header reads as MP4 or MP3. AVPro
    /// Video instead hands the media to the platform's decoder and renders it.
    /// </summary>
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        /// <summary>
        /// Only four event types exist here. AVPro Video also raises events such as MetaDataReady,
        /// FirstFrameReady and Stalled, which this stub never sends.
        /// </summary>
        public enum EventType { ReadyToPlay, Started, FinishedPlaying, Error }
    }

    public interface IMediaControl
    {
        void Play();
        void Pause();
        void Stop();
        bool IsPlaying();
        void Seek(float timeMs);
        void SetVolume(float volume);
        float GetCurrentTimeMs();
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayer : MonoBehaviour
    {
        /// <summary>
        /// Only the absolute path or URL location exists here. AVPro Video's enum also has
        /// locations relative to folders such as the project, StreamingAssets and persistent data
        /// folders.
        /// </summary>
        public enum FileLocation { AbsolutePathOrURL }

        public string m_VideoPath;
        [SerializeField] MediaPlayerEvent m_events = new MediaPlayerEvent();
        Playback playback;

        public MediaPlayerEvent Events => m_events ??= new MediaPlayerEvent();
        public IMediaControl Control => playback ??= new Playback(this);
        public IMediaInfo Info => playback ??= new Playback(this);

        // The file or URL is probed off the main thread; ReadyToPlay (or Started with autoPlay) or Error follows on the main thread.
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            if (string.IsNullOrEmpty(path)) return false;
            m_VideoPath = path;
            var p = playback = new Playback(this);
            Task.Run(() =>
            {
                float? duration = Probe(path);
                EngineHost.Post(() => p.Opened(duration, autoPlay));
            });
            return true;
        }

        void Update() => playback?.Tick();

        void Raise(MediaPlayerEvent.EventType type, ErrorCode code = ErrorCode.None) => Events.Invoke(this, type, code);

        sealed class Playback : IMediaControl, IMediaInfo
        {
            readonly MediaPlayer owner;
            readonly Stopwatch clock = new Stopwatch();
            bool ready, playing, playRequested;
            float duration, position, volume = 1;

            public Playback(MediaPlayer owner) => this.owner = owner;

            bool Current => owner != null && owner.playback == this;

            public void Opened(float? result, bool autoPlay)
            {
                if (!Current) return;
                if (result == null)
                {
                    owner.Raise(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                duration = result.Value;
                ready = true;
                if (!autoPlay) owner.Raise(MediaPlayerEvent.EventType.ReadyToPlay);
                if (Current && (autoPlay || playRequested)) Play();
            }

            public void Tick()
            {
                if (!playing || duration <= 0 || GetCurrentTimeMs() < duration) return;
                position = duration;
                playing = false;
                owner.Raise(MediaPlayerEvent.EventType.FinishedPlaying);
            }

            public void Play()
            {
                if (!ready) { playRequested = true; return; }
                if (playing) return;
                if (duration > 0 && position >= duration) position = 0;
                playing = true;
                clock.Restart();
                // Raised at each start, a resume included, at the next frame, as the player reports its events from its update.
                EngineHost.Post(() => owner.Raise(MediaPlayerEvent.EventType.Started));
            }

            public void Pause()
            {
                playRequested = false;
                position = GetCurrentTimeMs();
                playing = false;
            }

            public void Stop() => Pause();

            public bool IsPlaying() => playing;

            public void Seek(float timeMs)
            {
                position = Math.Max(0, duration > 0 ? Math.Min(timeMs, duration) : timeMs);
                clock.Restart();
            }

            /// <summary>
            /// The volume is stored but never used, as this stub plays no audio. AVPro Video
            /// applies it to the audio of the playing media.
            /// </summary>
            public void SetVolume(float v) => volume = Mathf.Clamp01(v);

            /// <summary>
            /// The time is a stopwatch added to the last paused or sought position, so it keeps
            /// moving while playing even if no media data has arrived. AVPro Video instead reports
            /// the position the platform player has reached, which halts while it waits for data.
            /// </summary>
            public float GetCurrentTimeMs()
            {
                if (!playing) return position;
                float t = position + (float)clock.Elapsed.TotalMilliseconds;
                return duration > 0 ? Math.Min(t, duration) : t;
            }

            public float GetDurationMs() => duration;
        }

        // Duration in ms (0 when unknown), or null when the media cannot be opened.
        static float? Probe(string path)
        {
            try
            {
                bool url = path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                if (url) return Probe(path, (off, n) => ReadUrl(path, off, n));
                using var file = File.OpenRead(path);
                return Probe(path, (off, n) =>
                {
                    file.Position = off;
                    var buf = new byte[Math.Max(0, Math.Min(n, file.Length - off))];
                    file.ReadExactly(buf);
                    return (buf, file.Length);
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        static float? Probe(string path, Func<long, int, (byte[] data, long length)> read)
        {
            var (head, length) = read(0, 16);
            if (head.Length >= 8 && Encoding.ASCII.GetString(head, 4, 4) == "ftyp") return Mp4Duration(read, length);
            bool mp3 = path.Split('?')[0].EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)
                || head.Length >= 3 && Encoding.ASCII.GetString(head, 0, 3) == "ID3"
                || head.Length >= 2 && head[0] == 0xFF && (head[1] & 0xE0) == 0xE0;
            return mp3 ? Mp3Duration(read, head, length) : null;
        }

        // Walks the top-level boxes to 'moov' and reads 'mvhd' in it: timescale and duration (version 0: 32-bit, 1: 64-bit).
        static float Mp4Duration(Func<long, int, (byte[] data, long length)> read, long length)
        {
            long off = 0;
            while (length < 0 || off + 8 <= length)
            {
                var (h, _) = read(off, 16);
                if (h.Length < 8) break;
                long size = BE(h, 0, 4);
                int header = 8;
                if (size == 1 && h.Length >= 16) { size = BE(h, 8, 8); header = 16; }
                if (Encoding.ASCII.GetString(h, 4, 4) == "moov")
                {
                    var (moov, _) = read(off + header, (int)Math.Min(size == 0 ? 1 << 20 : size - header, 1 << 24));
                    for (int p = 0; p + 8 <= moov.Length;)
                    {
                        long box = BE(moov, p, 4);
                        if (Encoding.ASCII.GetString(moov, p + 4, 4) == "mvhd")
                        {
                            bool v1 = moov[p + 8] == 1;
                            long scale = BE(moov, p + (v1 ? 28 : 20), 4);
                            long units = BE(moov, p + (v1 ? 32 : 24), v1 ? 8 : 4);
                            return scale > 0 ? (float)(units * 1000.0 / scale) : 0;
                        }
                        if (box < 8) break;
                        p += (int)box;
                    }
                    break;
                }
                if (size < header) break;
                off += size;
            }
            return 0;
        }

        // Estimated from the size and the bitrate of the first MPEG audio Layer III frame header.
        static float Mp3Duration(Func<long, int, (byte[] data, long length)> read, byte[] head, long length)
        {
            long start = 0;
            if (head.Length >= 10 && Encoding.ASCII.GetString(head, 0, 3) == "ID3")
                start = 10 + (head[6] << 21 | head[7] << 14 | head[8] << 7 | head[9]) + ((head[5] & 0x10) != 0 ? 10 : 0);
            var (b, _) = read(start, 4096);
            for (int i = 0; i + 3 < b.Length && length > 0; i++)
            {
                if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0 || (b[i + 1] >> 1 & 3) != 1) continue;
                int index = b[i + 2] >> 4;
                if (index == 0 || index == 15) continue;
                int kbps = (b[i + 1] >> 3 & 3) == 3
                    ? new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 }[index]
                    : new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }[index];
                return (length - start - i) * 8f / kbps;
            }
            return 0;
        }

        static long BE(byte[] b, int at, int count)
        {
            long v = 0;
            for (int i = 0; i < count && at + i < b.Length; i++) v = v << 8 | b[at + i];
            return v;
        }

        // A Range request; a server that ignores Range sends the whole body, of which only the asked part is read.
        static (byte[], long) ReadUrl(string url, long off, int n)
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Range = new RangeHeaderValue(off, off + n - 1);
            using var resp = UnityWebRequest.client.Send(req, HttpCompletionOption.ResponseHeadersRead);
            resp.EnsureSuccessStatusCode();
            bool partial = resp.StatusCode == System.Net.HttpStatusCode.PartialContent;
            long length = (partial ? resp.Content.Headers.ContentRange?.Length : resp.Content.Headers.ContentLength) ?? -1;
            using var body = resp.Content.ReadAsStream();
            using var ms = new MemoryStream();
            var buf = new byte[16 * 1024];
            long skip = partial ? 0 : off;
            int r;
            while (ms.Length < n && (r = body.Read(buf, 0, buf.Length)) > 0)
            {
                int from = (int)Math.Min(skip, r);
                skip -= from;
                ms.Write(buf, from, (int)Math.Min(r - from, n - ms.Length));
            }
            return (ms.ToArray(), length);
        }
    }
}
