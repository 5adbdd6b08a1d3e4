// Stand-in for the school-data web service, which can't be had here: the sign-in service, the API and
// the partner host on one loopback port, answering from the JSON data file given at start.
//   dotnet run --project stubs/XodServer -- --urls http://127.0.0.1:5080
// Settings: --data (the data file, school.json beside this one by default), --pageSize (rows a page, 1000 by default) and --queues (the queue
// storage's connection string, Azurite's by default).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure.Storage.Queues;
using Azure.Storage.Sas;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peltebex.XporterOnDemand.Client;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var service = new XodService(
    JObject.Parse(File.ReadAllText(app.Configuration["data"] ?? "school.json")),
    int.Parse(app.Configuration["pageSize"] ?? "1000"),
    app.Configuration["queues"] ?? "UseDevelopmentStorage=true");

app.MapPost("/idaas/sts/STS/GetToken", service.GetToken);
app.MapPost("/idaas/sts/STS/GetPresences", service.GetPresences);
app.MapGet("/api/v1/TokenDetails", service.TokenDetails);
app.MapGet("/api/v1/RunQuery", (HttpRequest request) => service.Tables(request, request.Query["QueryName"], null));
app.MapGet("/api/v1/School/{estab}/{name}", (HttpRequest request, string estab, string name) => service.Tables(request, name, estab));
app.MapGet("/api/v1/Queries", (HttpRequest request) => service.FromData(request, new JObject { ["Queries"] = service.Data["queries"], ["Endpoints"] = service.Data["endpoints"] }));
app.MapGet("/api/v1/Scopes", (HttpRequest request) => service.FromData(request, new JObject { ["Scopes"] = service.Data["scopes"] }));
app.MapGet("/api/v1/GDPRIDs", (HttpRequest request) => service.FromData(request, new JObject { ["GDPR"] = service.Data["gdpr"] }));
app.MapPost("/api/v1/Writeback", (HttpRequest request) => service.Keep(request, request.Query["id"] == "DataSetBlob" ? "DataSetBlob:" + request.Query["blobscope"] + ":" + request.Query["blobname"] : request.Query["id"]));
app.MapPost("/api/v1/Attendance", (HttpRequest request) => service.Keep(request, "Attendance"));
app.MapGet("/api/v1/FetchQueueSAS", service.FetchQueueSAS);
app.MapGet("/api/v1/TestEmergeEndpoint", service.TestEmergeEndpoint);
app.MapGet("/api/v1/RefreshEmergeEndpoint", service.RefreshEmergeEndpoint);
app.MapPost("/api/v1/SetUseSignalR", service.SetUseSignalR);
app.MapPost("/api/v1/WebHook", service.WebHook);
app.MapPost("/API/XporterOnDemand/SchoolRegister", service.SchoolRegister);
app.MapGet("/API/XodSchools/GetXodSchools", service.GetXodSchools);
app.MapGet("/API/XporterEnabled/HasXporter", service.HasXporter);
app.MapPost("/API/XporterOnDemand/CancelInvitation", service.CancelInvitation);
app.Run();

class Token
{
    public string Estab;
    public string RelyingParty;
    public DateTime Expires;
}

class XodService
{
    public readonly JObject Data;
    private readonly int pageSize;
    private readonly string queues;
    private readonly ConcurrentDictionary<string, Token> tokens = new ConcurrentDictionary<string, Token>();
    private readonly object gate = new object();
    // What the school wrote back, by id, and its endpoint settings: kept while the server runs.
    private readonly Dictionary<string, List<JToken>> kept = new Dictionary<string, List<JToken>>();
    private bool? useSignalR;
    private JToken webHook;

    public XodService(JObject data, int pageSize, string queues)
    {
        Data = data;
        this.pageSize = pageSize;
        this.queues = queues;
    }

    private string Estab => (string)Data["estab"];

    private static IResult Json(JToken body, int status = 200)
    {
        return Results.Content(body.ToString(Formatting.None), "application/json", null, status);
    }

    private static IResult Refuse(string reason, int status)
    {
        return Json(new JObject { ["Message"] = "Error", ["ExceptionMessage"] = reason }, status);
    }

    private JObject Partner(string id)
    {
        return Data["partners"]?.Children<JObject>().FirstOrDefault(p => (string)p["id"] == id);
    }

    private static async Task<JObject> Body(HttpRequest request)
    {
        return JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    }

