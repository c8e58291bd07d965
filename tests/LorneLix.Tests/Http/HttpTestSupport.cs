using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LorneLix.Net.Http;
using lornelix.Net.Http;
using Xunit;

namespace LorneLix.Tests.Http
{
    /// <summary>
    /// The HttpEngine and WebRequest.DefaultWebProxy are process-wide, so the Http tests run one at a
    /// time and each puts them back as it found them.
    /// </summary>
    [CollectionDefinition("HttpEngine", DisableParallelization = true)]
    public class HttpEngineCollection
    {
    }

    public abstract class HttpEngineTestBase : IDisposable
    {
        private readonly HttpEngineSettings _settings = HttpEngine.Settings;
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Applies settings through the engine's own path: SOAP text, then DeserializeSettings.
        /// </summary>
        protected static void Apply(HttpEngineSettings settings)
        {
            var previous = HttpEngine.Settings;
            HttpEngine.Settings = settings;
            var text = HttpEngine.GetSettings();
            HttpEngine.Settings = previous;
            HttpEngine.DeserializeSettings(text);
        }

        protected static HttpEngineSettings NoProxy() =>
            new HttpEngineSettings { UseSystemSettings = false };

        public virtual void Dispose()
        {
            HttpEngine.Settings = _settings;
            WebRequest.DefaultWebProxy = _proxy;
        }
    }

    /// <summary>
    /// An HttpListener on 127.0.0.1 and a free port, answering each request with the handler.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public int Requests;

        public LoopbackServer(Action<HttpListenerContext> handler)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    Interlocked.Increment(ref Requests);
                    try { handler(context); }
                    catch (Exception) { context.Response.StatusCode = 500; }
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// Plays steps on the dialog named formName while a modal call runs on this thread: a
    /// WinForms timer ticks inside the dialog's own message loop, and each tick runs the next step
    /// once the dialog is showing.
    /// </summary>
    public static class DialogDriver
    {
        public static T Run<T>(string formName, Func<T> modalCall, params Action<Form>[] steps)
        {
            var pending = new Queue<Action<Form>>(steps);
            var deadline = DateTime.UtcNow.AddSeconds(30);
            Exception failure = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == formName && f.Visible);
                    if (form == null)
                    {
                        return;
                    }
                    try
                    {
                        if (failure != null || DateTime.UtcNow > deadline)
                        {
                            form.DialogResult = DialogResult.Abort;
                        }
                        else if (pending.Count > 0)
                        {
                            pending.Dequeue()(form);
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                };
                timer.Start();
                var result = modalCall();
                timer.Stop();
                if (failure != null)
                {
                    throw new Exception("A dialog step failed", failure);
                }
                Assert.Empty(pending);
                return result;
            }
        }

        public static T Find<T>(Form form, string name) where T : Control =>
            (T)form.Controls.Find(name, true).Single();

        public static void Click(Form form, string buttonName) => Find<Button>(form, buttonName).PerformClick();
    }
}
