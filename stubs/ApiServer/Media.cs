// Stands in for the service's media host: one placeholder PNG and GIF for every picture, and
// generated MP4/MP3 files served with byte ranges at a bounded speed.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public static class Media
    {
        public static readonly byte[] Png = MakePng(32, 32), Gif = MakeGif();
        static readonly ConcurrentDictionary<string, byte[]> files = new();
        const int Mp4Head = 148, Mp3Frame = 417;

        // Bytes a second of each quality; null is the stream copy.
        static int Rate(string q) => q switch { "1080" => 200_000, "720" => 110_000, "480" => 60_000, "360" => 40_000, _ => 90_000 };

        static bool IsMp3(AvFile f) => f.file_type == "3";
        static long Frames(int seconds) => seconds * 44100L / 1152;

        public static long Length(AvFile f, string q) => IsMp3(f) ? Frames(f.duration) * Mp3Frame : Mp4Head + (long)f.duration * Rate(q);

        public static string Link(string b, AvFile f, string q) =>
            b + (q == null ? "/media/stream/" + f.id : "/media/dl/" + f.id + "_" + q) + (IsMp3(f) ? ".mp3" : ".mp4");

        /// <summary>The stream copy is a plain MP4; a download copy (quality given) carries "moov" in
        /// bytes 4-7, the scrambled form the client stores and restores before playing.</summary>
        public static byte[] File(string name, AvFile f, string q) => files.GetOrAdd(name, _ =>
        {
            var b = new byte[Length(f, q)];
            if (IsMp3(f))
            {
                // MPEG-1 layer III, 128 kbit/s, 44.1 kHz frames of silence.
                for (int i = 0; i + Mp3Frame <= b.Length; i += Mp3Frame)
                    BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(i), 0xFFFB9064);
                return b;
            }
            Box(b, 0, 24, "ftyp");
            Ascii(b, 8, "isom");
            Int(b, 12, 0x200);
            Ascii(b, 16, "isommp41");
            Box(b, 24, 116, "moov");
            Box(b, 32, 108, "mvhd");
            Int(b, 52, 1000);
            Int(b, 56, f.duration * 1000);
            Int(b, 60, 0x10000);
            b[64] = 1;
            Int(b, 76, 0x10000);
            Int(b, 92, 0x10000);
            Int(b, 108, 0x40000000);
            Int(b, 136, 2);
            Box(b, 140, (int)(b.Length - 140), "mdat");
            if (q != null) Ascii(b, 4, "moov");
            return b;
        });

        static void Box(byte[] b, int at, int size, string type) { Int(b, at, size); Ascii(b, at + 4, type); }
        static void Int(byte[] b, int at, int v) => BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(at), v);
        static void Ascii(byte[] b, int at, string s) => Encoding.ASCII.GetBytes(s).CopyTo(b, at);

        /// <summary>Writes the whole file or the asked range (206), BytesPerSecond at most.</summary>
        public static async Task Serve(HttpContext c, byte[] data, string type, int rate)
        {
            var res = c.Response;
            long start = 0, end = data.Length - 1;
            res.Headers.AcceptRanges = "bytes";
            string range = c.Request.Headers.Range;
            if (!string.IsNullOrEmpty(range))
            {
                var m = Regex.Match(range, @"^bytes=(\d*)-(\d*)$");
                if (m.Success && m.Groups[1].Length > 0)
                {
                    start = long.Parse(m.Groups[1].Value);
                    if (m.Groups[2].Length > 0) end = Math.Min(end, long.Parse(m.Groups[2].Value));
                }
                else if (m.Success && m.Groups[2].Length > 0)
                    start = Math.Max(0, data.Length - long.Parse(m.Groups[2].Value));
                if (!m.Success || start > end)
                {
                    res.StatusCode = 416;
                    res.Headers.ContentRange = "bytes */" + data.Length;
                    return;
                }
                res.StatusCode = 206;
                res.Headers.ContentRange = $"bytes {start}-{end}/{data.Length}";
            }
            res.ContentType = type;
            res.ContentLength = end - start + 1;
            if (HttpMethods.IsHead(c.Request.Method)) return;
            var clock = Stopwatch.StartNew();
            try
            {
                for (long sent = 0; start + sent <= end;)
                {
                    int n = (int)Math.Min(64 * 1024, end - start - sent + 1);
                    await res.Body.WriteAsync(data.AsMemory((int)(start + sent), n), c.RequestAborted);
                    sent += n;
                    var ahead = TimeSpan.FromSeconds((double)sent / rate) - clock.Elapsed;
                    if (ahead > TimeSpan.Zero) await Task.Delay(ahead, c.RequestAborted);
                }
            }
            catch (OperationCanceledException) { }
        }

        static byte[] MakePng(int w, int h)
        {
            var raw = new byte[(w * 3 + 1) * h];
            for (int i = 0; i < raw.Length; i++) raw[i] = i % (w * 3 + 1) == 0 ? (byte)0 : (byte)0xDD;
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            var head = new byte[13];
            Int(head, 0, w);
            Int(head, 4, h);
            head[8] = 8;
            head[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", head);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            Int(b, 0, data.Length);
            Ascii(b, 4, type);
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~crc);
            s.Write(b);
        }

        // A looping 1x1 GIF of two frames, white then black, a tenth of a second each.
        static byte[] MakeGif()
        {
            var g = new MemoryStream();
            g.Write(Encoding.ASCII.GetBytes("GIF89a"));
            g.Write(new byte[] { 1, 0, 1, 0, 0x80, 0, 0, 255, 255, 255, 0, 0, 0 });
            g.Write(new byte[] { 0x21, 0xFF, 11 });
            g.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
            g.Write(new byte[] { 3, 1, 0, 0, 0 });
            foreach (byte code in new byte[] { 0x44, 0x4C })
                g.Write(new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, code, 1, 0 });
            g.WriteByte(0x3B);
            return g.ToArray();
        }
    }
}