    /// <summary>
    /// The token an "Idaas token" header names, while it has not expired.
    /// </summary>
    private Token Caller(HttpRequest request, string header = "Authorization")
    {
        string value = request.Headers[header];
        if (value == null || !value.StartsWith("Idaas ")) return null;
        Token t;
        return tokens.TryGetValue(value.Substring(6).Trim(), out t) && t.Expires > DateTime.UtcNow ? t : null;
    }

    /// <summary>
    /// A school signs in with its estab and secret, a partner with no estab and its own secret.
    /// The form comes from the async client, a JSON TokenRequestModel from the sync one.
    /// </summary>
    public async Task<IResult> GetToken(HttpRequest request)
    {
        JObject f = request.HasFormContentType
            ? new JObject((await request.ReadFormAsync()).Select(kv => new JProperty(kv.Key, kv.Value.ToString())))
            : await Body(request);
        string estab = (string)f["estab"], relyingParty = (string)f["relyingParty"], password = (string)f["password"];
        var partner = Partner(relyingParty);
        bool ok = string.IsNullOrEmpty(estab)
            ? partner != null && (string)partner["secret"] == password
            : estab == Estab && password == (string)Data["secret"];
        if (!ok) return Refuse("Unknown estab or relying party, or wrong secret", 401);
        var token = new Token { Estab = estab, RelyingParty = relyingParty, Expires = DateTime.UtcNow.AddHours(1) };
        string id = Guid.NewGuid().ToString("N");
        tokens[id] = token;
        return Json(new JObject { ["token"] = id, ["expires"] = token.Expires });
    }

    public async Task<IResult> GetPresences(HttpRequest request)
    {
        var f = await request.ReadFormAsync();
        Token t;
        var partner = Partner(f["thirdpartyid"]);
        if (!tokens.TryGetValue(f["token"].ToString(), out t) || t.Expires <= DateTime.UtcNow) return Refuse("Unknown or expired token", 401);
        if (partner == null || Utils.MD5(partner["secret"] + "." + f["token"] + "." + f["timestamp"]) != f["signature"]) return Refuse("Bad signature", 401);
        return Json(new JObject { ["presences"] = t.Estab == Estab ? Data["presences"] : new JArray() });
    }

    /// <summary>
    /// An unknown or expired token is told inside a 200 reply.
    /// </summary>
    public IResult TokenDetails(HttpRequest request)
    {
        var t = Caller(request);
        if (t == null) return Refuse("Unknown or expired token", 200);
        return Json(new JObject
        {
            ["Estab"] = t.Estab,
            ["Expires"] = t.Expires,
            ["Name"] = t.Estab == Estab ? Data["name"] : null,
            ["RelyingParty"] = t.RelyingParty,
            ["Scopes"] = new JArray(Data["scopes"].Select(s => s["Name"])),
        });
    }

    public IResult FromData(HttpRequest request, JObject reply)
    {
        return Caller(request) == null ? Refuse("Unknown or expired token", 401) : Json(reply);
    }

    /// <summary>
    /// The tables stored under a query or endpoint name, filtered by the parameters that name their
    /// columns and paged by the page size.
    /// </summary>
    public IResult Tables(HttpRequest request, string name, string estab)
    {
        var t = Caller(request);
        if (t == null) return Refuse("Unknown or expired token", 401);
        if (estab != null && estab != "_" && estab != t.Estab) return Refuse("Not this token's school", 403);
        var stored = t.Estab == Estab ? Data["tables"]?[name ?? ""] as JObject : null;
        if (stored == null) return Refuse("No such query: " + name, 400);
        var filters = request.Query.Where(q => q.Key != "QueryName" && q.Key != "page" && q.Key != "options"
            && !q.Key.StartsWith("include", StringComparison.OrdinalIgnoreCase)).ToList();
        var reply = new JObject();
        int rows = 0;
        foreach (var table in stored.Properties())
        {
            var rowsKept = ((JArray)table.Value).Children<JObject>().Where(r => filters.All(f => Matches(r, f.Key, f.Value))).ToList();
            rows = Math.Max(rows, rowsKept.Count);
            reply[table.Name] = new JArray(rowsKept);
        }
        if (rows > pageSize)
        {
            int page = Math.Max(1, int.Parse(request.Query["page"].FirstOrDefault() ?? "1"));
            foreach (var table in reply.Properties().ToList())
            {
                table.Value = new JArray(table.Value.Skip((page - 1) * pageSize).Take(pageSize));
            }
            reply["__pagination__"] = new JArray(new JObject
            {
                ["PageSize"] = pageSize,
                ["PageNumber"] = page,
                ["PageCount"] = (rows + pageSize - 1) / pageSize,
                ["RowCount"] = rows,
            });
        }
        return Json(reply);
    }

