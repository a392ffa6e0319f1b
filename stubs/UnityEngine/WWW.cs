// Stand-in for UnityEngine.WWW and WWWForm: real HTTP GET and form POST through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public sealed class WWW
    {
        static readonly HttpClient s_Http = new HttpClient(new HttpClientHandler { UseProxy = false });
        static readonly object s_Lock = new object();
        static int s_InFlight;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) { Begin(url, null); }
        public WWW(string url, WWWForm form) { Begin(url, new FormUrlEncodedContent(form.m_Fields)); }

        void Begin(string url, HttpContent content)
        {
            lock (s_Lock) s_InFlight++;
            Task.Run(() => Run(url, content));
        }

        async Task Run(string url, HttpContent content)
        {
            try
            {
                using (HttpResponseMessage r = content == null ? await s_Http.GetAsync(url).ConfigureAwait(false) : await s_Http.PostAsync(url, content).ConfigureAwait(false))
                {
                    m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e.Message; }
            finally
            {
                m_Done = true;
                lock (s_Lock) { s_InFlight--; Monitor.PulseAll(s_Lock); }
            }
        }

        // Lets the host wait (up to the given time) for a request in flight to finish before the next frame.
        internal static void AwaitAny(int milliseconds)
        {
            lock (s_Lock) if (s_InFlight > 0) Monitor.Wait(s_Lock, milliseconds);
        }

        public bool isDone { get { return m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? System.Text.Encoding.UTF8.GetString(m_Bytes) : ""; } }
        /// <summary>
        /// Always a new blank texture here; Unity decodes the downloaded image into it.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(); } }
    }
}
