using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Peltebex.XporterOnDemand.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// The web-service stand-in as a process on a free loopback port.
    /// </summary>
    public sealed class XodServerProcess : IDisposable
    {
        private readonly Process process;
        public readonly string BaseUrl;

        public XodServerProcess(string dataFile, int pageSize)
        {
            // Built beside the tests, under the same configuration and framework.
            string dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "BackEnd.Tests"), Path.Combine("stubs", "XodServer")), "XodServer.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var arg in new[] { dll, "--urls", "http://127.0.0.1:0", "--data", dataFile, "--pageSize", pageSize.ToString() })
            {
                start.ArgumentList.Add(arg);
            }
            process = Process.Start(start);
            var listening = new TaskCompletionSource<string>();
            Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    int at = line.IndexOf("Now listening on: ");
                    if (at >= 0) listening.TrySetResult(line.Substring(at + 18).Trim() + "/");
                }
                listening.TrySetException(new Exception("The stand-in server stopped before it listened: " + process.StandardError.ReadToEnd()));
            });
            if (!listening.Task.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("The stand-in server did not start");
            BaseUrl = listening.Task.Result;
        }

        public void Dispose()
        {
            process.Kill(true);
        }
    }

    public static class Repo
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// Two stand-ins: the tests' own small school, paged two rows at a time, and the shipped school
    /// that the example reads. The client's settings point at whichever Use names.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        private static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        public readonly XodServerProcess Small = new XodServerProcess(Path.Combine(AppContext.BaseDirectory, "xod.json"), 2);
        public readonly XodServerProcess School = new XodServerProcess(Path.Combine(Repo.Root, "stubs", "XodServer", "school.json"), 1000);

        public Servers()
        {
            Peltebex.XporterOnDemand.ConfigurationManager.GetSetting = name => settings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Points the client's settings at a server; clients made after this call use it.
        /// </summary>
        public void Use(XodServerProcess server)
        {
            settings["xodSTS"] = server.BaseUrl;
            settings["xodApiUrl"] = server.BaseUrl + "api/v1/";
            settings["xodOAuthUrl"] = server.BaseUrl + "OAuth/Authorize";
        }

        /// <summary>
        /// A client signed in to the small school.
        /// </summary>
        public async Task<XodClient> SignedIn()
        {
            Use(Small);
            var client = new XodClient();
            await client.GetTokenAsync("100", "rp", "s3cret");
            return client;
        }

        public void Dispose()
        {
            Small.Dispose();
            School.Dispose();
        }
    }

    [CollectionDefinition("xod")]
    public class XodCollection : ICollectionFixture<Servers>
    {
    }
}
