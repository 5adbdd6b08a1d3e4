/*
 * Wraps a remote school-data API over HTTP. Base addresses come from app settings at construction
 * and can be replaced by UseTestServer. The OAuth host takes school registration, school listing,
 * status and invite calls, each signed with a hash or an access token passed in by the caller.
 * GetTokenAsync stores Token and TokenExpires on the instance, and the event-service calls send
 * that stored Token, so a token must be fetched before them. Reads go through _endpointUrl and
 * fetchFromEndpointAsync and writes through postAsync; both wrap the raw JSON in an
 * EndpointResponse subtype, and throwHttpResponseExceptions decides whether a failed status comes
 * back as a result or as an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Flurl;
using Flurl.Http;
using Peltebex.XporterOnDemand.Client.Models;
using Newtonsoft.Json;

namespace Peltebex.XporterOnDemand.Client {
    /// <summary>
    /// Token, base URLs and the error mode are per-instance mutable properties, so every caller
    /// sharing one instance shares one token and one set of addresses.
    /// </summary>
    public class XodClient {

        /// <summary>
        /// Cached on first read of Version. The assembly version does not change at run time, so a
        /// repeated computation by a second thread stores the same text.
        /// </summary>
        private static string _version;
        public string Token { get; set; }
        public DateTime TokenExpires { get; set; }
        public string ThirdPartyId { get; set; }
        public string EventService { get; set; }
        public string STS { get; set; }
        public string OAuthUrl { get; set; }
        /// <summary>
        /// Defaults to false. In postAsync it matters only when throwexceptions is false. In
        /// fetchFromEndpointAsync it is passed on as EnsureSuccessStatusCode and also decides
        /// whether an error body is returned or rethrown.
        /// </summary>
        public bool throwHttpResponseExceptions { get; set; }
        public XodClient() {
            init();
        }

        public static string Version {
            get {
                if (_version == null) {
                    _version = System.Reflection.Assembly.GetAssembly(typeof(XodClient)).GetName().Version.ToString();
                }
                return _version;
            }
        }

        private void init() {
            // Each default applies only when the key is absent, since ?? reacts to null; a key
            // present with an empty value is kept as empty.
            ThirdPartyId = ConfigurationManager.AppSettings["xodIdaasID"] ?? "XporterOnDemand";
            STS = ConfigurationManager.AppSettings["xodSTS"] ?? "https://login.xod-platform.example/";
            EventService = ConfigurationManager.AppSettings["xodApiUrl"] ?? "https://api.xod-platform.example/api/v1/";
            OAuthUrl = ConfigurationManager.AppSettings["xodOAuthUrl"] ?? "https://manage.xod-platform.example/OAuth/Authorize";
        }

        /// <summary>
        /// Only the STS address can still come from configuration here; the event-service and OAuth
        /// addresses are fixed and ThirdPartyId is left alone. It returns the STS actually chosen
        /// so the caller can see which one is in use.
        /// </summary>
        public string UseTestServer() {
            STS = ConfigurationManager.AppSettings["xodTestSTS"] ?? "https://logintesting.xod-platform.example/";
            EventService = "https://apitesting.xod-platform.example/api/v1/";
            OAuthUrl = "https://managetesting.xod-platform.example/OAuth/Authorize";
            return STS;
        }

        public async Task<RegisteredSchools> SchoolRegisterAsync(RegisterSchools model, string relyingPartyId, string relyingPartySecret) {

            // The one serialized string is both hashed and sent as the body, so the server can
            // recompute the hash over exactly the bytes it receives.
            var rawRequestJson = JsonConvert.SerializeObject(model);
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with no offset. The same value goes into
            // the hash and into the DateTime header, and they must match.
            var timestamp = DateTime.UtcNow.ToString("s");
            var hash = Utils.GenerateHash(rawRequestJson, timestamp, relyingPartySecret);
            // The path starts with "/", so it replaces the whole path of OAuthUrl and keeps only
            // scheme, host and port. For example, an OAuthUrl ending in /OAuth/Authorize becomes
            // the same host with /API/XporterOnDemand/SchoolRegister.
            var apiBaseUrl = new Uri(new Uri(OAuthUrl), "/API/XporterOnDemand/SchoolRegister").ToString();
            HttpContent requestContent = new StringContent(rawRequestJson, Encoding.UTF8, Constants.JsonMediaType);
            // Flurl throws FlurlHttpException on a non-success status by default, so an error body
            // is not deserialized here. The request is cut off after one minute.
            var resp = await apiBaseUrl
                .WithHeader("Accept", Constants.JsonMediaType)
                .WithHeader("ApplicationId", Utils.headerSafeString(relyingPartyId))
                .WithHeader("DateTime", timestamp)
                .WithHeader("Authorization", Utils.headerSafeString("Peltebex " + hash))
                .WithTimeout(TimeSpan.FromMinutes(1))
                .PostAsync(requestContent)
                .ReceiveString();
            return JsonConvert.DeserializeObject<RegisteredSchools>(resp);
        }

        /// <summary>
        /// Authenticates with a caller-supplied access token rather than a hash. Unlike the
        /// event-service calls, it does not use the stored Token.
        /// </summary>
        public async Task<GetXodSchoolsResponse> GetXodSchoolsAsync(string relyingPartyId, string relyingPartyaccessToken, string estab = null, bool includePendingAuthorisation = false) {
            var timestamp = DateTime.UtcNow.ToString("s");
            // A null estab is sent as an empty value, and the bool is formatted as True or False.
            // For example, estab "123" with no pending schools gives
            // "?estab=123&includePendingAuthorisation=False".
            var queryString = $"?estab={Uri.EscapeDataString(estab ?? "")}&includePendingAuthorisation={includePendingAuthorisation}";
            var apiBaseUrl = new Uri(new Uri(OAuthUrl), "/API/XodSchools/GetXodSchools" + queryString).ToString();
            var resp = await apiBaseUrl
                .WithHeader("Accept", Constants.JsonMediaType)
                .WithHeader("ApplicationId", Utils.headerSafeString(relyingPartyId))
                .WithHeader("DateTime", timestamp)
                .WithHeader("Authorisation", Utils.headerSafeString(Constants.Idaas + " " + relyingPartyaccessToken))
                .WithTimeout(TimeSpan.FromMinutes(1))
                .GetAsync()
                .ReceiveString();

            return JsonConvert.DeserializeObject<GetXodSchoolsResponse>(resp);
        }

        public async Task<HasXporterEnabledResponse> HasXporterEnabledAsync(string relyingPartyId, string relyingPartyaccessToken, string estab, bool WeAcceptPeltebexUsagePolicy) {
            var timestamp = DateTime.UtcNow.ToString("s");
            // Here estab is required: Uri.EscapeDataString throws ArgumentNullException on null.
            var queryString = $"?estab={Uri.EscapeDataString(estab)}";
            var apiBaseUrl = new Uri(new Uri(OAuthUrl), "/API/XporterEnabled/HasXporter" + queryString).ToString();
            var resp = await apiBaseUrl
                .WithHeader("Accept", Constants.JsonMediaType)
                .WithHeader("ApplicationId", Utils.headerSafeString(relyingPartyId))
                .WithHeader("WeAcceptPeltebexUsagePolicy", Utils.headerSafeString(WeAcceptPeltebexUsagePolicy.ToString()))
                .WithHeader("DateTime", timestamp)
                .WithHeader("Authorisation", Utils.headerSafeString(Constants.Idaas + " " + relyingPartyaccessToken))
                .WithTimeout(TimeSpan.FromMinutes(1))
                .GetAsync()
                .ReceiveString();


            return JsonConvert.DeserializeObject<HasXporterEnabledResponse>(resp);
        }

        /// <summary>
        /// The estab goes in a JSON body rather than the query string.
        /// </summary>
        public async Task<string> CancelInviteAsync(string relyingPartyId, string relyingPartyaccessToken, string estab, bool WeAcceptPeltebexUsagePolicy) {
            var timestamp = DateTime.UtcNow.ToString("s");
            var data = new CancelInviteRequestModel();
            data.estab = estab;
            HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, Constants.JsonMediaType);
            var apiBaseUrl = new Uri(new Uri(OAuthUrl), "/API/XporterOnDemand/CancelInvitation").ToString();
            var resp = await apiBaseUrl
                .WithHeader("Accept", Constants.JsonMediaType)
                .WithHeader("ApplicationId", Utils.headerSafeString(relyingPartyId))
                .WithHeader("WeAcceptPeltebexUsagePolicy", Utils.headerSafeString(WeAcceptPeltebexUsagePolicy.ToString()))
                .WithHeader("DateTime", timestamp)
                .WithHeader("Authorisation", Utils.headerSafeString(Constants.Idaas + " " + relyingPartyaccessToken))
                .WithTimeout(TimeSpan.FromMinutes(1))
                .PostAsync(requestContent)
                .ReceiveString();

            // The body is expected to be a JSON string literal. A quoted "done" comes back as done
            // without quotes.
            return JsonConvert.DeserializeObject<string>(resp);
        }

        /// <summary>
        /// Builds the browser authorisation address only; no request is made. The thirdPartyId
        /// parameter has its own default and does not read the ThirdPartyId property. With defaults
        /// and relyingParty "rp1", the result is OAuthUrl +
        /// "?thirdPartyId=XporterOnDemand&amp;partnerId=rp1".
        /// </summary>
        public string GetOAuthUrl(string relyingParty, string thirdPartyId = "XporterOnDemand", string scopes = null, string consentredirecturl = null) {
            var callback = this.OAuthUrl + "?thirdPartyId=" + Uri.EscapeDataString(thirdPartyId) +
                        "&partnerId=" + Uri.EscapeDataString(relyingParty);

            // Optional parts are left out only when null; an empty string still adds "&scopes=".
            if (scopes != null) {
                callback = callback + "&scopes=" + Uri.EscapeDataString(scopes);
            }
            if (consentredirecturl != null) {
                callback = callback + "&redirect_uri=" + Uri.EscapeDataString(consentredirecturl);
            }
            return callback;
        }

        /// <summary>
        /// Asks the configured STS for a token for this estab using the instance's ThirdPartyId.
        /// Every later call that reads this.Token depends on it.
        /// </summary>
        public async Task<STSTokenResponse> GetTokenAsync(string estab, string relyingParty, string relyingPartySecret) {
            var res = await Utils.GetTokenAsync(
                STS,
                ThirdPartyId,
                estab,
                relyingParty,
                null,
                relyingPartySecret);
            // A null result leaves any earlier Token and TokenExpires untouched, so a failed
            // refresh keeps the old values.
            if (res != null) {
                this.Token = res.token;
                this.TokenExpires = res.expires;
            }
            return res;
        }

        [Obsolete]
        public STSTokenResponse GetToken(string estab, string relyingParty, string relyingPartySecret) {
            var res = Utils.GetToken(
                STS,
                ThirdPartyId,
                estab,
                relyingParty,
                null,
                relyingPartySecret);
            if (res != null) {
                this.Token = res.token;
                this.TokenExpires = res.expires;
            }
            return res;
        }

        [Obsolete]
        public TokenDetailsResponse TokenDetails() {
            // Asks the event service about the currently stored Token.
            return Utils.HttpGetJson<TokenDetailsResponse>(EventService + "TokenDetails", this.Token);
        }
        public async Task<TokenDetailsResponse> TokenDetailsAsync() {
            return await Utils.HttpGetJsonAsync<TokenDetailsResponse>(EventService + "TokenDetails", this.Token, true);
        }

        /// <summary>
        /// This call sends no bearer token. It proves the caller with a verifier: the MD5 of
        /// IdaasDeviceId, estab and timestamp joined in that order with no separators.
        /// </summary>
        public async Task<ApiResponseBase> QueueSASUrlAsync(string estab, string IdaasDeviceId, string queueName = "Action") {
            // A compact 14-digit UTC timestamp. The same string is placed in the query so the
            // server can rebuild the verifier.
            var timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            var verifier = Utils.MD5(IdaasDeviceId + estab + timestamp);
            var endpoint = $"{EventService}FetchQueueSAS?estab={Uri.EscapeDataString(estab)}&timestamp={timestamp}&verifier={Uri.EscapeDataString(verifier)}&queue={Uri.EscapeDataString(queueName)}";
            return await Utils.HttpGetJsonAsync<ApiResponseBase>(endpoint, null, true);
        }

        /// <summary>
        /// sasUrl must contain "?". Otherwise IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public async Task<AzureQueueMessageEntry> PopFromSASQueueAsync(string sasUrl) {
            var uri = new Uri(sasUrl);
            var azureBase = sasUrl.Substring(0, sasUrl.IndexOf("?"));
            // Here the SAS part keeps its leading "?". For example, ".../q?sv=x&sig=y" gives the
            // endpoint ".../q/messages?sv=x&sig=y".
            var sas = sasUrl.Substring(sasUrl.IndexOf("?"));

            var endpoint = azureBase + "/messages" + sas;
            // In the Azure Queue storage REST API, a GET on /messages hands out messages and hides
            // them for a visibility timeout. The PopReceipt it returns is needed to delete them.
            var response = await Utils.HttpStringResultAsync(HttpMethod.Get, endpoint);
            // A null body yields null. An empty queue returns XML with no QueueMessage element,
            // which also ends as null through FirstOrDefault.
            if (response.StringResult!=null) {
                var az = XDocument.Parse(response.StringResult);
                var items = az.Descendants("QueueMessage").Select(c => {
                    // A missing element gives a null field. A missing DequeueCount becomes 0
                    // through the "0" fallback, while non-numeric text makes int.Parse throw.
                    return new AzureQueueMessageEntry() {
                        MessageId = c.Descendants("MessageId").Select(s => s.Value).FirstOrDefault(),
                        InsertionTime = c.Descendants("InsertionTime").Select(s => s.Value).FirstOrDefault(),
                        ExpirationTime = c.Descendants("ExpirationTime").Select(s => s.Value).FirstOrDefault(),
                        PopReceipt = c.Descendants("PopReceipt").Select(s => s.Value).FirstOrDefault(),
                        TimeNextVisible = c.Descendants("TimeNextVisible").Select(s => s.Value).FirstOrDefault(),
                        MessageText = c.Descendants("MessageText").Select(s => s.Value).FirstOrDefault(),
                        DequeueCount = int.Parse(c.Descendants("DequeueCount").Select(s => s.Value).FirstOrDefault() ?? "0"),
                    };
                });
                // Only the first message is returned even if the response lists several; the
                // projection is lazy, so only that one is built.
                return items.FirstOrDefault();
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// msg must be the entry from the latest pop, since its PopReceipt authorises the delete. A
        /// null PopReceipt makes Uri.EscapeDataString throw.
        /// </summary>
        public async Task DeleteFromSASQueueAsync(string sasUrl, AzureQueueMessageEntry msg) {
            var uri = new Uri(sasUrl);
            var azureBase = sasUrl.Substring(0, sasUrl.IndexOf("?"));
            // Unlike in PopFromSASQueueAsync, the "?" is dropped here, because the SAS parameters
            // follow popreceipt after "&". For example, "…/q/messages/ID?popreceipt=R&sv=x&sig=y".
            var sas = sasUrl.Substring(sasUrl.IndexOf("?")+1);

            var endpoint = $"{azureBase}/messages/{msg.MessageId}?popreceipt={Uri.EscapeDataString(msg.PopReceipt)}&{sas}";
            var response = await Utils.HttpStringResultAsync(HttpMethod.Delete, endpoint);
            // The outcome is only written to the trace; nothing about the status is returned to
            // the caller.
            Trace.TraceInformation($"DeleteFromSASQueueAsync {azureBase}/messages/{msg.MessageId} returned {response.StatusCode} : {response.StatusDescription} : {response.StringResult}");
        }
        public async Task<GDPRIDsResponse> GDPRIDsAsync() {
            return await Utils.HttpGetJsonAsync<GDPRIDsResponse>(EventService + "GDPRIDs", this.Token, true);
        }
        [Obsolete]
        public GDPRIDsResponse GDPRIDs() {
            return Utils.HttpGetJson<GDPRIDsResponse>(EventService + "GDPRIDs", this.Token);
        }

        [Obsolete]
        public QueryListResponse Queries() {
            return Utils.HttpGetJson<QueryListResponse>(EventService + "Queries", this.Token);
        }

        public async Task<QueryListResponse> QueriesAsync() {
            return await Utils.HttpGetJsonAsync<QueryListResponse>(EventService + "Queries", this.Token, true);
        }

        [Obsolete]
        public ScopeListResponse Scopes() {
            return Utils.HttpGetJson<ScopeListResponse>(EventService + "Scopes", this.Token);
        }

        public async Task<ScopeListResponse> ScopesAsync() {
            return await Utils.HttpGetJsonAsync<ScopeListResponse>(EventService + "Scopes", this.Token, true);
        }

        /// <summary>
        /// Posts with the stored Token behind the Constants.Idaas prefix. throwexceptions is handed
        /// to postAsync, which decides whether a failed status throws or comes back as a result.
        /// </summary>
        public async Task<EndpointResponse> UpdateStudentAttendanceAsync(AttendanceUpdateRequest model, bool throwexceptions = true) {
            var url = Utils.BuildUrl(EventService + "Attendance/", null);
            return await postAsync<EndpointResponse>(url, model, null, Constants.Idaas + " " + this.Token, throwexceptions);
        }

        public async Task<EndpointResponse> WritebackAsync(string id, object model, bool throwexceptions = true) {
            // The id is escaped into the query. For example, id "a b" gives "Writeback/?id=a%20b".
            string url = Utils.BuildUrl(EventService + "Writeback/?id=" + Uri.EscapeDataString(id), null);
            return await postAsync<EndpointResponse>(url, model, null, Constants.Idaas + " " + this.Token, throwexceptions);
        }

        /// <summary>
        /// Same request as the non-generic overload, but the caller picks the EndpointResponse
        /// subtype that receives the JSON.
        /// </summary>
        public async Task<K> WritebackAsync<K>(string id, object model, bool throwexceptions = true) where K : EndpointResponse, new() {
            string url = Utils.BuildUrl(EventService + "Writeback/?id=" + Uri.EscapeDataString(id), null);
            return await postAsync<K>(url, model, null, Constants.Idaas + " " + this.Token, throwexceptions);
        }

        /// <summary>
        /// The DataSet itself is the JSON body, while blobname and blobscope go into the query
        /// through BuildUrl with the id fixed to DataSetBlob.
        /// </summary>
        public async Task<K> WritebackDataSetBlobAsync<K>(DataSet model, string blobname, string blobscope, bool throwexceptions = true) where K : EndpointResponse, new() {
            var param = new NameValueCollection();
            param["blobname"] = blobname;
            param["blobscope"] = blobscope;
            string url = Utils.BuildUrl(EventService + "Writeback/?id=DataSetBlob", param);
            return await postAsync<K>(url, model, null, Constants.Idaas + " " + this.Token, throwexceptions);
        }

        /// <summary>
        /// Returns the raw JSON wrapped in K. When throwexceptions is false, a failed status (a
        /// XodClientUtilsException with a Result, or a WebException with an HTTP response) becomes
        /// a K that carries the body, status and headers. If
        /// throwHttpResponseExceptions is also set, it is rethrown as XodClientUtilsException with
        /// that K attached.
        /// </summary>
        private async Task<K> postAsync<K>(string url, object obj, Dictionary<string, string> headers = null, string Authorization = null, bool throwexceptions = true) where K : EndpointResponse, new() {
            try {
                var res = await Utils.PostJsonAsync(url, obj, headers, Authorization);
                // On success only JsonString is filled; StatusCode, StatusDescription and Headers
                // keep whatever K's constructor gives them.
                var ret = new K();
                ret.JsonString = res;
                return ret;
            } catch (XodClientUtilsException xex) when (!throwexceptions && xex.Result != null) {
                // The async post reports a failed status this way, with the body and status in
                // Result.
                K ret = new K();
                ret.JsonString = xex.Result.StringResult;
                ret.StatusCode = xex.Result.StatusCode;
                ret.StatusDescription = xex.Result.StatusDescription;
                ret.Headers = xex.Result.Headers;
                if (throwHttpResponseExceptions) {
                    throw new XodClientUtilsException(xex.Message, xex) { Response = ret, StatusCode = ret.StatusCode, StatusDescription = ret.StatusDescription };
                }
                return ret;
            } catch (WebException wex) {
                // A WebException with no HTTP response, as with a timeout or DNS failure, has no
                // status or body to return, so it goes up unchanged.
                if (!throwexceptions && wex.Response is HttpWebResponse pex) {
                    using var reader = new StreamReader(pex.GetResponseStream());
                    string json = reader.ReadToEnd();
                    K ret = new K();
                    ret.JsonString = json;
                    ret.StatusCode = (int)pex.StatusCode;
                    ret.StatusDescription = pex.StatusDescription;
                    ret.Headers = new List<Header>();
                    // WebHeaderCollection.Get joins repeated values for one key with commas, so
                    // each key yields a single Header.
                    foreach (var key in pex.Headers.AllKeys) {
                        ret.Headers.Add(new Header() { Key = key, Value = pex.Headers.Get(key) });
                    }
                    if (throwHttpResponseExceptions)
                    {
                        throw new XodClientUtilsException($"Response status code does not indicate success: {pex.StatusCode} ({pex.StatusDescription}).", wex)
                        {
                            Response = ret,
                            StatusCode = (int)pex.StatusCode,
                            StatusDescription = pex.StatusDescription
                        };

                    }
                    return ret;
                }
                // When throwexceptions is true, the original WebException goes up unchanged too.
                throw;
            }
        }

        /// <summary>
        /// Sends a GET with the stored Token. Unlike postAsync, neither the success path nor the
        /// error path copies response headers into K.
        /// </summary>
        private async Task<K> fetchFromEndpointAsync<K>(string endpoint, NameValueCollection nvc) where K : EndpointResponse, new() {
            try
            {
                string url = _endpointUrl(endpoint, nvc);
                var hsr = await Utils.HttpStringResultAsync(HttpMethod.Get, url, this.Token, EnsureSuccessStatusCode: throwHttpResponseExceptions);
                var ret = new K();
                ret.JsonString = hsr.StringResult;
                ret.StatusCode = hsr.StatusCode;
                ret.StatusDescription = hsr.StatusDescription;
                return ret;
            }
            catch (XodClientUtilsException xex)
            {
                // An error body is returned as K only when the flag is off and a body exists. With
                // the flag on, or with no body to return, the exception goes up unchanged.
                if (!throwHttpResponseExceptions
                    && xex.Result != null
                    && xex.Result.StringResult != null)
                {
                    K ret = new K();
                    ret.JsonString = xex.Result.StringResult;
                    ret.StatusCode = xex.Result.StatusCode;
                    ret.StatusDescription = xex.Result.StatusDescription;
                    return ret;
                }
                throw;
            }
        }

        /// <summary>
        /// Turns a short endpoint name into a full event-service URL. Path placeholders are filled
        /// from nvc and the remaining keys become the query string.
        /// </summary>
        private string _endpointUrl(string endpoint, NameValueCollection nvc) {
            // A null collection is replaced locally, so nothing is written back to the caller in
            // that case.
            if (nvc == null) nvc = new NameValueCollection();
            string id = null;
            string estab = null;

            // A path starting with "/" but not "/api/" is rewritten. "/School/123/Students"
            // becomes "/api/v1/School/123/Students", and "/Students/" becomes
            // "/api/v1/School/{estab}/Students" because Trim strips both end slashes. A name
            // without a leading slash, such as "RunQuery?QueryName=x", is left relative.
            if (endpoint.StartsWith("/") && !endpoint.StartsWith("/api/", StringComparison.InvariantCultureIgnoreCase))
            {
                if (endpoint.StartsWith("/School/", StringComparison.InvariantCultureIgnoreCase))
                {
                    endpoint = "/api/v1/" + endpoint.Trim('/');
                } else
                {
                    endpoint = "/api/v1/School/{estab}/" + endpoint.Trim('/');
                }
            }

            // The id key is taken out so it is not repeated in the query string, and it is put
            // back after the URL is built.
            if (endpoint.Contains("{id}")) {
                id = nvc["id"];
                endpoint = endpoint.Replace("{id}", id ?? "");
                nvc.Remove("id");
            }
            if (endpoint.Contains("{estab}")) {
                estab = nvc["estab"];
                // A missing or blank estab becomes "_" in the path, as in
                // "/api/v1/School/_/Students". Because the restore below writes this value back,
                // the caller's collection then holds "_" for estab.
                if (string.IsNullOrWhiteSpace(estab))
                    estab = "_";

                endpoint = endpoint.Replace("{estab}", estab ?? "");
                nvc.Remove("estab");
            }
            // An absolute path replaces EventService's own path, while a relative name is appended
            // to it. For example, "RunQuery?QueryName=x" resolves under the base's /api/v1/.
            string url = Utils.BuildUrl(new Uri(new Uri(EventService), endpoint).ToString(), nvc);
            if (id != null) {
                nvc["id"] = id;
            }
            if (estab != null) {
                nvc["estab"] = estab;
            }
            return url;
        }

        [Obsolete]
        private K fetchFromEndpoint<K>(string endpoint, NameValueCollection nvc) where K : EndpointResponse, new() {
            try {
                string json = Utils.HttpGetJson<string>(_endpointUrl(endpoint, nvc), this.Token);
                K ret = new K();
                ret.JsonString = json;
                ret.StatusCode = 200;
                ret.StatusDescription = "OK";
                return ret;
            } catch (WebException wex) when (wex.Response is HttpWebResponse pex) {
                // Only a WebException with an HTTP response is caught; one without, as with a
                // refused connection, goes up unchanged.
                using var reader = new StreamReader(pex.GetResponseStream());
                string json = reader.ReadToEnd();
                K ret = new K();
                ret.JsonString = json;
                ret.StatusCode = (int)pex.StatusCode;
                ret.StatusDescription = pex.StatusDescription;
                // With the flag set, the filled K travels inside the exception instead of being
                // returned.
                if (throwHttpResponseExceptions)
                {
                    throw new XodClientUtilsException($"Response status code does not indicate success: {pex.StatusCode} ({pex.StatusDescription}).", wex)
                    {
                        Response = ret,
                        StatusCode = (int)pex.StatusCode,
                        StatusDescription = pex.StatusDescription
                    };
                }
                return ret;
            }
        }

        private async Task<K> runQueryAsync<K>(string id, NameValueCollection param) where K : EndpointResponse, new() {
            // The query name is escaped and the endpoint has no leading slash, so _endpointUrl
            // leaves it relative to EventService and only fills placeholders and adds the
            // remaining keys.
            return await fetchFromEndpointAsync<K>("RunQuery?QueryName=" + Uri.EscapeDataString(id), param);
        }

        [Obsolete]
        private K runQuery<K>(string id, NameValueCollection param) where K : EndpointResponse, new() {
            return fetchFromEndpoint<K>("RunQuery?QueryName=" + Uri.EscapeDataString(id), param);
        }

        public async Task<EndpointResponse> EndpointAsync(string endpoint, NameValueCollection nvc) {
            return await this.fetchFromEndpointAsync<EndpointResponse>(endpoint, nvc);
        }

        public async Task<K> EndpointAsync<K>(string endpoint, NameValueCollection nvc) where K : EndpointResponse, new() {
            return await this.fetchFromEndpointAsync<K>(endpoint, nvc);
        }

        [Obsolete]
        public EndpointResponse Endpoint(string endpoint, NameValueCollection nvc) {
            return this.fetchFromEndpoint<EndpointResponse>(endpoint, nvc);
        }

        [Obsolete]
        public K Endpoint<K>(string endpoint, NameValueCollection nvc) where K : EndpointResponse, new() {
            return this.fetchFromEndpoint<K>(endpoint, nvc);
        }

        [Obsolete]
        public EndpointResponse Endpoint(string endpoint, dynamic param) {
            // The dynamic object is turned into a NameValueCollection before the shared fetch
            // path.
            return fetchFromEndpoint<EndpointResponse>(endpoint, Utils.Dynamic2NameValueCollection(param));
        }

        [Obsolete]
        public K Endpoint<K>(string endpoint, dynamic param) where K : EndpointResponse, new() {
            // The argument is dynamic, so the choice of overload for this call is made at run
            // time.
            return Endpoint<K>(endpoint, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<EndpointResponse> EndpointAsync(string endpoint, dynamic param) {
            return await EndpointAsync<EndpointResponse>(endpoint, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<K> EndpointAsync<K>(string endpoint, dynamic param) where K : EndpointResponse, new() {
            return await EndpointAsync<K>(endpoint, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<EndpointResponse> QueryAsync(string id, NameValueCollection nvc) {
            return await this.runQueryAsync<EndpointResponse>(id, nvc);
        }

        public async Task<K> QueryAsync<K>(string id, NameValueCollection nvc) where K : EndpointResponse, new() {
            return await this.runQueryAsync<K>(id, nvc);
        }

        [Obsolete]
        public EndpointResponse Query(string id, NameValueCollection nvc) {
            return this.runQuery<EndpointResponse>(id, nvc);
        }

        [Obsolete]
        public K Query<K>(string id, NameValueCollection nvc) where K : EndpointResponse, new() {
            return this.runQuery<K>(id, nvc);
        }

        [Obsolete]
        public EndpointResponse Query(string id, dynamic param) {
            return this.runQuery<EndpointResponse>(id, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<EndpointResponse> QueryAsync(string id, dynamic param) {
            return await this.runQueryAsync<EndpointResponse>(id, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<K> QueryAsync<K>(string id, dynamic param) where K : EndpointResponse, new() {
            return await this.runQueryAsync<K>(id, Utils.Dynamic2NameValueCollection(param));
        }

        public async Task<EmergeEndpointTestResults> TestEmergeEndpointAsync(string estab = null) {
            // A null estab sends no query at all; an empty or null body is returned as null rather
            // than deserialized.
            var json = await Utils.HttpGetJsonAsync<string>(new Uri(new Uri(EventService), "TestEmergeEndpoint" + (estab == null ? "" : "?estab=" + Uri.EscapeDataString(estab))).ToString(), this.Token, true);
            if (String.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject<EmergeEndpointTestResults>(json);
        }

        public async Task<EndpointInfo> RefreshEmergeEndpoint(string estab = null) {
            // Follows the same addressing and empty-body rule as TestEmergeEndpointAsync.
            var json = await Utils.HttpGetJsonAsync<string>(new Uri(new Uri(EventService), "RefreshEmergeEndpoint" + (estab == null ? "" : "?estab=" + Uri.EscapeDataString(estab))).ToString(), this.Token, true);
            if (String.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject<EndpointInfo>(json);
        }

        /// <summary>
        /// A null UseSignalR is sent as null in the body. Unlike postAsync, this has no handling
        /// around PostJsonAsync, so its exceptions reach the caller.
        /// </summary>
        public async Task<EndpointInfo> SetUseSignalR(string estab = null, bool? UseSignalR = null) {
            var url = Utils.BuildUrl(EventService + "SetUseSignalR", null);
            var req = new SetUseSignalrRequest() {
                estab = estab,
                UseSignalR = UseSignalR,
            };
            var json = await Utils.PostJsonAsync(url, req, null, Constants.Idaas + " " + this.Token);
            return JsonConvert.DeserializeObject<EndpointInfo>(json);
        }

        /// <summary>
        /// Url is the hook target carried in the body, while the local url is the service address
        /// posted to. The raw response string is returned without deserializing.
        /// </summary>
        public async Task<string> SetWebHookAsync(string Url, string Databasename = "XodSchoolData", string Method = "GET", string Estab = null, string RP = null) {
            var url = Utils.BuildUrl(EventService + "WebHook", null);
            var req = new WebHookRequest() {
                DatabaseName = Databasename,
                Method = Method,
                Url = Url,
                Estab = Estab,
                RP = RP,
            };
            return await Utils.PostJsonAsync(url, req, null, Constants.Idaas + " " + this.Token);
        }

        
    }
}
