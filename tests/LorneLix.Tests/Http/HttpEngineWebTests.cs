/*
 * Runs HttpEngine against a LoopbackServer. A generated-style SOAP client is used to call a web
 * service, and a second test downloads files and reads headers. The web-service test goes through
 * the CredentialsRequired event on a proxy 407. The event handlers show the credentials dialog
 * through DialogDriver.Run, which fills it in or cancels it from inside the modal loop. The test
 * also counts requests to show how often the engine retries. Settings and the default proxy are
 * restored by HttpEngineTestBase after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml.Linq;
using LorneLix.Net.Http;
using Xunit;
using static LorneLix.Tests.Http.DialogDriver;

namespace LorneLix.Tests.Http
{
    /// <summary>
    /// A SOAP client in the generated style, for a one-method echo service.
    /// </summary>
    [WebServiceBinding(Name = "EchoSoap", Namespace = "http://tempuri.org/")]
    public class EchoService : SoapHttpClientProtocol
    {
        /// <summary>
        /// A document/literal wrapped binding: the request wraps the text parameter in an Echo
        /// element in the tempuri namespace, and AnswerEcho reads that element.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/Echo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Echo(string text)
        {
            // Invoke returns the method's out values with the return value first, so element 0 is
            // the echoed string.
            return (string)Invoke("Echo", new object[] { text })[0];
        }
    }

    [Collection("HttpEngine")]
    public class HttpEngineWebTests : HttpEngineTestBase
    {
        /// <summary>
        /// Reads the text element from the SOAP request and sends it back in upper case, so an
        /// answer such as "HELLO" shows that the server really handled the call.
        /// </summary>
        private static void AnswerEcho(HttpListenerContext context)
        {
            XNamespace tempuri = "http://tempuri.org/";
            var text = XDocument.Load(context.Request.InputStream).Descendants(tempuri + "text").Single().Value;
            var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<EchoResponse xmlns=\"http://tempuri.org/\"><EchoResult>" + text.ToUpperInvariant() + "</EchoResult></EchoResponse></soap:Body></soap:Envelope>";
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void CallWebServiceInvokesTheSoapMethodAndAsksForProxyCredentialsOn407()
        {
            // System settings give a proxy object (loopback goes direct) for the engine to hand credentials to.
            Apply(new lornelix.Net.Http.HttpEngineSettings());
            // The number of requests still to be refused with 407; the handler counts it down once
            // per request.
            var answer407 = 0;
            using (var server = new LoopbackServer(c =>
                   {
                       // The post-decrement means that a value of 1 refuses the next request once
                       // and lets the one after it through.
                       if (answer407-- > 0)
                       {
                           c.Response.StatusCode = 407;
                           return;
                       }
                       AnswerEcho(c);
                   }))
            {
                var service = new EchoService { Url = server.Url };
                // This first call has no pending 407, so it goes straight through.
                Assert.Equal("HELLO", HttpEngine.CallWebService(service, "Echo", new object[] { "hello" }));
                // CallWebService gives the service client the engine's timeout.
                Assert.Equal(HttpEngine.Settings.Timeout, service.Timeout);

                // The 407 raises CredentialsRequired; the program's handler shows the credentials dialog.
                var asked = new List<CredentialsRequiredEventArgs>();
                // Runs the credentials dialog as a nested modal call, with DialogDriver typing a
                // user name and password and clicking OK.
                EventHandler<CredentialsRequiredEventArgs> dialogHandler = (s, e) =>
                {
                    asked.Add(e);
                    // Run needs a result type, so the handler returns a dummy 0.
                    Run("CredentialsDialog", () => { HttpEngine.HandleCredentialsRequiredEvent(e, null); return 0; },
                        form =>
                        {
                            Find<TextBox>(form, "userName_TextBox").Text = "proxyuser";
                            Find<TextBox>(form, "password_TextBox").Text = "secret";
                            Click(form, "ok_Button");
                        });
                };
                HttpEngine.CredentialsRequired += dialogHandler;
                try
                {
                    // One 407 and then a normal answer: the engine has to raise the event, use the
                    // new credentials and succeed on the retry.
                    answer407 = 1;
                    Assert.Equal("AGAIN", HttpEngine.CallWebService(service, "Echo", new object[] { "again" }));
                    var raised = Assert.Single(asked);
                    Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, ((HttpWebResponse)raised.Exception.Response).StatusCode);
                    Assert.Equal("proxyuser", raised.NewCredentials.UserName);
                    // The credentials from the dialog are put on the default web proxy itself.
                    Assert.Same(raised.NewCredentials, WebRequest.DefaultWebProxy.Credentials);

                    // Cancelling the dialog gives no credentials, and the 407 is thrown.
                    answer407 = 1;
                    asked.Clear();
                    // The OK handler is removed first, so only the cancelling handler answers the
                    // next 407.
                    HttpEngine.CredentialsRequired -= dialogHandler;
                    dialogHandler = (s, e) =>
                    {
                        asked.Add(e);
                        Run("CredentialsDialog", () => { HttpEngine.HandleCredentialsRequiredEvent(e, null); return 0; },
                            form => Click(form, "cancel_Button"));
                    };
                    HttpEngine.CredentialsRequired += dialogHandler;
                    // With no credentials given, the 407 reaches the caller as a WebException that
                    // still carries the proxy response.
                    var refused = Assert.Throws<WebException>(() => HttpEngine.CallWebService(service, "Echo", new object[] { "x" }));
                    Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, ((HttpWebResponse)refused.Response).StatusCode);
                    // After a cancel the event is raised only once.
                    Assert.Single(asked);
                }
                finally
                {
                    HttpEngine.CredentialsRequired -= dialogHandler;
                }

                // Credentials that keep failing are tried three times, then the 407 is thrown.
                EventHandler<CredentialsRequiredEventArgs> giver = (s, e) => e.NewCredentials = new NetworkCredential("u", "p");
                HttpEngine.CredentialsRequired += giver;
                try
                {
                    // 100 is more than the engine ever sends, so every request in this call gets a
                    // 407.
                    answer407 = 100;
                    var before = server.Requests;
                    Assert.Throws<WebException>(() => HttpEngine.CallWebService(service, "Echo", new object[] { "x" }));
                    // Four requests: the first attempt plus three retries with the given
                    // credentials.
                    Assert.Equal(4, server.Requests - before);
                }
                finally
                {
                    HttpEngine.CredentialsRequired -= giver;
                }
            }
        }

        [Fact]
        public void GetUriDownloadsToAFileOrStreamWithProgressAndHeadersAreRead()
        {
            Apply(NoProxy());
            // 3000 bytes, large enough for several progress reports; the cast wraps the values
            // through 0 to 255.
            var content = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            var modified = new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc);
            string user = null;
            // Routes by path: /missing answers 404, /secure asks for Basic credentials until they
            // are sent, and every other path serves the content.
            using (var server = new LoopbackServer(c =>
                   {
                       if (c.Request.Url.AbsolutePath == "/missing")
                       {
                           c.Response.StatusCode = 404;
                           return;
                       }
                       if (c.Request.Url.AbsolutePath == "/secure")
                       {
                           var auth = c.Request.Headers["Authorization"];
                           if (auth == null)
                           {
                               c.Response.StatusCode = 401;
                               c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"files\"");
                               return;
                           }
                           // Decodes the Basic header so the test can check which credentials
                           // reached the server.
                           user = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring("Basic ".Length)));
                       }
                       c.Response.AddHeader("Last-Modified", modified.ToString("r"));
                       c.Response.AddHeader("X-Data-Version", "7");
                       c.Response.ContentLength64 = content.Length;
                       // Only GET gets a body; other methods, such as HEAD, get the headers and
                       // length alone.
                       if (c.Request.HttpMethod == "GET")
                       {
                           c.Response.OutputStream.Write(content, 0, content.Length);
                       }
                   }))
            {
                // A unique temp file name, deleted in the finally block.
                var file = Path.Combine(Path.GetTempPath(), "HttpTests" + Guid.NewGuid().ToString("N") + ".dat");
                var progress = new List<HttpProgressEventArgs>();
                try
                {
                    HttpEngine.GetUri(new Uri(server.Url + "data.dat"), file, e => progress.Add(e));
                    Assert.Equal(content, File.ReadAllBytes(file));
                }
                finally
                {
                    File.Delete(file);
                }
                // Progress is reported at least three times, each report carries the full size,
                // and the last report shows every byte transferred.
                Assert.True(progress.Count >= 3);
                Assert.All(progress, e => Assert.Equal(content.Length, e.TotalBytesToTransfer));
                Assert.Equal(content.Length, progress.Last().BytesTransferred);

                // The downloader's form: into a stream, with the host's credentials.
                using (var stream = new MemoryStream())
                {
                    // /secure first answers 401, so the download only succeeds if the engine sends
                    // the given credentials after the challenge.
                    HttpEngine.GetUri(new Uri(server.Url + "secure"), stream, new NetworkCredential("hostuser", "hostpass"));
                    Assert.Equal(content, stream.ToArray());
                    Assert.Equal("hostuser:hostpass", user);

                    // A 404 is thrown as a WebException that keeps the response, so the caller can
                    // read the status.
                    var missing = Assert.Throws<WebException>(() => HttpEngine.GetUri(new Uri(server.Url + "missing"), stream, null));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                }

                // A header that is missing reads as null rather than throwing.
                Assert.Equal("7", HttpEngine.GetHeader(new Uri(server.Url + "data.dat"), "X-Data-Version"));
                Assert.Null(HttpEngine.GetHeader(new Uri(server.Url + "data.dat"), "X-Absent"));
                // The returned date is turned back to UTC before it is compared with the
                // Last-Modified value that was sent.
                Assert.Equal(modified, HttpEngine.GetLastModifiedDate(new Uri(server.Url + "data.dat")).Value.ToUniversalTime());
            }
        }
    }
}
