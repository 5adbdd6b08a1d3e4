/*
 * Exercises the XodClient and the static Utils helpers over HTTP against a local server holding a
 * small school, estab 100, whose partner is the relying party rp. Servers is shared through the
 * xod collection, so these tests don't run in parallel with one another. Tests that need no token
 * call servers.Use(servers.Small) before making a client, and the rest take a signed-in client
 * from servers.SignedIn(). The server keeps writes, the SignalR flag and the partner's school
 * lists between calls, so C11 ends by switching SignalR off and C13 cancels the invitation it
 * adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Flurl.Http;
using Peltebex.XporterOnDemand.Client;
using Peltebex.XporterOnDemand.Client.Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The client's jobs against the web-service stand-in serving the tests' small school.
    /// </summary>
    [Collection("xod")]
    public class ClientJobTests
    {
        /// <summary>
        /// Use picks the server that clients made afterwards point at, as C15 shows by checking
        /// EventService against Small.BaseUrl.
        /// </summary>
        private readonly Servers servers;

        public ClientJobTests(Servers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Reads the arguments as alternating keys and values, so Nvc("DateFrom", "2026-01-06",
        /// "DateTo", "2026-01-07") gives two keys. An odd count throws IndexOutOfRangeException on
        /// the last key, and a repeated key keeps its last value because the indexer setter
        /// replaces it.
        /// </summary>
        private static NameValueCollection Nvc(params string[] pairs)
        {
            var nvc = new NameValueCollection();
            for (int i = 0; i < pairs.Length; i += 2) nvc[pairs[i]] = pairs[i + 1];
            return nvc;
        }

        [Fact]
        public async Task C1_SignsInAndKeepsTheToken()
        {
            servers.Use(servers.Small);
            var client = new XodClient();
            var res = await client.GetTokenAsync("100", "rp", "s3cret");
            Assert.Equal(res.token, client.Token);
            Assert.True(client.TokenExpires > DateTime.UtcNow);

            // The sync GetToken posts JSON and the async one posts a form, so the two calls cover
            // both branches of the server's sign-in. Each sign-in gets a fresh Guid, which is why
            // the two tokens differ.
            var sync = new XodClient();
            sync.GetToken("100", "rp", "s3cret");
            Assert.NotNull(sync.Token);
            Assert.NotEqual(client.Token, sync.Token);
        }

        [Fact]
        public async Task C1_WrongSecretLeavesNoToken()
        {
            servers.Use(servers.Small);
            var client = new XodClient();
            // A refused sign-in still returns a parsed reply, the server's 401 body with Message
            // "Error", and leaves Token unset. The sync form of the same call throws a
            // WebException instead.
            var res = await client.GetTokenAsync("100", "rp", "wrong");
            Assert.Null(client.Token);
            Assert.Equal("Error", res.Message);
            Assert.Throws<WebException>(() => client.GetToken("100", "rp", "wrong"));
        }

        [Fact]
        public async Task C2_ReadsTheTokensDetails()
        {
            var client = await servers.SignedIn();
            var details = await client.TokenDetailsAsync();
            Assert.Equal("100", details.Estab);
            Assert.Equal("rp", details.RelyingParty);
            // The scopes arrive in the data's order, as the Name of each scope entry.
            Assert.Equal(new[] { "students", "attendance" }, details.Scopes);
            Assert.Equal(details.Expires, client.TokenDetails().Expires);
        }

        [Fact]
        public async Task C3_RunsANamedQueryInEachForm()
        {
            var client = await servers.SignedIn();
            // The server keeps the rows whose EnrolmentStatus column equals "m" in any case, and
            // S3 is the first of them.
            var byNvc = await client.QueryAsync("xod.1.Students", Nvc("EnrolmentStatus", "m"));
            Assert.Equal("S3", byNvc.DataSet.Tables["Students"].Rows[0]["Id"]);

            // The anonymous object's properties are sent as the filter parameters, so
            // Surname=Birch keeps the two rows with that surname.
            var byDynamic = await client.QueryAsync("xod.1.Students", (dynamic)new { Surname = "Birch" });
            Assert.Equal(2, byDynamic.DataSet.Tables["Students"].Rows.Count);

            // No column is named DateFrom or DateTo, so the server strips the suffix, bounds the
            // Date column and includes both ends. A row dated 2026-01-05 fails the From bound and
            // one dated 2026-01-08 fails the To bound, which leaves S2 and S3.
            var range = client.Query("xod.1.Students", Nvc("DateFrom", "2026-01-06", "DateTo", "2026-01-07"));
            Assert.Equal(new[] { "S2", "S3" }, range.DataSet.Tables["Students"].AsEnumerable().Select(r => (string)r["Id"]));

            // The typed overload reads the reply into SeatingPlanResponse rather than a DataSet.
            // The empty collection sends no filters.
            var plans = await client.QueryAsync<SeatingPlanResponse>("xod.1.SeatingPlan", new NameValueCollection());
            Assert.Equal("Front", plans.SeatingPlans[0].Name);
            Assert.Equal(2, plans.SeatingPlans[0].Seating[0].y);
        }

        [Fact]
        public async Task C4_CallsAnEndpointByPath()
        {
            var client = await servers.SignedIn();
            var nvc = Nvc("estab", "100");
            var rewritten = await client.EndpointAsync("/Students", nvc);
            Assert.Equal("S1", rewritten.DataSet.Tables["Students"].Rows[0]["Id"]);
            // The call leaves the estab value in the caller's collection as it was.
            Assert.Equal("100", nvc["estab"]);

            // A blank estab is written back into the caller's collection as "_", and the server's
            // School route accepts that as the token's own school. The id value fills the {id}
            // segment, which names the Students table.
            var withId = Nvc("id", "Students", "estab", " ");
            var byId = await client.EndpointAsync<EndpointResponse>("/School/{estab}/{id}", withId);
            Assert.Equal(200, byId.StatusCode);
            Assert.Equal("Students", withId["id"]);
            Assert.Equal("_", withId["estab"]);

            Assert.Equal(1, client.Endpoint("/Students", (dynamic)new { estab = "100" }).DataSet.Tables[0].Rows.Count);
            Assert.Equal(1, (await client.EndpointAsync("/api/v1/School/100/Students", (dynamic)new { })).DataSet.Tables[0].Rows.Count);
        }

        [Fact]
        public async Task C5_ReadsTheRepliesSpecialTables()
        {
            var client = await servers.SignedIn();
            var reply = await client.QueryAsync("xod.1.Replies", new NameValueCollection());
            // Only Result and trackingid come through as DataSet tables, while the other parts of
            // the reply are read into the properties checked below.
            Assert.Equal(new[] { "Result", "trackingid" }, reply.DataSet.Tables.Cast<DataTable>().Select(t => t.TableName));
            // Messages keeps both entries in order, and ErrorMessage holds only the Error one.
            Assert.Equal(new[] { "Info: cached", "Error: partial" }, reply.Messages);
            Assert.Equal("Error: partial", reply.ErrorMessage);
            Assert.Equal("RunQuery?QueryName=xod.1.Replies&changedRows=2", reply.ChangedRows.NextUrl);
            Assert.Equal("db1 (Ready)", reply.DBStatus.Single().ToString());
            Assert.Equal("t-1", reply.TrackingId);

            // The counts imply two rows a page: (5 + 2 - 1) / 2 = 3 pages. Page 3 skips (3 - 1) *
            // 2 = 4 rows, leaving S5 alone.
            var paged = await client.QueryAsync("xod.1.Students", Nvc("page", "3"));
            Assert.Equal(3, paged.Pagination.PageNumber);
            Assert.Equal(3, paged.Pagination.PageCount);
            Assert.Equal(5, paged.Pagination.RowCount);
            Assert.Equal("S5", paged.DataSet.Tables["Students"].Rows[0]["Id"]);
        }

        [Fact]
        public async Task C6_AFailedCallReturnsItsStatusAndBody()
        {
            var client = await servers.SignedIn();
            // An unknown query name gets the server's 400 reply, and the client returns it as a
            // response with the status and the message rather than throwing.
            var failed = await client.QueryAsync("nope", new NameValueCollection());
            Assert.Equal(400, failed.StatusCode);
            Assert.Equal("No such query: nope", failed.ExceptionMessage);

            // A fresh client holds no token, so the server refuses before reading the body.
            var post = await new XodClient().WritebackAsync("Photos", new { }, false);
            Assert.Equal(401, post.StatusCode);
            Assert.Equal("Unknown or expired token", post.ExceptionMessage);
        }

        [Fact]
        public async Task C6_AFailedCallThrowsWhenAsked()
        {
            var client = await servers.SignedIn();
            // With this flag set, the same failures raise XodClientUtilsException, which carries
            // both the status and the parsed reply body.
            client.throwHttpResponseExceptions = true;
            var e = await Assert.ThrowsAsync<XodClientUtilsException>(() => client.QueryAsync("nope", new NameValueCollection()));
            Assert.Equal(400, e.Result.StatusCode);
            Assert.Equal("No such query: nope", e.Response.ExceptionMessage);

            var post = await Assert.ThrowsAsync<XodClientUtilsException>(() => new XodClient { throwHttpResponseExceptions = true }.WritebackAsync("Photos", new { }, false));
            Assert.Equal(401, post.StatusCode);
            Assert.Equal("Unknown or expired token", post.Response.ExceptionMessage);
        }

        [Fact]
        public async Task C7_ListsQueriesAndScopesAndChecksAQuerysScope()
        {
            var client = await servers.SignedIn();
            var scopes = (await client.ScopesAsync()).Scopes.Select(s => s.Name).ToList();
            var queries = (await client.QueriesAsync()).Queries;
            // CanRunQuery keeps the queries whose scope is covered by the token's scope names.
            // queries[2] is left out even though ScopesUsedList splits its compound scope into
            // students and attendance.
            Assert.Equal(new[] { "xod.1.Students", "xod.1.Marks" }, queries.Where(q => q.CanRunQuery(scopes)).Select(q => q.Id));
            Assert.Equal(new[] { "students", "attendance" }, QueryInfo.ScopesUsedList(queries[2].Scope));
            Assert.Equal("School/{estab}/Students", client.Queries().Endpoints.Single().Path);
            Assert.Equal(2, client.Scopes().Scopes.Count);
        }

        [Fact]
        public async Task C8_ReadsTheGdprIdLists()
        {
            var client = await servers.SignedIn();
            Assert.Equal(new[] { "S1" }, (await client.GDPRIDsAsync()).GDPR.Single().StudentIds);
            Assert.True(client.GDPRIDs().GDPR.Single().IsOptIn);
        }

        [Fact]
        public async Task C9_WritesDataBack()
        {
            var client = await servers.SignedIn();
            var model = await client.WritebackAsync("SeatingPlan", new SeatingPlanWritebackRequest { SeatingPlan = new List<SeatingPlanPlan> { new SeatingPlanPlan { PlanId = "P2" } } });
            var typed = await client.WritebackAsync<EndpointResponse>("Photos", new PhotoWritebackRequest());
            var ds = new DataSet();
            // ToDataTable turns the list of Pagination objects into a table named Rows, giving the
            // blob writeback a one-table DataSet.
            ds.Tables.Add(new List<Pagination> { new Pagination { PageSize = 1 } }.ToDataTable("Rows"));
            var blob = await client.WritebackDataSetBlobAsync<EndpointResponse>(ds, "plans", "school");
            var attendance = await client.UpdateStudentAttendanceAsync(new AttendanceUpdateRequest { StudentId = "S1", Date = "2026-01-05", Session = "AM", Mark = "/" });
            var ids = new[] { model, typed, blob, attendance }.Select(r => r.TrackingId).ToList();
            Assert.All(ids, id => Assert.False(string.IsNullOrEmpty(id)));
            // The server issues a new Guid for each writeback, so the four ids must all differ.
            Assert.Equal(4, ids.Distinct().Count());
        }

        [Fact]
        public async Task C10_PopsAndDeletesFromTheSchoolsQueue()
        {
            var client = await servers.SignedIn();
            // The server checks the verifier against its listed device ids and names the queue
            // estab + "-" + the queue parameter, which here is 100-action.
            string sas = (await client.QueueSASUrlAsync("100", "dev-1")).Message;
            Assert.Contains("/100-action?", sas);
            string text = "job-" + Guid.NewGuid();
            // Appending /messages to the SAS URL and posting the QueueMessage XML adds a message
            // through the Azure Queue REST API, which the SAS's Add permission allows.
            var push = await new HttpClient().PostAsync(sas.Replace("?", "/messages?"),
                new StringContent("<QueueMessage><MessageText>" + text + "</MessageText></QueueMessage>", Encoding.UTF8, "application/xml"));
            push.EnsureSuccessStatusCode();

            var message = await client.PopFromSASQueueAsync(sas);
            Assert.Equal(text, message.MessageText);
            // A DequeueCount of 1 shows that the pop is this message's first read. After the
            // delete, the queue is empty and the next pop gives null.
            Assert.Equal(1, message.DequeueCount);
            await client.DeleteFromSASQueueAsync(sas, message);
            Assert.Null(await client.PopFromSASQueueAsync(sas));

            // other-device isn't among the school's device ids, so the verifier fails with a 401,
            // and this call throws even though throwHttpResponseExceptions is not set.
            var refused = await Assert.ThrowsAsync<XodClientUtilsException>(() => client.QueueSASUrlAsync("100", "other-device"));
            Assert.Equal(401, refused.Result.StatusCode);
        }

        [Fact]
        public async Task C11_TestsAndRefreshesTheEndpointAndSwitchesSignalR()
        {
            var client = await servers.SignedIn();
            var test = await client.TestEmergeEndpointAsync();
            Assert.True(test.Success);
            Assert.Equal("https://emerge.test.example/", test.Endpoint);
            Assert.True((await client.SetUseSignalR("100", true)).UseSignalR);
            // Called with no arguments, the client sends no flag, and the server leaves the stored
            // value alone, so it stays true.
            Assert.True((await client.SetUseSignalR()).UseSignalR);
            Assert.True((await client.RefreshEmergeEndpoint("100")).UseSignalR);
            // With a null estab, the server falls back to the token's own school, and false is
            // stored.
            Assert.False((await client.SetUseSignalR(null, false)).UseSignalR);
        }

        [Fact]
        public async Task C12_RegistersAWebHook()
        {
            var client = await servers.SignedIn();
            // The server echoes the stored webhook body, so the reply is its JSON text, carrying
            // Url and Method.
            string reply = await client.SetWebHookAsync("https://hooks.test.example/x", Method: "POST");
            Assert.Contains("\"Url\":\"https://hooks.test.example/x\"", reply);
            Assert.Contains("\"Method\":\"POST\"", reply);
        }

        [Fact]
        public async Task C13_ManagesThePartnersSchools()
        {
            servers.Use(servers.Small);
            var partner = new XodClient();
            // A partner signs in with no estab and its own secret, and the token it gets is then
            // passed explicitly to the partner calls.
            string token = (await partner.GetTokenAsync(null, "rp", "rp-secret")).token;
            var invite = new RegisterSchools { Schools = new List<RegisterSchool> { new RegisterSchool { estab = "200", schoolName = "New School" } } };
            Assert.Equal("200", (await partner.SchoolRegisterAsync(invite, "rp", "rp-secret")).Schools.Single().estab);
            // The register call signs the body with the secret given, so a wrong secret fails the
            // server's check, and the 401 surfaces as a FlurlHttpException.
            await Assert.ThrowsAsync<FlurlHttpException>(() => partner.SchoolRegisterAsync(invite, "rp", "wrong"));

            var schools = await partner.GetXodSchoolsAsync("rp", token, null, true);
            Assert.Equal("200", schools.PendingAuthorisation.Single().estab);
            Assert.Equal("100", schools.Authorised.Single().estab);
            // Without the pending flag, the server leaves PendingAuthorisation out of the reply,
            // so that list comes back null.
            Assert.Null((await partner.GetXodSchoolsAsync("rp", token, "100")).PendingAuthorisation);

            var enabled = await partner.HasXporterEnabledAsync("rp", token, "100", true);
            Assert.True(enabled.enabled);
            // availableInstallations is the partner's installations minus its authorised schools,
            // so 2 with one authorised school means 3 installations.
            Assert.Equal(2, enabled.availableInstallations);
            Assert.False((await partner.HasXporterEnabledAsync("rp", token, "200", true)).enabled);

            Assert.Equal("Invitation to 200 cancelled", await partner.CancelInviteAsync("rp", token, "200", true));
            Assert.Empty((await partner.GetXodSchoolsAsync("rp", token, null, true)).PendingAuthorisation);
            // The scopes value is URL-escaped, so the & in it becomes %26.
            Assert.Equal(partner.OAuthUrl + "?thirdPartyId=XporterOnDemand&partnerId=rp&scopes=a%26b", partner.GetOAuthUrl("rp", scopes: "a&b"));
        }

        [Fact]
        public async Task C14_ReadsAUsersPresences()
        {
            var client = await servers.SignedIn();
            // The presence request is signed as MD5 of the secret, token and timestamp joined by
            // dots. The server checks it against the secret of the XporterOnDemand partner, and a
            // wrong secret comes back as a Bad signature reply rather than an exception.
            var presences = await Utils.GetPresencesAsync(client.STS, "XporterOnDemand", "tp-secret", client.Token);
            Assert.Equal("100", presences.presences.Single().estab);
            var refused = await Utils.GetPresencesAsync(client.STS, "XporterOnDemand", "wrong", client.Token);
            Assert.Equal("Bad signature", refused.ExceptionMessage);
        }

        [Fact]
        public void C15_ReadsSettingsSwitchesToTestServersAndProxies()
        {
            servers.Use(servers.Small);
            var client = new XodClient();
            Assert.Equal(servers.Small.BaseUrl + "api/v1/", client.EventService);
            Assert.Equal("XporterOnDemand", client.ThirdPartyId);
            client.UseTestServer();
            Assert.Equal("https://apitesting.xod-platform.example/api/v1/", client.EventService);

            // UseFiddler and Proxy are static on Utils and shared by every client in the process.
            // Turning the switch on sets a proxy at localhost:8888, and turning it off clears
            // Proxy to null again.
            Utils.UseFiddler = true;
            Assert.Equal(new Uri("http://localhost:8888"), ((WebProxy)Utils.Proxy).Address);
            Assert.True(Utils.UseFiddler);
            Utils.UseFiddler = false;
            Assert.Null(Utils.Proxy);
        }
    }
}