    /// <summary>
    /// A parameter that names a column keeps the rows equal to it, in any case; a date keeps that
    /// day. NameFrom and NameTo bound the Name column, and DateFrom/DateTo the Date column, both ends
    /// included. Students, a comma list of ids, keeps the rows whose StudentId is in it. Another
    /// parameter that names no column doesn't filter.
    /// </summary>
    private static bool Matches(JObject row, string key, string value)
    {
        var cell = row.GetValue(key, StringComparison.OrdinalIgnoreCase);
        if (cell != null)
        {
            DateTime day, at;
            if (value.Length == 10 && DateTime.TryParse(value, out day) && DateTime.TryParse((string)cell, out at)) return at.Date == day;
            return string.Equals((string)cell, value, StringComparison.OrdinalIgnoreCase);
        }
        var student = row.GetValue("StudentId", StringComparison.OrdinalIgnoreCase);
        if (student != null && key.Equals("Students", StringComparison.OrdinalIgnoreCase)) return value.Split(',').Contains((string)student);
        foreach (var end in new[] { "From", "To" })
        {
            if (!key.EndsWith(end, StringComparison.OrdinalIgnoreCase)) continue;
            var column = row.GetValue(key.Substring(0, key.Length - end.Length), StringComparison.OrdinalIgnoreCase);
            DateTime bound, at;
            if (column == null || !DateTime.TryParse(value, out bound) || !DateTime.TryParse((string)column, out at)) return true;
            return end == "From" ? at.Date >= bound.Date : at.Date <= bound.Date;
        }
        return true;
    }

    /// <summary>
    /// Keeps what the school writes back, and answers with a new tracking id.
    /// </summary>
    public async Task<IResult> Keep(HttpRequest request, string id)
    {
        if (Caller(request) == null) return Refuse("Unknown or expired token", 401);
        var body = JToken.Parse(await new StreamReader(request.Body).ReadToEndAsync());
        lock (gate)
        {
            if (!kept.ContainsKey(id)) kept[id] = new List<JToken>();
            kept[id].Add(body);
        }
        return Json(new JObject { ["trackingid"] = new JArray(new JObject { ["trackingid"] = Guid.NewGuid().ToString() }) });
    }

    /// <summary>
    /// A device of the school proves itself with MD5(device id + estab + timestamp); it gets a SAS
    /// URL that may read, add and process the school's queue, which is made if need be.
    /// </summary>
    public async Task<IResult> FetchQueueSAS(HttpRequest request)
    {
        string estab = request.Query["estab"], timestamp = request.Query["timestamp"], verifier = request.Query["verifier"];
        if (estab != Estab || !Data["deviceIds"].Any(d => Utils.MD5((string)d + estab + timestamp) == verifier)) return Refuse("Bad verifier", 401);
        var queue = new QueueClient(queues, (estab + "-" + request.Query["queue"]).ToLowerInvariant());
        await queue.CreateIfNotExistsAsync();
        var sas = queue.GenerateSasUri(QueueSasPermissions.Read | QueueSasPermissions.Add | QueueSasPermissions.Process, DateTimeOffset.UtcNow.AddHours(1));
        return Json(new JObject { ["Message"] = sas.ToString() });
    }

    private JObject EndpointInfo()
    {
        return new JObject { ["estab"] = Estab, ["Endpoint"] = Data["emergeEndpoint"], ["UseSignalR"] = useSignalR };
    }

    private bool OwnSchool(HttpRequest request, string estab)
    {
        var t = Caller(request);
        return t != null && (estab ?? t.Estab) == Estab;
    }

    public IResult TestEmergeEndpoint(HttpRequest request)
    {
        if (!OwnSchool(request, request.Query["estab"])) return Refuse("Unknown token or school", 401);
        bool set = !string.IsNullOrEmpty((string)Data["emergeEndpoint"]);
        return Json(new JObject { ["estab"] = Estab, ["Endpoint"] = Data["emergeEndpoint"], ["Success"] = set, ["Message"] = set ? "Endpoint set" : "No endpoint set" });
    }

