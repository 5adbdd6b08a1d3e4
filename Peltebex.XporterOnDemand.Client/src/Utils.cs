/*
 * Static helpers for a client of an STS token service: JSON HTTP requests, token and presence
 * calls, keyed hashing, password-based encryption of JSON objects, gzip, and mapping of DataTable
 * rows to objects. Most async request helpers end in HttpSendJsonAsync, which builds a Flurl
 * request with an Accept header, an Authorization header built from the auth string, sanitised
 * extra headers and a one-hour timeout. It returns both the raw HttpStringResult and the body
 * deserialised to T. The synchronous [Obsolete] paths use HttpWebRequest in postbytes and
 * getString, which apply the shared static Proxy. EnableTraceOut is static state that every
 * request helper reads to log timings. EncryptObject serialises, gzips and then encrypts, and
 * DecryptObject undoes those steps in reverse order.
 */
using Flurl.Http;
using Peltebex.XporterOnDemand.Client.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Peltebex.XporterOnDemand.Client
{
    public class Utils
    {
        /// <summary>
        /// Raw outcome of a request from HttpSendJsonAsync: body text, numeric status, the status
        /// enum name rather than the server's reason phrase, and the response headers with multiple
        /// values joined by commas. Content headers such as Content-Type are not in the list,
        /// because only response.Headers is read.
        /// </summary>
        public class HttpStringResult
        {
            public string StringResult { get; set; }
            public int StatusCode { get; set; }
            public string StatusDescription { get; set; }
            public List<Header> Headers { get; set; }
        }

        /// <summary>
        /// When true, each request helper writes its elapsed time to Trace, including for requests
        /// that throw, since the write sits in a finally block.
        /// </summary>
        public static bool EnableTraceOut { get; set; }
        /// <summary>
        /// Read by GetHttpClient and the HttpWebRequest helpers; setting UseFiddler replaces it.
        /// </summary>
        public static IWebProxy Proxy { get; set; }

        /// <summary>
        /// Reads true only when Proxy is a WebProxy whose Address equals Constants.FiddlerUrl; any
        /// other IWebProxy reads as false. Setting false clears Proxy entirely, even if it held
        /// some other proxy.
        /// </summary>
        public static bool UseFiddler
        {
            get
            {
                if (Proxy != null)
                {
                    WebProxy wp = Proxy as WebProxy;
                    if (wp != null)
                    {
                        return wp.Address == Constants.FiddlerUrl;
                    }
                }
                return false;
            }
            set
            {
                if (value)
                {
                    // The false argument is bypassOnLocal, so local addresses also go through this
                    // proxy.
                    Proxy = new WebProxy(Constants.FiddlerUrl, false);
                }
                else
                {
                    Proxy = null;
                }
            }
        }

        /// <summary>
        /// Returns a new HttpClient on each call, and the caller owns it; with Proxy set, the
        /// handler is told to use it.
        /// </summary>
        [Obsolete]
        public static HttpClient GetHttpClient()
        {
            if (Proxy == null)
            {
                return new HttpClient();
            }
            else
            {
                return new HttpClient(new HttpClientHandler { UseProxy = true, Proxy = Proxy });
            }
        }

        /// <summary>
        /// Synchronous GET through getString. A null or empty body yields default(T), and for T =
        /// string the body is returned unparsed. A non-success status surfaces as the WebException
        /// from HttpWebRequest.GetResponse, not as a value.
        /// </summary>
        [Obsolete]
        public static T HttpGetJson<T>(string url, string auth = null)
        {
            var json = getString(url, null, auth);
            if (!string.IsNullOrEmpty(json))
            {
                if (typeof(T) == typeof(string))
                {
                    return (T)((object)json);
                }

                return JsonConvert.DeserializeObject<T>(json);
            }
            return default(T);
        }

        /// <summary>
        /// Success is enforced by default here, so a non-2xx response throws
        /// XodClientUtilsException carrying the HttpStringResult; only the deserialised body
        /// (Item2) is returned.
        /// </summary>
        public static async Task<T> HttpGetJsonAsync<T>(string url, string auth = null, bool EnsureSuccessStatusCode = true)
        {
            return (await HttpSendJsonAsync<T>(HttpMethod.Get, url, null, auth, null, EnsureSuccessStatusCode)).Item2;
        }

        /// <summary>
        /// Returns the raw HttpStringResult instead of a typed body. EnsureSuccessStatusCode
        /// defaults to false here, so callers inspect StatusCode themselves.
        /// </summary>
        public static async Task<HttpStringResult> HttpStringResultAsync(HttpMethod method, string url,
    string auth = null, NameValueCollection additionalheaders = null, HttpContent postcontent = null,
    NameValueCollection postcontentAsNVC = null, bool EnsureSuccessStatusCode = false)
        {
            // The form collection is used only when no HttpContent was given, and only for POST or
            // PUT; for any other method it is ignored and the request goes without a body.
            if (postcontent == null && postcontentAsNVC != null)
            {
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    postcontent = EncodedContent(postcontentAsNVC);
                }
            }

            // T = string makes HttpSendJsonAsync skip JSON parsing, so any body text, JSON or not,
            // comes back in StringResult.
            var ret = await HttpSendJsonAsync<string>(method, url, postcontent, auth, additionalheaders, EnsureSuccessStatusCode);
            return ret.Item1;
        }

        /// <summary>
        /// Keys are sorted and inserted as they are, while values are percent-escaped with
        /// Uri.EscapeDataString and nulls become empty. Example: {b = "x y", a = null} gives
        /// "a=&amp;b=x%20y". A null collection yields the empty string, which BuildUrl treats as no
        /// query.
        /// </summary>
        public static string ToQueryString(NameValueCollection nvc)
        {
            if (nvc == null)
            {
                return "";
            }
            return string.Join("&", nvc.AllKeys.OrderBy(a => a).Select(a => a + "=" + Uri.EscapeDataString(nvc[a] ?? "")));
        }

        public static string BuildUrl(string baseUrl, NameValueCollection nvc)
        {
            var query = ToQueryString(nvc);
            if (string.IsNullOrEmpty(query))
            {
                return baseUrl;
            }
            // A base URL that already has a query gets the new pairs appended after &: "p?x=1"
            // with {a=1} gives "p?x=1&a=1".
            if (baseUrl.Contains("?"))
            {
                return baseUrl + "&" + query;
            }
            return baseUrl + "?" + query;
        }

        /// <summary>
        /// Null-valued properties are left out of the JSON; the content is UTF-8 with the JSON
        /// media type from Constants.
        /// </summary>
        public static HttpContent ToJsonHttpContent(object value)
        {
            var jsonSerSettings = new JsonSerializerSettings();
            jsonSerSettings.NullValueHandling = NullValueHandling.Ignore;
            var json = JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.None, jsonSerSettings);
            return new StringContent(json, Encoding.UTF8, Constants.JsonMediaType);
        }

        /// <summary>
        /// Returns the raw result and the typed body together so each caller can pick one. Failures
        /// leave as XodClientUtilsException in three forms: a non-success status when
        /// EnsureSuccessStatusCode is set, with the result attached; a JsonReaderException while
        /// parsing, also with the result attached; or any other failure, such as a network error or
        /// timeout, wrapped with only the method and URL.
        /// </summary>
        private static async Task<Tuple<HttpStringResult, T>> HttpSendJsonAsync<T>(HttpMethod method, string url, HttpContent content,
            string auth, NameValueCollection additionalheaders, bool EnsureSuccessStatusCode = false)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                // Every status comes back, so the status handling below decides what is an error.
                var r = url.WithHeader("Accept", Constants.JsonMediaType).AllowAnyHttpStatus();
                // An auth string with exactly one space is read as "scheme parameter", so "Bearer
                // abc" gives scheme Bearer and parameter abc. Anything else, such as "abc" or "a b
                // c", is sent whole as the parameter under the Constants.Idaas scheme.
                // authorisationHeader, used by the synchronous helpers, passes through any string
                // that contains a space unchanged, so "a b c" is sent differently on the two
                // paths.
                if (auth != null)
                {
                    var authParts = auth.Split(new char[] { ' ' });
                    if (authParts.Length == 2)
                    {
                        var parts = new AuthenticationHeaderValue(authParts[0], authParts[1]).ToString();
                        r = r.WithHeader("Authorization", parts);
                    }
                    else
                    {
                        var parts = new AuthenticationHeaderValue(Constants.Idaas, auth).ToString();
                        r = r.WithHeader("Authorization", parts);
                    }
                }

                // Extra header values first pass through headerSafeString, so CR, LF, tab,
                // semicolons and colons are rewritten before they reach the request.
                if (additionalheaders != null)
                {
                    foreach (var s in additionalheaders.AllKeys)
                    {
                        r = r.WithHeader(s, headerSafeString(additionalheaders[s]));
                    }
                }

                // A request may run for up to an hour; a timeout then surfaces through the
                // catch-all as the wrapped "Failed to ..." exception.
                r = r.WithTimeout(TimeSpan.FromHours(1));

                try
                {
                    // ResponseContentRead buffers the whole body before the call returns, so the
                    // following ReadAsStringAsync reads from memory.
                    HttpResponseMessage response = await r.SendAsync(method, content, CancellationToken.None, HttpCompletionOption.ResponseContentRead);

                    HttpStringResult res = new HttpStringResult { StringResult = (await response.Content.ReadAsStringAsync()) };
                    res.StatusCode = (int)response.StatusCode;
                    // StatusDescription is the HttpStatusCode enum name, so 404 gives "NotFound";
                    // codes without a name give the number as text.
                    res.StatusDescription = response.StatusCode.ToString();

                    res.Headers = response.Headers.Select(s => new Client.Models.Header { Key = s.Key, Value = string.Join(",", s.Value) }).ToList();

                    try
                    {
                        T obj;
                        // Parsing happens before the status check. With EnsureSuccessStatusCode
                        // set, a non-JSON error body therefore raises the deserialise exception
                        // instead of the status exception; for T = string there is no parse and
                        // the status check is always reached.
                        if (typeof(T) == typeof(string))
                        {
                            obj = (T)((object)res.StringResult);
                        }
                        else
                        {
                            obj = JsonConvert.DeserializeObject<T>(res.StringResult);
                        }

                        if (EnsureSuccessStatusCode && !response.IsSuccessStatusCode)
                        {
                            throw new XodClientUtilsException(string.Format("Response status code does not indicate success: {0} ({1}).",
                                response.StatusCode, response.ReasonPhrase),
                                null, res);
                        }

                        return Tuple.Create(res, obj);
                    }
                    catch (XodClientUtilsException)
                    {
                        throw;
                    }
                    catch (JsonReaderException jre)
                    {
                        throw new XodClientUtilsException(string.Format("Unable to deserialise response, ContentType: {0}", response.Content.Headers.ContentType),
                    jre,
                    res);
                    }
                }
                catch (XodClientUtilsException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new XodClientUtilsException(string.Format("Failed to {0} JSON to {1}", method, url), ex);
                }
            }
            finally
            {
                // The timing covers header setup, the request and parsing, and is logged whether
                // the call succeeded or threw.
                sw.Stop();
                if (EnableTraceOut)
                {
                    Trace.TraceInformation(string.Format("{0}:{1} took {2}ms", method, url, sw.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Success is not enforced here, so an error response body is still deserialised into T; a
        /// body that is not valid JSON throws the deserialise exception.
        /// </summary>
        public static async Task<T> HttpPostJsonAsync<T>(string url, HttpContent content,
            string auth = null, NameValueCollection additionalheaders = null)
        {
            return (await HttpSendJsonAsync<T>(HttpMethod.Post, url, content, auth, additionalheaders)).Item2;
        }

        /// <summary>
        /// Form-encodes the collection through EncodedContent, which drops pairs whose value is
        /// null.
        /// </summary>
        public static Task<T> HttpPostJsonAsync<T>(string url, NameValueCollection content,
    string auth = null, NameValueCollection additionalheaders = null)
        {
            return HttpPostJsonAsync<T>(url, EncodedContent(content), auth, additionalheaders);
        }

        /// <summary>
        /// HMAC-SHA256 of message under key, returned as the raw 32-byte digest.
        /// </summary>
        static private byte[] HashHMAC(byte[] key, byte[] message)
        {
            var hash = new HMACSHA256(key);
            return hash.ComputeHash(message);
        }

        /// <summary>
        /// Keyed hash with the algorithm named by hashAlg. Key and message are UTF-8 encoded, and
        /// the digest is returned as Base64.
        /// </summary>
        public static string Hash(string key, string message, string hashAlg = Constants.DefaultHashAlgName)
        {
            var hash = HMAC.Create(hashAlg);
            hash.Key = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(message)));
        }

        /// <summary>
        /// Same as the string overload but over raw bytes; only the key is UTF-8 encoded.
        /// </summary>
        public static string Hash(string key, byte[] bytes, string hashAlg = Constants.DefaultHashAlgName)
        {
            var hash = HMAC.Create(hashAlg);
            hash.Key = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(hash.ComputeHash(bytes));
        }

        /// <summary>
        /// Lowercase hex MD5 digest of 32 characters; the string is turned into bytes with
        /// Encoding.Default, not UTF-8.
        /// </summary>
        public static string MD5(string str)
        {
            byte[] encryptedBytes;
            using (var md5Hasher = new MD5CryptoServiceProvider())
            {
                encryptedBytes = md5Hasher.ComputeHash(Encoding.Default.GetBytes(str));
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < encryptedBytes.Length; i++)
            {
                // "x2" already gives two lowercase digits per byte, so the 16 digest bytes become
                // 32 characters.
                sb.Append(encryptedBytes[i].ToString("x2").ToLower());
            }
            return sb.ToString();

        }

        /// <summary>
        /// Same hex formatting as the string overload, over the bytes as given.
        /// </summary>
        public static string MD5(byte[] bytes)
        {
            byte[] encryptedBytes;
            using (var md5Hasher = new MD5CryptoServiceProvider())
            {
                encryptedBytes = md5Hasher.ComputeHash(bytes);
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < encryptedBytes.Length; i++)
            {
                sb.Append(encryptedBytes[i].ToString("x2").ToLower());
            }
            return sb.ToString();

        }

        /// <summary>
        /// The HMAC input is not the raw text. json, datetime and applicationSecret are
        /// concatenated, UTF-8 encoded and Base64 encoded, and the ASCII bytes of that Base64
        /// string are hashed with HMAC-SHA256 under the UTF-8 secret. The result is uppercase hex
        /// with BitConverter's dashes removed, 64 characters.
        /// </summary>
        public static string GenerateHash(string json, string datetime, string applicationSecret)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(applicationSecret)))
            {
                string data = Convert.ToBase64String(Encoding.UTF8.GetBytes(json + datetime + applicationSecret));
                byte[] dataAsBytes = Encoding.ASCII.GetBytes(data);
                return BitConverter.ToString(hmac.ComputeHash(dataAsBytes)).Replace("-", "");
            }
        }

        /// <summary>
        /// Sends the credentials as a form POST to the GetToken path under the STS base. It adds no
        /// Authorization header and does not enforce success, so an error body is still parsed into
        /// STSTokenResponse.
        /// </summary>
        public static async Task<STSTokenResponse> GetTokenAsync(
            string sts, string thirdpartyid,
            string estab = null, string relyingParty = null,
            string uid = null, string pwd = null,
            string encryptionkey = null, string deviceid = null)
        {
            var form = GetTokenForm(thirdpartyid, estab: estab, relyingParty: relyingParty, uid: uid, pwd: pwd,
                encryptionkey: encryptionkey, deviceid: deviceid);

            return await HttpPostJsonAsync<STSTokenResponse>(STSurl(sts, "idaas/sts/STS/GetToken"), form);
        }

        /// <summary>
        /// Synchronous variant that posts the same fields as a JSON TokenRequestModel instead of a
        /// form, through PostJson&lt;K&gt;, which leaves null fields out.
        /// </summary>
        [Obsolete]
        public static STSTokenResponse GetToken(
            string sts, string thirdpartyid,
            string estab = null, string relyingParty = null,
            string uid = null, string pwd = null,
            string encryptionkey = null, string deviceid = null)
        {
            var tokenRequest = GetTokenRequest(thirdpartyid,
                estab: estab, relyingParty: relyingParty,
                uid: uid, pwd: pwd,
                encryptionkey: encryptionkey, deviceid: deviceid);

            return PostJson<STSTokenResponse>(STSurl(sts, "idaas/sts/STS/GetToken"), tokenRequest);
        }

        /// <summary>
        /// Each non-null argument is trimmed and copied. A null argument leaves its property unset,
        /// and PostJson&lt;K&gt; then leaves it out of the JSON.
        /// </summary>
        public static TokenRequestModel GetTokenRequest(string thirdpartyid,
            string estab, string relyingParty,
            string uid, string pwd,
            string encryptionkey, string deviceid)
        {
            var tokenRequest = new TokenRequestModel();
            if (estab != null)
            {
                tokenRequest.estab = estab.Trim();
            }
            if (relyingParty != null)
            {
                tokenRequest.relyingParty = relyingParty.Trim();
            }
            if (uid != null)
            {
                tokenRequest.username = uid.Trim();
            }
            if (pwd != null)
            {
                tokenRequest.password = pwd.Trim();
            }
            if (thirdpartyid != null)
            {
                tokenRequest.thirdpartyid = thirdpartyid.Trim();
            }
            if (encryptionkey != null)
            {
                tokenRequest.encryptionkey = encryptionkey.Trim();
            }
            if (deviceid != null)
            {
                tokenRequest.deviceid = deviceid.Trim();
            }

            return tokenRequest;
        }

        /// <summary>
        /// Builds the same fields as GetTokenRequest as form pairs, trimming values and leaving out
        /// null arguments; uid and pwd are sent as username and password.
        /// </summary>
        public static FormUrlEncodedContent GetTokenForm(string thirdpartyid,
            string estab, string relyingParty,
            string uid, string pwd,
            string encryptionkey, string deviceid)
        {
            var formParams = new List<KeyValuePair<string, string>>();
            if (estab != null)
            {
                formParams.Add(new KeyValuePair<string, string>("estab", estab.Trim()));
            }
            if (relyingParty != null)
            {
                formParams.Add(new KeyValuePair<string, string>("relyingParty", relyingParty.Trim()));
            }
            if (uid != null)
            {
                formParams.Add(new KeyValuePair<string, string>("username", uid.Trim()));
            }
            if (pwd != null)
            {
                formParams.Add(new KeyValuePair<string, string>("password", pwd.Trim()));
            }
            if (thirdpartyid != null)
            {
                formParams.Add(new KeyValuePair<string, string>("thirdpartyid", thirdpartyid.Trim()));
            }
            if (encryptionkey != null)
            {
                formParams.Add(new KeyValuePair<string, string>("encryptionkey", encryptionkey.Trim()));
            }
            if (deviceid != null)
            {
                formParams.Add(new KeyValuePair<string, string>("deviceid", deviceid.Trim()));
            }



            return new FormUrlEncodedContent(formParams);
        }

        /// <summary>
        /// Null values are skipped and empty strings are kept; a null collection produces an empty
        /// form body.
        /// </summary>
        public static FormUrlEncodedContent EncodedContent(NameValueCollection param)
        {
            var formParams = new List<KeyValuePair<string, string>>();
            if (param != null)
            {
                foreach (var s in param.AllKeys)
                {
                    var v = param[s];
                    if (v != null)
                    {
                        formParams.Add(new KeyValuePair<string, string>(s, v));
                    }
                }
            }

            return new FormUrlEncodedContent(formParams);
        }


        /// <summary>
        /// Signs the request with the lowercase hex MD5 of the secret, token and timestamp joined
        /// by dots; the secret itself is not sent.
        /// </summary>
        public static async Task<STSGetPresencesResponse> GetPresencesAsync(string sts,
            string thirdpartyid, string thirdpartysecret, string token)
        {
            // The timestamp is UTC to the second with no zone suffix. The one string feeds both
            // the signature and the timestamp field, so the two always match.
            var datetime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
            string signature = Utils.MD5(thirdpartysecret + "." + token + "." + datetime);

            var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>{
                new KeyValuePair<string, string>("token", token),
                new KeyValuePair<string, string>("timestamp", datetime),
                new KeyValuePair<string, string>("thirdpartyid", thirdpartyid),
                new KeyValuePair<string, string>("signature", signature),
            });

            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context.
            return await HttpPostJsonAsync<STSGetPresencesResponse>(STSurl(sts, "idaas/sts/STS/GetPresences"), form).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts a base with or without a trailing slash or an /idaas suffix: "base/idaas"
        /// becomes "base/idaas/", then "base/", and with path "idaas/sts/STS/GetToken" gives
        /// "base/idaas/sts/STS/GetToken". Replace removes every "/idaas/" in the base, not only the
        /// final one.
        /// </summary>
        public static string STSurl(string sts, string path)
        {
            if (!sts.EndsWith("/"))
            {
                sts += "/";
            }
            if (sts.EndsWith("/idaas/"))
            {
                sts = sts.Replace("/idaas/", "/");
            }

            return sts + path;
        }

        /// <summary>
        /// Serialises with default settings, so unlike PostJson&lt;K&gt; null properties are
        /// written as null.
        /// </summary>
        [Obsolete]
        public static string PostJson(string url, object obj, Dictionary<string, string> headers = null)
        {
            var json = JsonConvert.SerializeObject(obj);
            return postjson(url, json, headers);
        }

        /// <summary>
        /// Also keeps nulls in the JSON. It returns the raw response text, and a non-success status
        /// throws.
        /// </summary>
        public static async Task<string> PostJsonAsync(string url, object obj, Dictionary<string, string> headers = null, string Authorization = null)
        {
            var json = JsonConvert.SerializeObject(obj);
            return await PostJsonStringAsync(url, json, headers, Authorization);
        }

        /// <summary>
        /// Posts JSON that is already serialised; postjsonAsync enforces the success status.
        /// </summary>
        public static async Task<string> PostJsonStringAsync(string url, string json, Dictionary<string, string> headers = null, string Authorization = null)
        {
            return await postjsonAsync(url, json, headers, Authorization);
        }

        /// <summary>
        /// Drops null properties before sending. A null response string yields default(K), and for
        /// K = string the text is returned unparsed.
        /// </summary>
        [Obsolete]
        public static K PostJson<K>(string url, object obj, Dictionary<string, string> headers = null, string Authorization = null)
        {
            var jsonSerSettings = new JsonSerializerSettings();
            jsonSerSettings.NullValueHandling = NullValueHandling.Ignore;
            var json = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, jsonSerSettings);
            var retjson = postjson(url, json, headers, Authorization);

            if (retjson != null)
            {
                if (typeof(K) == typeof(string))
                {
                    return (K)((object)retjson);
                }

                return JsonConvert.DeserializeObject<K>(retjson);
            }

            return default(K);
        }

        /// <summary>
        /// Async counterpart of PostJson&lt;K&gt; with the same null-dropping serialisation; a
        /// non-success response throws inside postjsonAsync before any parsing here.
        /// </summary>
        public static async Task<K> PostJsonAsync<K>(string url, object obj, Dictionary<string, string> headers = null, string Authorization = null)
        {
            var jsonSerSettings = new JsonSerializerSettings();
            jsonSerSettings.NullValueHandling = NullValueHandling.Ignore;
            var json = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, jsonSerSettings);
            var retjson = await postjsonAsync(url, json, headers, Authorization);

            if (retjson != null)
            {
                if (typeof(K) == typeof(string))
                {
                    return (K)((object)retjson);
                }

                return JsonConvert.DeserializeObject<K>(retjson);
            }

            return default(K);
        }

        /// <summary>
        /// Synchronous JSON POST: the text is sent as UTF-8 bytes with the JSON content type.
        /// </summary>
        [Obsolete]
        private static string postjson(string url, string json, Dictionary<string, string> headers = null, string Authorization = null)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            Byte[] bytes = encoding.GetBytes(json);

            return postbytes(url, bytes, Constants.JsonMediaType, headers, Authorization);
        }

        /// <summary>
        /// Synchronous POST through HttpWebRequest with the static Proxy. A non-success status
        /// throws a WebException from GetResponse, and the body is read in full as text.
        /// </summary>
        [Obsolete]
        private static string postbytes(string url, byte[] bytes, string contentType, Dictionary<string, string> headers = null, string Authorization = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                if (Proxy != null)
                {
                    request.Proxy = Proxy;
                }
                request.Accept = Constants.JsonMediaType;
                request.ContentType = contentType;
                request.Method = "POST";

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers[header.Key] = headerSafeString(header.Value);
                    }
                }

                // The value passes through authorisationHeader, which adds the Constants.Idaas
                // scheme only when it contains no space.
                if (Authorization != null)
                {
                    request.Headers["Authorization"] = authorisationHeader(Authorization);
                }

                // The body is written and the stream closed before GetResponse, which then reads
                // the reply.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                using var response = request.GetResponse();
                return (new StreamReader(response.GetResponseStream())).ReadToEnd();
            }
            finally
            {
                sw.Stop();
                if (EnableTraceOut)
                {
                    Trace.TraceInformation(string.Format("POST: {0} took {1}ms", url, sw.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Example: "Bearer abc" is returned unchanged, while "abc" becomes Constants.Idaas, a
        /// space, then "abc".
        /// </summary>
        private static string authorisationHeader(string Authorization)
        {
            if (Authorization.Contains(" "))
            {
                return Authorization;
            }
            else
            {
                return Constants.Idaas + " " + Authorization;
            }
        }

        /// <summary>
        /// Synchronous GET counterpart of postbytes, with the same proxy, header sanitising,
        /// Authorization rule and timing.
        /// </summary>
        [Obsolete]
        private static string getString(string url, Dictionary<string, string> headers = null, string Authorization = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                if (Proxy != null)
                {
                    request.Proxy = Proxy;
                }
                request.Accept = Constants.JsonMediaType;
                request.Method = "GET";

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers[header.Key] = headerSafeString(header.Value);
                    }
                }

                if (Authorization != null)
                {
                    request.Headers["Authorization"] = authorisationHeader(Authorization);
                }

                using var response = request.GetResponse();
                return (new StreamReader(response.GetResponseStream())).ReadToEnd();
            }
            finally
            {
                sw.Stop();

                if (EnableTraceOut)
                {
                    Trace.TraceInformation(string.Format("GET: {0} took {1}ms", url, sw.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Keeps a value on one header line: CR is removed, LF becomes "|", tab becomes a space,
        /// and both ';' and ':' become commas, so "a:b\r\nc" becomes "a,b|c". Null gives the empty
        /// string.
        /// </summary>
        public static string headerSafeString(string h)
        {
            if (h == null)
            {
                return "";
            }

            return h.Replace("\r", "").Replace("\n", "|").Replace("\t", " ").Replace(";", ",").Replace(":", ",");
        }

        /// <summary>
        /// Routes through HttpSendJsonAsync with success enforced, so a non-2xx status throws
        /// XodClientUtilsException. The dictionary headers are copied into a NameValueCollection,
        /// and Authorization follows HttpSendJsonAsync's one-space rule, not authorisationHeader.
        /// </summary>
        static async Task<string> postjsonAsync(string url, string json, Dictionary<string, string> headers = null, string Authorization = null)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                HttpContent content = new StringContent(json, Encoding.UTF8, Constants.JsonMediaType);

                var nvc = new NameValueCollection();
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        nvc[header.Key] = header.Value;
                    }
                }

                var res = await HttpSendJsonAsync<string>(HttpMethod.Post, url, content, Authorization, nvc, true);
                return res.Item2;
            }
            catch (WebException we)
            {
                var streamreader = new StreamReader(we.Response.GetResponseStream());
                var rtn = streamreader.ReadToEnd();
                Debug.WriteLine(rtn);
                throw;
            }
            finally
            {
                // This timing wraps the one inside HttpSendJsonAsync, so with tracing on each call
                // logs twice.
                sw.Stop();
                if (EnableTraceOut)
                {
                    Trace.TraceInformation(string.Format("POST: {0} took {1}ms", url, sw.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Maps each row to a new T by matching column names exactly to public property names.
        /// Columns with no such property are ignored, and DBNull cells leave the property at its
        /// default. A cell that cannot be converted is traced and skipped, and the rest of the row
        /// is still filled. Any other exception, such as a null table, makes the whole call return
        /// null.
        /// </summary>
        public static List<T> DataTableToList<T>(System.Data.DataTable table) where T : class, new()
        {
            try
            {
                var list = new List<T>();

                foreach (var row in table.Rows)
                {
                    var obj = new T();

                    foreach (DataColumn c in table.Columns)
                    {
                        PropertyInfo pi = typeof(T).GetProperty(c.ColumnName);

                        if (pi != null && (((DataRow)row)[c] != DBNull.Value))
                        {
                            // Nullable types are unwrapped because Convert.ChangeType cannot
                            // target Nullable<T>: a column holding the string "42", mapped to an
                            // int? property, converts to int 42.
                            Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;

                            try
                            {
                                pi.SetValue(obj,
                                    Convert.ChangeType(((DataRow)row)[c], t), null);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("TableToList {0} {1} {2} {3}", table.TableName, c.ColumnName, ((DataRow)row)[c], ex.Message);
                            }
                        }
                    }

                    list.Add(obj);
                }

                return list;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Delegates to DataTableX.AsDynamicEnumerable and puts the rows into a list.
        /// </summary>
        public static List<dynamic> DataTableToDynamicList(DataTable table)
        {
            return DataTableX.AsDynamicEnumerable(table).ToList();
        }

        /// <summary>
        /// A NameValueCollection argument is returned as the same instance, not a copy. Any other
        /// object has its properties read through TypeDescriptor, with null values left out and the
        /// rest stored through ToString; for example, new { a = 1, b = (string)null } yields only a
        /// = "1".
        /// </summary>
        public static NameValueCollection Dynamic2NameValueCollection(dynamic dynObj)
        {
            if(dynObj is NameValueCollection)
            {
                return (NameValueCollection)dynObj;
            }
            NameValueCollection nc = new NameValueCollection();
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(dynObj))
            {
                object nvc_val = propertyDescriptor.GetValue(dynObj);
                if (nvc_val != null)
                {
                    nc[propertyDescriptor.Name] = nvc_val.ToString();
                }
            }
            return nc;
        }

        /// <summary>
        /// The output is the IV followed by the ciphertext, the layout Decrypt expects. The
        /// algorithm named by Constants.EncryptAlgName keeps the random IV it generates. The key is
        /// derived from the password with Rfc2898DeriveBytes, using that IV as the salt and 100
        /// iterations, and sized to the algorithm's default key length.
        /// </summary>
        public static byte[] Encrypt(string password, byte[] originalData)
        {
            using (var algo = SymmetricAlgorithm.Create(Constants.EncryptAlgName))
            {
                algo.Key = new Rfc2898DeriveBytes(password, algo.IV, 100).GetBytes(algo.Key.Length);

                using (var enc = new MemoryStream())
                {
                    enc.Write(algo.IV, 0, algo.IV.Length);

                    // The CryptoStream is disposed before ToArray, so the final padded block has
                    // been written to enc.
                    using (var crypto = new CryptoStream(enc, algo.CreateEncryptor(), CryptoStreamMode.Write))
                        crypto.Write(originalData, 0, originalData.Length);

                    return enc.ToArray();
                }
            }
        }

        public static string Encrypt(string password, string originalText)
        {
            return Convert.ToBase64String(Encrypt(password, Encoding.UTF8.GetBytes(originalText)));
        }

        /// <summary>
        /// Takes the first IV-length bytes as the IV and salt, derives the same key again, and
        /// decrypts the rest. Input shorter than the IV makes Array.Copy throw, and a wrong
        /// password can fail with a padding error when the CryptoStream is disposed.
        /// </summary>
        public static byte[] Decrypt(string password, byte[] encryptedData)
        {
            using (var algo = SymmetricAlgorithm.Create(Constants.EncryptAlgName))
            {
                var iv = new byte[algo.IV.Length];
                Array.Copy(encryptedData, iv, iv.Length);

                algo.IV = iv;
                algo.Key = new Rfc2898DeriveBytes(password, algo.IV, 100).GetBytes(algo.Key.Length);

                using (var plainOutput = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(plainOutput, algo.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        var cipherInput = new byte[encryptedData.Length - iv.Length];
                        Array.Copy(encryptedData, iv.Length, cipherInput, 0, cipherInput.Length);
                        crypto.Write(cipherInput, 0, cipherInput.Length);
                    }
                    return plainOutput.ToArray();
                }
            }
        }

        /// <summary>
        /// Text form of Decrypt: Base64 in, UTF-8 text out, matching Encrypt(string, string).
        /// </summary>
        public static string Decrypt(string password, string encryptedText)
        {
            return Encoding.UTF8.GetString(Decrypt(password, Convert.FromBase64String(encryptedText)));
        }

        public static string EncryptObject(string password, object model)
        {
            return Convert.ToBase64String(EncryptObjectToBytes(password, model));
        }

        /// <summary>
        /// The pipeline is JSON without null properties, then gzip, then Encrypt; DecryptObject
        /// undoes it in reverse order.
        /// </summary>
        public static byte[] EncryptObjectToBytes(string password, object model)
        {
            var content = Compress(JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            return Encrypt(password, content);
        }

        /// <summary>
        /// Null or empty Base64 yields default(K) without any decryption.
        /// </summary>
        public static K DecryptObject<K>(string password, string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return default(K);
            }
            var content = Convert.FromBase64String(base64);
            return DecryptObject<K>(password, content);
        }

        /// <summary>
        /// For K = string the decompressed JSON text is returned unparsed.
        /// </summary>
        public static K DecryptObject<K>(string password, byte[] encryptedbytes)
        {
            if (encryptedbytes == null)
            {
                return default(K);
            }

            var json = Decompress(Decrypt(password, encryptedbytes));

            if (typeof(K) == typeof(string))
            {
                return (K)((object)json);
            }

            return JsonConvert.DeserializeObject<K>(json);
        }

        public static byte[] Compress(string s)
        {
            return CompressBytes(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// The GZipStream is disposed before ToArray, so its final block and footer are in the
        /// output.
        /// </summary>
        public static byte[] CompressBytes(byte[] bytes)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var gs = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    using (var input = new MemoryStream(bytes))
                    {
                        input.CopyTo(gs);
                    }
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Null or empty input gives null rather than an empty string, in both this method and
        /// DecompressBytes.
        /// </summary>
        public static string Decompress(byte[] compressed)
        {
            if (compressed == null || compressed.Length == 0)
            {
                return null;
            }

            return Encoding.UTF8.GetString(DecompressBytes(compressed));
        }

        /// <summary>
        /// Reads the whole gzip stream into memory; data that is not valid gzip throws from CopyTo.
        /// </summary>
        public static byte[] DecompressBytes(byte[] compressed)
        {
            if (compressed == null || compressed.Length == 0)
            {
                return null;
            }

            using (MemoryStream memoryStream = new MemoryStream(compressed))
            {
                using (GZipStream decompressionStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    using (MemoryStream resultStream = new MemoryStream())
                    {
                        decompressionStream.CopyTo(resultStream);
                        return resultStream.ToArray();
                    }
                }
            }
        }
    }
}
