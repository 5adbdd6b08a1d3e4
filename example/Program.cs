// The start: does the extractor host's part for the plug-in. It tests the connection, describes the
// plug-in, then asks every gateway the controller hands out, and every sub-gateway below it, what it
// has, and prints what each extract returns.
//   dotnet run --project example -- <EstabId> <EstabSecret> [UseTimetableClassNames] [from to]
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

class Program
{
    static int failures;

    static int Main(string[] args)
    {
        if (args.Length < 2 || args.Length == 4)
        {
            Console.Error.WriteLine("usage: Example <EstabId> <EstabSecret> [UseTimetableClassNames] [from to]");
            return 2;
        }
        var school = new School();
        school.CustomSettings["EstabId"] = args[0];
        school.CustomSettings["EstabSecret"] = args[1];
        school.CustomSettings["UseTimetableClassNames"] = args.Length > 2 ? args[2] : "False";
        DateTime? from = args.Length > 4 ? DateTime.Parse(args[3]) : (DateTime?)null;
        DateTime? to = args.Length > 4 ? DateTime.Parse(args[4]) : (DateTime?)null;

        var controller = PelteBexExtractorLibrary.Controller.Instance;
        if (!controller.ConnectionTest(school))
        {
            Console.Error.WriteLine("Connection test failed: " + controller.ConnectionError.Message);
            return 1;
        }
        Console.WriteLine($"{controller.Name()} {controller.VersionMajor()}.{controller.VersionMinor()}.{controller.VersionBuild()} ({controller.ReleaseStatus()}), MIS {controller.MIS}");
        foreach (var setting in controller.CustomSettings())
        {
            Console.WriteLine($"  setting {setting.Key}: {setting.Name} - {setting.Description} ({setting.DataType.Name}{(setting.StoreEncrypted ? ", stored encrypted" : "")})");
        }
        Console.WriteLine($"  OAuth keys: {controller.OAuthPublicKey()} / {controller.OAuthSecretKey()}");
        Console.WriteLine("SchoolInfo(): " + Json(controller.SchoolInfo(school)));
        Walk("", controller, school, from, to);
        return failures == 0 ? 0 : 1;
    }

    /// <summary>
    /// Asks each Has…() of a gateway and, where true, calls its Extract…(): by dates over the range
    /// given, else the latest. Then does the same for each gateway it hands out.
    /// </summary>
    static void Walk(string path, object gateway, School school, DateTime? from, DateTime? to)
    {
        var methods = gateway.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.GetParameters().Length == 0).OrderBy(m => m.Name).ToList();
        foreach (var has in methods.Where(m => m.Name.StartsWith("Has") && m.ReturnType == typeof(bool)))
        {
            string what = has.Name.Substring(3);
            if (what == (from == null ? "ByDates" : "Latest")) continue;
            bool yes = (bool)has.Invoke(gateway, null);
            Console.WriteLine($"{path}{has.Name}(): {yes}");
            var extract = gateway.GetType().GetMethod("Extract" + what);
            if (!yes || extract == null) continue;
            try
            {
                var records = (IList)extract.Invoke(gateway, what == "ByDates" ? new object[] { school, from.Value, to.Value } : new object[] { school });
                Console.WriteLine($"{path}{extract.Name}(): {records.Count} records");
                Console.WriteLine(Json(records));
            }
            catch (TargetInvocationException e)
            {
                failures++;
                Console.WriteLine($"{path}{extract.Name}() failed: {e.InnerException.Message}");
            }
        }
        foreach (var sub in methods.Where(m => m.ReturnType.Namespace != null && m.ReturnType.Namespace.StartsWith("FrogExtractorLibrary.Gateways")))
        {
            Walk(path + sub.Name + "().", sub.Invoke(gateway, null), school, from, to);
        }
    }

    static string Json(object value)
    {
        return JsonConvert.SerializeObject(value, Formatting.Indented, new StringEnumConverter());
    }
}
