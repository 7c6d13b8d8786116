// Stand-in for ribit.Utils' DownloadManager (Unity asset, not available here): a resumable HTTP download (Range) off the main thread, its events raised on the main thread at the next frame.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ribit.Utils
{
    public enum DownloadMode { Resumable, NonResumable }

    public class DownloadManager
    {
        public enum RemainingTimeFormat { Format2 }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(15) }) { Timeout = Timeout.InfiniteTimeSpan };
        const float MB = 1024 * 1024;

        public event Action DownloadProgressChanging;
        public event Action<bool, string> OnDownloadCompleted;

        readonly object gate = new object();
        string url, target, part;
        DownloadMode mode;
        bool hidden, paused, stopped, finished;
        CancellationTokenSource cts;
        Task worker = Task.CompletedTask;
        long downloaded, total;
        double speed;

        public void DownloadFileAsync(string url, string directory, DownloadMode mode, string fileName, bool hidden)
        {
            this.url = url;
            this.mode = mode;
            this.hidden = hidden;
            Directory.CreateDirectory(directory);
            target = Path.Combine(directory, fileName);
            part = target + ".part";
            if (mode == DownloadMode.NonResumable && File.Exists(part))
                File.Delete(part);
            lock (gate) Start();
        }

        // Pausing drops the connection; resuming asks for the rest with a Range request.
        public void SwitchPause()
        {
            lock (gate)
            {
                if (stopped || finished || url == null) return;
                paused = !paused;
                if (paused) cts.Cancel();
                else Start();
            }
        }

        public void CancleDownload() => Stop(false);

        public void CancelDownloadImmediately() => Stop(true);

        public float GetFileDownloadedInMegaBytes() => Interlocked.Read(ref downloaded) / MB;

        public float GetFileSizeInMegaBytes() => Interlocked.Read(ref total) / MB;

        public string GetDownloadSpeedStringFormated()
        {
            double s = Volatile.Read(ref speed);
            return s >= MB ? Fmt(s / MB) + " MB/s" : Fmt(s / 1024) + " KB/s";
        }

        public string GetRemainingTimeFormatedString(RemainingTimeFormat format)
        {
            double s = Volatile.Read(ref speed);
            long left = Interlocked.Read(ref total) - Interlocked.Read(ref downloaded);
            if (s <= 0 || left < 0) return "--:--:--";
            var t = TimeSpan.FromSeconds(Math.Ceiling(left / s));
            return $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";
        }

        public string GetFormatedDownloadProgress() => Fmt(GetFileDownloadedInMegaBytes()) + " MB / " + Fmt(GetFileSizeInMegaBytes()) + " MB";

        static string Fmt(double v) => v.ToString("0.0", CultureInfo.InvariantCulture);

        void Stop(bool deletePart)
        {
            lock (gate)
            {
                if (finished || url == null) return;
                stopped = true;
                cts?.Cancel();
                if (deletePart)
                    worker = worker.ContinueWith(_ => { try { File.Delete(part); } catch (IOException) { } }, TaskScheduler.Default);
            }
        }

        // Workers run one after another, so a resumed one opens the part file after the paused one closed it.
        void Start()
        {
            var c = cts = new CancellationTokenSource();
            worker = worker.ContinueWith(_ => Run(c.Token), TaskScheduler.Default).Unwrap();
        }

        async Task Run(CancellationToken token)
        {
            string error = null;
            try
            {
                if (await Fetch(token)) return;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                error = e is HttpRequestException h && h.StatusCode != null ? "HTTP " + (int)h.StatusCode : e.Message;
            }
            lock (gate)
            {
                if (stopped || paused) return;
                finished = true;
            }
            UnityEngine.EngineHost.Post(() => OnDownloadCompleted?.Invoke(error == null, error ?? ""));
        }

        // False when the file is complete; true when the download stopped without an outcome.
        async Task<bool> Fetch(CancellationToken token)
        {
            long have = File.Exists(part) ? new FileInfo(part).Length : 0;
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            if (have > 0) req.Headers.Range = new RangeHeaderValue(have, null);
            using var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token);
            if (resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && have > 0
                && resp.Content.Headers.ContentRange?.Length == have)
            {
                Interlocked.Exchange(ref total, have);
                Interlocked.Exchange(ref downloaded, have);
            }
            else
            {
                resp.EnsureSuccessStatusCode();
                if (resp.StatusCode != HttpStatusCode.PartialContent) have = 0;
                long length = resp.Content.Headers.ContentRange?.Length ?? (resp.Content.Headers.ContentLength is long l ? have + l : 0);
                Interlocked.Exchange(ref total, length);
                Interlocked.Exchange(ref downloaded, have);
                using (var file = new FileStream(part, have > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                using (var body = await resp.Content.ReadAsStreamAsync(token))
                {
                    var buffer = new byte[64 * 1024];
                    var clock = Stopwatch.StartNew();
                    long sampleBytes = have, lastEvent = -1000;
                    double sampleTime = 0;
                    int n;
                    while ((n = await body.ReadAsync(buffer, token)) > 0)
                    {
                        await file.WriteAsync(buffer.AsMemory(0, n), token);
                        long now = Interlocked.Add(ref downloaded, n);
                        double t = clock.Elapsed.TotalSeconds;
                        if (t - sampleTime >= 1 || sampleTime == 0 && t > 0.2)
                        {
                            Volatile.Write(ref speed, (now - sampleBytes) / (t - sampleTime));
                            sampleBytes = now;
                            sampleTime = t;
                        }
                        if (clock.ElapsedMilliseconds - lastEvent >= 250 && length > 0)
                        {
                            lastEvent = clock.ElapsedMilliseconds;
                            UnityEngine.EngineHost.Post(() => DownloadProgressChanging?.Invoke());
                        }
                    }
                }
                if (length > 0 && Interlocked.Read(ref downloaded) < length)
                    throw new IOException("The connection closed before the whole file arrived.");
                Interlocked.Exchange(ref total, Interlocked.Read(ref downloaded));
            }
            lock (gate)
            {
                if (stopped || paused) return true;
                if (File.Exists(target)) File.Delete(target);
                File.Move(part, target);
            }
            if (hidden && OperatingSystem.IsWindows())
                File.SetAttributes(target, File.GetAttributes(target) | FileAttributes.Hidden);
            UnityEngine.EngineHost.Post(() => DownloadProgressChanging?.Invoke());
            return false;
        }
    }
}
