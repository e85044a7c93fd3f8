/*
 * Wraps HttpWebRequest for GET and form POST calls, each giving the response body as text. There
 * are blocking, async and callback forms; the callback forms hand the request to DoWithResponse,
 * which waits for the reply off the caller's thread and reports success with the body. Every
 * request uses one shared cache policy. The GET helpers that return text let exceptions through,
 * while those POST helpers return the text internal error instead.
 */
using System.Net;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Rhino;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuQ
{ 
    public class Mres 
    {
        public string res;
        public string data;

        public Mres() 
        {
        }
    }

    /// <summary>
    /// An outcome flag paired with response text, both fixed at construction.
    /// </summary>
    public class Ures
    {
        public readonly bool IsSuccess;
        public readonly string Response;
        public Ures(bool isSuccess, string response)
        {
            IsSuccess = isSuccess;
            Response = response;
        }
    }

    public static class HttpHelper
    {
        /// <summary>
        /// Blocks until the whole body is read. Any failure, including an HTTP error status,
        /// reaches the caller as an exception.
        /// </summary>
        public static string Get(string endpoint)
        {
            HttpWebRequest http = WebRequest.CreateHttp(endpoint);
            http.CachePolicy = POLICY;
            var response = http.GetResponse();
            var res = "";
            using (var stream = response.GetResponseStream())
            {
                if (stream == null) throw new InvalidOperationException();
                using (var reader = new StreamReader(stream))
                {
                    res = reader.ReadToEnd();
                }
            }
            response.Dispose();
            return res;
        }


        /// <summary>
        /// Waits for the response without blocking, but reads the body synchronously once it
        /// arrives; failures propagate through the task.
        /// </summary>
        public static async Task<string> GetAsync(string endpoint)
        {
            HttpWebRequest http = WebRequest.CreateHttp(endpoint);
            http.CachePolicy = POLICY;
            var response =await http.GetResponseAsync();
            var res = "";
            using (var stream = response.GetResponseStream())
            {
                if (stream == null) throw new InvalidOperationException();
                using (var reader = new StreamReader(stream))
                {
                    res = reader.ReadToEnd();
                }
            }
            response.Dispose();
            return res;
        }

        public static string Post(string endpoint, Dictionary<string, string> data)
        {
            // Pairs are joined as key=value with & and sent without escaping, so keys and values
            // must already be in form-encoded shape.
            var datapack = string.Join("&", data.Select(i => i.Key + "=" + i.Value));
            try
            {
                var writeData = Encoding.UTF8.GetBytes(datapack);
                HttpWebRequest http = WebRequest.CreateHttp(endpoint);
                http.CachePolicy = POLICY;
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                using (var requestStream = http.GetRequestStream())
                {
                    requestStream.Write(writeData, 0, writeData.Length);
                }
                var response = http.GetResponse();
                var res = "";
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null) throw new InvalidOperationException();
                    using (var reader = new StreamReader(stream))
                    {
                        res = reader.ReadToEnd();
                    }
                }
                response.Dispose();
                return res;
            }
            catch (Exception)
            {
                // Any failure, from writing the body to an error status, gives this fixed text
                // instead of an exception.
                return "internal error";
            }
        }

        public static async Task<string> PostAsync(string endpoint, Dictionary<string, string> data)
        {
            var datapack = string.Join("&", data.Select(i => i.Key + "=" + i.Value));
            try
            {
                var writeData = Encoding.UTF8.GetBytes(datapack);
                HttpWebRequest http = WebRequest.CreateHttp(endpoint);
                http.CachePolicy = POLICY;
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                // The body is still written synchronously; only waiting for the response is
                // awaited.
                using (var requestStream = http.GetRequestStream())
                {
                    requestStream.Write(writeData, 0, writeData.Length);
                }
                var response = await http.GetResponseAsync();
                var res = "";
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null) throw new InvalidOperationException();
                    using (var reader = new StreamReader(stream))
                    {
                        res = reader.ReadToEnd();
                    }
                }
                response.Dispose();
                return res;
            }
            catch (Exception)
            {
                return "internal error";
            }
        }

        /// <summary>
        /// Starts the request from a thread-pool delegate and reports through responseAction from
        /// the completion callback: true with the response on success, false with the response a
        /// WebException carries, which is null when there was none. The outer callback calls
        /// EndInvoke so the delegate's call is completed.
        /// </summary>
        static void DoWithResponse(HttpWebRequest request, Action<bool, HttpWebResponse> responseAction)
        {
            Action wrapperAction = () =>
            {
                request.BeginGetResponse(new AsyncCallback((iar) =>
                {
                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse)((HttpWebRequest)iar.AsyncState).EndGetResponse(iar);
                        responseAction(true, response);
                    }
                    catch (WebException we)
                    {
                        // An HTTP error status lands here too, so the caller still receives the
                        // error body with the false flag.
                        response = we.Response as HttpWebResponse;
                        responseAction(false, response);
                    }
                    catch (IOException)
                    {
                        // The connection broke while the body was read: no reply, as above.
                        responseAction(false, null);
                    }
                }), request);
            };
            wrapperAction.BeginInvoke(new AsyncCallback((iar) =>
            {
                var action = (Action)iar.AsyncState;
                action.EndInvoke(iar);
            }), wrapperAction);
        }

        /// <summary>
        /// Writes the body on the calling thread, then returns and lets postdone receive the result
        /// later on another thread. Errors before the request goes out call postdone at once with
        /// the exception message.
        /// </summary>
        public static void Post(string endpoint, Dictionary<string, string> data, Action<bool, string> postdone)
        {
            var datapack = string.Join("&", data.Select(i => i.Key + "=" + i.Value));
            try
            {
                var writeData = Encoding.UTF8.GetBytes(datapack);
                HttpWebRequest http = WebRequest.CreateHttp(endpoint);
                http.CachePolicy = POLICY;
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                using (var requestStream = http.GetRequestStream())
                {
                    requestStream.Write(writeData, 0, writeData.Length);
                }

                Action<bool, HttpWebResponse> responseSetter = (s, r) =>
                {
                    // No response at all, from a broken connection or a WebException without a
                    // reply, becomes internal error.
                    if (r == null) { postdone(false, "internal error"); return; }
                    var res = "";
                    using (var stream = r.GetResponseStream())
                    {
                        if (stream == null) throw new InvalidOperationException();
                        using (var reader = new StreamReader(stream))
                        {
                            res = reader.ReadToEnd();
                        }
                    }
                    r.Dispose();
                    // s is false for error statuses, but res still holds their body.
                    postdone(s, res);
                };
                DoWithResponse(http, responseSetter);
            }
            catch (Exception e)
            {
                postdone(false, e.Message);
            }
        }

        /// <summary>
        /// Follows the callback Post's flow, without a body to write.
        /// </summary>
        public static void Get(string endpoint, Action<bool,string> postdone)
        {
            try
            {
                HttpWebRequest http = WebRequest.CreateHttp(endpoint);
                http.CachePolicy = POLICY;

                Action<bool, HttpWebResponse> responseSetter = (s,r) =>
                {
                    if (r == null) { postdone(false, "internal error"); return; }
                    var res = "";
                    using (var stream = r.GetResponseStream())
                    {
                        if (stream == null) throw new InvalidOperationException();
                        using (var reader = new StreamReader(stream))
                        {
                            res = reader.ReadToEnd();
                        }
                    }
                    r.Dispose();
                    postdone(s, res);
                };
                DoWithResponse(http, responseSetter);
            }
            catch (Exception e)
            {
                postdone(false, e.Message);
            }
        }

        /// <summary>
        /// Revalidate lets a cached copy be used only after the server confirms it is current;
        /// shared by every request in this class.
        /// </summary>
        private static readonly System.Net.Cache.RequestCachePolicy POLICY = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Revalidate);

    }
}
