// Stand-in for Unity's UnityEngine.WWW: real loads of file:// paths and http(s) addresses (loopback hosts only; any
// other host fails as if offline), run on a background task; usable as a coroutine yield. While EngineLoop steps
// without real-time pacing, each frame waits (up to 30 s) for loads started in earlier frames, so tests see them finish.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<WWW> s_InFlight = new List<WWW>();

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly int m_StartFrame;
        volatile bool m_Done;
        byte[] m_Bytes;
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        long m_Received, m_Total = -1;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            m_StartFrame = Time.frameCount;
            lock (s_InFlight) s_InFlight.Add(this);
            var h = headers != null ? new Dictionary<string, string>(headers) : null;
            Task.Run(() => Load(postData, h));
        }

        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        public float progress
        {
            get
            {
                if (m_Done) return 1f;
                long total = Interlocked.Read(ref m_Total), got = Interlocked.Read(ref m_Received);
                return total > 0 ? Math.Min(0.99f, (float)got / total) : 0f;
            }
        }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }
        public string text
        {
            get
            {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }

        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>
        /// Returns the same readable texture as texture, whereas Unity's version gives a texture
        /// whose pixels cannot be read back.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }
        public void LoadImageIntoTexture(Texture2D tex) { if (tex != null) tex.LoadImage(bytes); }
        /// <summary>
        /// Only the length, channel count and rate come from the data (see AudioInfo), and threeD
        /// is ignored; no sample data is decoded, whereas Unity decodes the audio into the clip.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            int samples, channels, freq;
            AudioInfo(bytes, out samples, out channels, out freq);
            return AudioClip.Create(Path.GetFileNameWithoutExtension(m_Url), samples, channels, freq, stream);
        }
        /// A bundle here is a zip of files (AssetBundle.LoadFromMemory); other loaded bytes give an empty AssetBundle.
        /// Either is named after the file name in the address, without its extension.
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_Done || m_Error != null || m_Bytes == null || m_Bytes.Length == 0) return null;
                var bundle = AssetBundle.LoadFromMemory(m_Bytes) ?? new AssetBundle();
                bundle.name = Path.GetFileNameWithoutExtension(m_Url);
                return bundle;
            }
        }

        public void Dispose()
        {
            m_Cancel.Cancel();
            m_Bytes = null;
        }

        // ---- loading ----
        void Load(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (m_Url == null) throw new ArgumentException("url is null");
                if (m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) LoadFile();
                else if (m_Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || m_Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    LoadHttp(postData, headers).GetAwaiter().GetResult();
                else m_Error = "<url> malformed";
            }
            catch (OperationCanceledException) { m_Error = "aborted"; }
            catch (HttpRequestException e) { m_Error = e.InnerException != null ? e.InnerException.Message : e.Message; }
            catch (Exception e) { m_Error = e.Message; }
            finally
            {
                m_Done = true;
                lock (s_InFlight) s_InFlight.Remove(this);
            }
        }

        void LoadFile()
        {
            string path = m_Url.Substring(7);
            if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
            if (!File.Exists(path)) { m_Error = "Couldn't open file " + path; return; }
            var data = File.ReadAllBytes(path);
            Interlocked.Exchange(ref m_Total, data.Length);
            Interlocked.Exchange(ref m_Received, data.Length);
            m_Bytes = data;
        }

        async Task LoadHttp(byte[] postData, Dictionary<string, string> headers)
        {
            var uri = new Uri(m_Url);
            if (!uri.IsLoopback) { m_Error = "Cannot resolve destination host"; return; }
            var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var p in headers)
                {
                    if (p.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                    {
                        req.Content.Headers.Remove(p.Key);
                        req.Content.Headers.TryAddWithoutValidation(p.Key, p.Value);
                    }
                    else req.Headers.TryAddWithoutValidation(p.Key, p.Value);
                }
            using (var resp = await s_Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
            {
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                h["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                foreach (var p in resp.Headers) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                foreach (var p in resp.Content.Headers) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                m_Headers = h;
                if (resp.Content.Headers.ContentLength.HasValue) Interlocked.Exchange(ref m_Total, resp.Content.Headers.ContentLength.Value);
                var ms = new MemoryStream();
                using (var s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token))
                {
                    var buf = new byte[65536];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        Interlocked.Add(ref m_Received, n);
                    }
                }
                m_Bytes = ms.ToArray();
                if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
        }

        /// Called by EngineLoop.Step: waits for loads started before this frame (real-time cap).
        internal static void WaitForEarlierLoads(TimeSpan cap)
        {
            var end = DateTime.UtcNow + cap;
            while (DateTime.UtcNow < end)
            {
                WWW next = null;
                lock (s_InFlight)
                    foreach (var w in s_InFlight) if (w.m_StartFrame < Time.frameCount && !w.m_Done) { next = w; break; }
                if (next == null) return;
                Thread.Sleep(1);
            }
        }

        // ---- audio length from WAV, Ogg Vorbis or MP3 data ----
        static void AudioInfo(byte[] d, out int samples, out int channels, out int freq)
        {
            samples = 0; channels = 1; freq = 44100;
            if (d.Length >= 44 && Ascii(d, 0, "RIFF") && Ascii(d, 8, "WAVE"))
            {
                int i = 12, bits = 16;
                while (i + 8 <= d.Length)
                {
                    int len = BitConverter.ToInt32(d, i + 4);
                    if (Ascii(d, i, "fmt ")) { channels = BitConverter.ToInt16(d, i + 10); freq = BitConverter.ToInt32(d, i + 12); bits = BitConverter.ToInt16(d, i + 22); }
                    else if (Ascii(d, i, "data")) { samples = Math.Min(len, d.Length - i - 8) / Math.Max(1, channels * bits / 8); return; }
                    i += 8 + len + (len & 1);
                }
            }
            else if (d.Length >= 64 && Ascii(d, 0, "OggS"))
            {
                int v = IndexOf(d, "\u0001vorbis", 0);
                if (v >= 0 && v + 16 <= d.Length) { channels = d[v + 11]; freq = BitConverter.ToInt32(d, v + 12); }
                for (int i = d.Length - 14; i >= 0; i--)
                    if (Ascii(d, i, "OggS")) { samples = (int)BitConverter.ToInt64(d, i + 6); return; }
            }
            else
            {
                int i = d.Length >= 10 && Ascii(d, 0, "ID3") ? 10 + ((d[6] << 21) | (d[7] << 14) | (d[8] << 7) | d[9]) : 0;
                int[] rates = { 44100, 48000, 32000 };
                int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
                for (; i + 4 < d.Length; i++)
                    if (d[i] == 0xFF && (d[i + 1] & 0xE0) == 0xE0)
                    {
                        int br = (d[i + 2] >> 4), sr = (d[i + 2] >> 2) & 3;
                        if (br == 0 || br == 15 || sr == 3) continue;
                        freq = rates[sr]; channels = (d[i + 3] >> 6) == 3 ? 1 : 2;
                        samples = (int)((long)(d.Length - i) * 8 / (kbps[br] * 1000L) * freq);
                        return;
                    }
            }
        }
        static bool Ascii(byte[] d, int o, string s)
        {
            if (o + s.Length > d.Length) return false;
            for (int i = 0; i < s.Length; i++) if (d[o + i] != s[i]) return false;
            return true;
        }
        static int IndexOf(byte[] d, string s, int from)
        {
            for (int i = from; i + s.Length <= d.Length; i++) if (Ascii(d, i, s)) return i;
            return -1;
        }
    }
}
