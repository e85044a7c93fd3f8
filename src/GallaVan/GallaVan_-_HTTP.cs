/*
 * Network helpers: a minimal flat JSON reader and writer, blocking, awaitable and callback forms
 * of HTTP GET and form POST, and a cached hardware address. JsonParser holds string-to-string
 * pairs and can turn a reply carrying res and data keys into a Response. Every HttpHelper method
 * sets the same revalidating cache policy. The callback forms hand the body to a delegate on a
 * thread-pool thread instead of returning it. MacAdaptor reads the address once and keeps it for
 * the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Grasshopper.Kernel.Expressions;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace GallaVan
{
    public class Response
    {
        public string res;
        public string data;
    }

    public class JsonParser : Dictionary<string, string>
    {
        public JsonParser(Dictionary<string, string> d)
            : base(d)
        {
        }

        public override string ToString()
        {
            // Writes one flat object with every key and value wrapped in quotes as given, e.g.
            // {"res":"ok"}.
            return "{" +
                   string.Join(",", this.Select(i => '"' + i.Key + "\":\"" + i.Value + '"'))
                   + "}";
        }

        public JsonParser(string a)
        {
            Regex arrayReg = new Regex("(?<=\\[).+(?=\\])");
            Regex dictReg = new Regex("(?<=\\{).+(?=\\})");
            Regex cleanerReg = new Regex(@"^\s*[\""\']?|[\""\']\s*$");
            Regex objectReg = new Regex(@"(?:\{.+\})");
            // The greedy match keeps everything between the first { and the last }; with no braces
            // the result is empty, the single empty piece has no colon, and indexing b[1] throws.
            a = dictReg.Match(a).Value;
            foreach (string ss in a.Split(','))
            {
                // Each piece is split on ':' and stripped of surrounding spaces and one quote at
                // each end. Example: {"res":"ok","data":"x"} yields res to ok and data to x. A
                // comma inside a value splits it, only the first two colon parts are kept, and a
                // repeated key makes Add throw.
                var b = ss.Trim().Split(':').Select(i => cleanerReg.Replace(i, "")).ToArray();
                Add(b[0], b[1]);
            }
        }

        public Response toResponse()
        {
            Response resp = new Response();
            // A missing res or data key throws inside the indexer and is turned into a null
            // result.
            try
            {
                resp.res = this["res"];
                resp.data = this["data"];
                return resp;
            }
            catch
            {
                return null;
            }
        }
    }

    public static class HttpHelper
    {
        /// <summary>
        /// Revalidate uses a cached copy only when it matches the server's version; otherwise the
        /// resource is downloaded again.
        /// </summary>
        private static readonly RequestCachePolicy POLICY = new RequestCachePolicy(RequestCacheLevel.Revalidate);

        
        /// <summary>
        /// Blocking GET that returns the whole body; network and HTTP errors reach the caller as
        /// exceptions, unlike the POST helpers.
        /// </summary>
        public static string Get(string endpoint)
        {
            HttpWebRequest httpWebRequest = WebRequest.CreateHttp(endpoint);
            httpWebRequest.CachePolicy = POLICY;
            WebResponse httpWebResponse = httpWebRequest.GetResponse();
            string result = "";
            Stream stream = httpWebResponse.GetResponseStream();
            if (stream == null) throw new InvalidOperationException();
            using (var streamReader = new StreamReader(stream))
            {
                result = streamReader.ReadToEnd();
            }

            httpWebResponse.Dispose();
            return result;
        }

        /// <summary>
        /// Same as Get, but it awaits the response headers; the body itself is still read
        /// synchronously.
        /// </summary>
        public static async Task<string> GetAsync(string endpoint)
        {
            HttpWebRequest httpWebRequest = WebRequest.CreateHttp(endpoint);
            httpWebRequest.CachePolicy = POLICY;
            WebResponse httpWebResponse = await httpWebRequest.GetResponseAsync();
            string result = "";
            Stream stream = httpWebResponse.GetResponseStream();
            if (stream == null) throw new InvalidOperationException();
            using (var streamReader = new StreamReader(stream))
            {
                result = streamReader.ReadToEnd();
            }

            httpWebResponse.Dispose();
            return result;
        }

        public static string Post(string endpoint, Dictionary<string, string> data)
        {
            // Pairs are joined as key=value with & and no URL encoding, e.g. {a:1, b:2} becomes
            // a=1&b=2, so callers pass already-encoded values. This runs before the try, so a null
            // dictionary throws to the caller.
            var dataString = string.Join("&",
                data.Select(i => i.Key + "=" + i.Value)
            );
            string result = null;
            try
            {
                var dataBytes = Encoding.UTF8.GetBytes(dataString);
                var httpWebRequest = WebRequest.CreateHttp(endpoint);
                httpWebRequest.CachePolicy = POLICY;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream str = httpWebRequest.GetRequestStream())
                {
                    str.Write(dataBytes, 0, dataBytes.Length);
                }
                var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();
                result = "";
                Stream stream = httpWebResponse.GetResponseStream();
                if (stream == null) throw new InvalidOperationException();
                using (var streamReader = new StreamReader(stream))
                {
                    result = streamReader.ReadToEnd();
                }

                httpWebResponse.Dispose();
            }
            catch (Exception)
            {
                // Any failure, including an HTTP error status that GetResponse raises as a
                // WebException, is reported as this fixed text instead of an exception.
                result = "internal error";
            }

            return result;
        }

        /// <summary>
        /// Awaitable form of Post with the same body format and the same "internal error" result on
        /// failure; writing the request body still blocks.
        /// </summary>
        public static async Task<string> PostAsync(string endpoint, Dictionary<string, string> data)
        {
            var dataString = string.Join("&",
                data.Select(i => i.Key + "=" + i.Value)
            );
            string result = null;
            try
            {
                var dataBytes = Encoding.UTF8.GetBytes(dataString);
                var httpWebRequest = WebRequest.CreateHttp(endpoint);
                httpWebRequest.CachePolicy = POLICY;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream str = httpWebRequest.GetRequestStream())
                {
                    str.Write(dataBytes, 0, dataBytes.Length);
                }
                var httpWebResponse = await httpWebRequest.GetResponseAsync();
                result = "";
                Stream stream = httpWebResponse.GetResponseStream();
                if (stream == null) throw new InvalidOperationException();
                using (var streamReader = new StreamReader(stream))
                {
                    result = streamReader.ReadToEnd();
                }

                httpWebResponse.Dispose();
            }
            catch (Exception)
            {
                result = "internal error";
            }

            return result;
        }

        /// <summary>
        /// Runs the request off the caller's thread: the wrapper delegate is queued with
        /// BeginInvoke and starts BeginGetResponse, and the completion callback hands the response
        /// to responseAction.
        /// </summary>
        private static void DoWithResponse(HttpWebRequest request, Action<HttpWebResponse> responseAction)
        {
            Action wrapperAction = () =>
            {
                request.BeginGetResponse(new AsyncCallback((iar) =>
                {
                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse) ((HttpWebRequest) iar.AsyncState).EndGetResponse(iar);
                    }
                    catch (WebException ex)
                    {
                        // An HTTP error status still carries a response, which is passed on; a
                        // failure with no response passes null, which both callbacks check for.
                        response = ex.Response as HttpWebResponse;
                    }
                    responseAction(response);
                }), request);
            };
            // EndInvoke pairs with BeginInvoke to complete the queued wrapper call.
            wrapperAction.BeginInvoke(new AsyncCallback((iar) =>
            {
                var action = (Action) iar.AsyncState;
                action.EndInvoke(iar);
            }), wrapperAction);
        }

        /// <summary>
        /// Callback POST: the body is written synchronously on the calling thread, then the
        /// response is awaited in the background and postdone receives the body text.
        /// </summary>
        public static void Post(string endpoint, Dictionary<string, string> data, Action<string> postdone)
        {
            var dataString = string.Join("&",
                data.Select(i => i.Key + "=" + i.Value)
            );
            // Failures before the request is handed off are swallowed, and in that case postdone
            // is never called.
            try
            {
                string result;
                var dataBytes = Encoding.UTF8.GetBytes(dataString);
                var httpWebRequest = WebRequest.CreateHttp(endpoint);
                httpWebRequest.CachePolicy = POLICY;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream str = httpWebRequest.GetRequestStream())
                {
                    str.Write(dataBytes, 0, dataBytes.Length);
                }
           
                var action = (new Action<HttpWebResponse>((r) =>
                {
                    // No HTTP response arrived: reported with the text the sync Post gives.
                    if (r == null) { postdone.Invoke("internal error"); return; }
                    Stream stream = r.GetResponseStream();
                    if (stream == null) throw new InvalidOperationException();
                    using (var streamReader = new StreamReader(stream))
                    {
                        result = streamReader.ReadToEnd();
                    }

                    r.Dispose();
                    // Runs on the thread that completes the request, not the caller's, so any UI
                    // work in postdone has to be marshalled by the caller.
                    postdone.Invoke(result);
                }));
                HttpHelper.DoWithResponse(httpWebRequest, action);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Callback GET with the same threading and error reporting as the callback Post.
        /// </summary>
        public static void Get(string endpoint, Action<string> postdone)
        {
            try
            {
                string result;
                HttpWebRequest httpWebRequest = WebRequest.CreateHttp(endpoint);
                httpWebRequest.CachePolicy = POLICY;
                var action = (new Action<HttpWebResponse>((r) =>
                {
                    if (r == null) { postdone.Invoke("internal error"); return; }
                    Stream stream = r.GetResponseStream();
                    if (stream == null) throw new InvalidOperationException();
                    using (var streamReader = new StreamReader(stream))
                    {
                        result = streamReader.ReadToEnd();
                    }

                    r.Dispose();
                    postdone.Invoke(result);
                }));
                HttpHelper.DoWithResponse(httpWebRequest, action);
            }
            catch (Exception)
            {
            }
        }
    }

    internal class MacAdaptor
    {
        private static string MAC()
        {
            // Uses the first interface the system lists, whatever its kind, and formats its
            // address as uppercase hex without separators; with no interfaces, the indexing
            // throws.
            NetworkInterface x = NetworkInterface.GetAllNetworkInterfaces()[0];
            return x.GetPhysicalAddress().ToString();
        }

        private MacAdaptor()
        {
            Value = MAC();
        }

        public string Value { get; }

        private static MacAdaptor _instance;
        /// <summary>
        /// Created on first access and then reused, so the address is read once per process.
        /// </summary>
        public static MacAdaptor Instance => _instance ?? (_instance = new MacAdaptor());
    }
}