    public IResult RefreshEmergeEndpoint(HttpRequest request)
    {
        return OwnSchool(request, request.Query["estab"]) ? Json(EndpointInfo()) : Refuse("Unknown token or school", 401);
    }

    public async Task<IResult> SetUseSignalR(HttpRequest request)
    {
        var req = await Body(request);
        if (!OwnSchool(request, (string)req["estab"])) return Refuse("Unknown token or school", 401);
        if (req["UseSignalR"] != null && req["UseSignalR"].Type != JTokenType.Null) useSignalR = (bool)req["UseSignalR"];
        return Json(EndpointInfo());
    }

    public async Task<IResult> WebHook(HttpRequest request)
    {
        var req = await Body(request);
        if (!OwnSchool(request, (string)req["Estab"])) return Refuse("Unknown token or school", 401);
        webHook = req;
        return Json(webHook);
    }

    /// <summary>
    /// The partner signs the body with GenerateHash(body, DateTime header, its secret); each school
    /// becomes pending its authorisation.
    /// </summary>
    public async Task<IResult> SchoolRegister(HttpRequest request)
    {
        string body = await new StreamReader(request.Body).ReadToEndAsync();
        var partner = Partner(request.Headers["ApplicationId"]);
        if (partner == null || (string)request.Headers["Authorization"] != "Peltebex " + Utils.GenerateHash(body, request.Headers["DateTime"], (string)partner["secret"]))
            return Refuse("Bad signature", 401);
        var pending = (JArray)partner["schools"]["PendingAuthorisation"];
        var registered = new JArray();
        lock (gate)
        {
            foreach (var school in JObject.Parse(body)["Schools"].Children())
            {
                var entry = new JObject { ["estab"] = school["estab"], ["schoolName"] = school["schoolName"], ["dateInvited"] = DateTime.UtcNow };
                pending.Where(p => (string)p["estab"] == (string)school["estab"]).ToList().ForEach(p => p.Remove());
                pending.Add(entry);
                registered.Add(entry);
            }
        }
        return Json(new JObject { ["Schools"] = registered });
    }

    /// <summary>
    /// The partner named in ApplicationId, when the Authorisation header holds a token issued to it.
    /// </summary>
    private JObject SignedInPartner(HttpRequest request)
    {
        var t = Caller(request, "Authorisation");
        return t != null && t.RelyingParty == request.Headers["ApplicationId"] ? Partner(t.RelyingParty) : null;
    }

    public IResult GetXodSchools(HttpRequest request)
    {
        var partner = SignedInPartner(request);
        if (partner == null) return Refuse("Unknown or expired token", 401);
        string estab = request.Query["estab"];
        var reply = new JObject();
        foreach (var state in new[] { "Authorised", "Revoked", "PendingAuthorisation" })
        {
            if (state == "PendingAuthorisation" && !bool.Parse(request.Query["includePendingAuthorisation"].FirstOrDefault() ?? "false")) continue;
            reply[state] = new JArray(partner["schools"][state].Where(s => string.IsNullOrEmpty(estab) || (string)s["estab"] == estab));
        }
        return Json(reply);
    }

    public IResult HasXporter(HttpRequest request)
    {
        var partner = SignedInPartner(request);
        if (partner == null) return Refuse("Unknown or expired token", 401);
        if (!bool.Parse(request.Headers["WeAcceptPeltebexUsagePolicy"].FirstOrDefault() ?? "false")) return Refuse("The usage policy must be accepted", 403);
        var authorised = (JArray)partner["schools"]["Authorised"];
        var school = authorised.FirstOrDefault(s => (string)s["estab"] == request.Query["estab"]);
        return Json(new JObject
        {
            ["enabled"] = school != null,
            ["firstInstalled"] = school?["dateAuthorised"],
            ["availableInstallations"] = (int)partner["installations"] - authorised.Count,
        });
    }

    public async Task<IResult> CancelInvitation(HttpRequest request)
    {
        var partner = SignedInPartner(request);
        if (partner == null) return Refuse("Unknown or expired token", 401);
        string estab = (string)(await Body(request))["estab"];
        lock (gate)
        {
            var invites = partner["schools"]["PendingAuthorisation"].Where(p => (string)p["estab"] == estab).ToList();
            invites.ForEach(p => p.Remove());
            return Json(new JValue(invites.Count > 0 ? "Invitation to " + estab + " cancelled" : "No invitation to " + estab));
        }
    }
}
