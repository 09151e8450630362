/*
 * Tests HealthChecker's list of checks with its Execute and Diagnose results, and the folder,
 * database, endpoint, site-file and sales-network checks. Each check is expected either to pass
 * without output or to throw HealthStatusException carrying a HealthStatus and Data that names
 * what failed; Failure runs a check and returns that exception. The endpoint test serves status
 * codes from a local HttpListener. The site-file test hosts a temporary ASP.NET site in its own
 * application domain so the check can resolve ~/ paths under a real HttpContext.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Infrastructure.Core.Database;
using Infrastructure.Core.Monitoring;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class HealthCheckTests
    {
        private static readonly string ExistingFolder = Path.GetTempPath();
        /// <summary>
        /// A new GUID name under the temp folder that is never created.
        /// </summary>
        private static readonly string MissingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private static HealthStatusException Failure(HealthCheck check)
        {
            return Assert.Throws<HealthStatusException>(() => check.Execute());
        }

        [Fact]
        public void HealthCheckerExecutesAndDiagnosesItsChecks()
        {
            // With no checks added, Execute gives TestsNotSet and Diagnose gives a single
            // TestNotSetsDiagnostic.
            HealthChecker.Initialize();
            Assert.Equal(HealthStatus.TestsNotSet, HealthChecker.Execute());
            Assert.IsType<TestNotSetsDiagnostic>(HealthChecker.Diagnose().Single());

            // Initialize returns the checker so Adding calls chain, and each call starts over
            // without the checks of the step before.
            HealthChecker.Initialize().Adding(new FolderAccessHealthCheck(ExistingFolder));
            Assert.Equal(HealthStatus.Ok, HealthChecker.Execute());

            HealthChecker.Initialize().Adding(new FolderAccessHealthCheck(ExistingFolder)).Adding(new FolderAccessHealthCheck(MissingFolder));
            // When a check fails, Execute throws instead of returning a status; Diagnose below
            // runs both checks and returns one entry for each.
            Assert.Equal(HealthStatus.FolderUnreachable, Assert.Throws<HealthStatusException>(() => HealthChecker.Execute()).HealthStatus);

            HealthDiagnosis diagnosis = null;
            var output = Logs.CaptureConsole(() => diagnosis = HealthChecker.Diagnose());
            Assert.Equal(new[] { HealthStatus.Ok, HealthStatus.FolderUnreachable }, diagnosis.Select(d => d.Status).ToArray());
            // Each diagnosis entry reports its elapsed time, and the failure is written to the
            // console and recorded as an event that carries the folder.
            Assert.All(diagnosis, d => Assert.True(d.Reports.ContainsKey("Elapsed time (ms)")));
            Assert.Contains("[Error][HealthStatusException]", output);
            Assert.Contains("Folder=" + MissingFolder, Logs.ExceptionlessEvents());
        }

        [Fact]
        public void DbConnectionCheckOpensTheConnectorsDatabase()
        {
            new DbConnectionHealthCheck(new DatabaseConnectorFromConnectionString(StandIn.NewDatabase())).Execute();

            // Port 1 with a two second timeout makes the connection fail quickly; Data names the
            // connector type.
            var failure = Failure(new DbConnectionHealthCheck(new DatabaseConnectorFromConnectionString("Data Source=127.0.0.1,1;Initial Catalog=X;User Id=sa;Password=x;Connect Timeout=2")));
            Assert.Equal(HealthStatus.DbConnectionFailed, failure.HealthStatus);
            Assert.Equal("DatabaseConnectorFromConnectionString", failure.Data["Db connector"]);
        }

        [Fact]
        public void EndPointCheckAcceptsAnsweringServers()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The background loop answers each request with the status code written in its path,
            // so /403 returns 403.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = int.Parse(context.Request.Url.AbsolutePath.Trim('/'));
                    context.Response.Close();
                }
            });
            try
            {
                // Both 200 and 403 count as an answering server; 500 fails and puts the URL in
                // Data.
                new EndPointConnectionHealthCheck("http://127.0.0.1:" + port + "/200").Execute();
                new EndPointConnectionHealthCheck("http://127.0.0.1:" + port + "/403").Execute();
                var failure = Failure(new EndPointConnectionHealthCheck("http://127.0.0.1:" + port + "/500"));
                Assert.Equal(HealthStatus.EndPointConnectionFailed, failure.HealthStatus);
                Assert.Equal("http://127.0.0.1:" + port + "/500", failure.Data["Url"]);
            }
            finally
            {
                // Stopping in finally releases the port even when an assertion above fails.
                listener.Stop();
            }
            // Nothing listens on a port taken from FreePort, so the request fails and is reported
            // as EndPointConnectionFailed.
            Assert.Equal(HealthStatus.EndPointConnectionFailed, Failure(new EndPointConnectionHealthCheck("http://127.0.0.1:" + FreePort() + "/")).HealthStatus);
        }

        [Fact]
        public void FolderCheck()
        {
            new FolderAccessHealthCheck(ExistingFolder).Execute();
            var failure = Failure(new FolderAccessHealthCheck(MissingFolder));
            Assert.Equal(HealthStatus.FolderUnreachable, failure.HealthStatus);
            Assert.Equal(MissingFolder, failure.Data["Folder"]);
        }

        /// <summary>
        /// Deriving from MarshalByRefObject lets the test call Diagnose across into the domain made
        /// by CreateApplicationHost. Diagnose sets HttpContext.Current there so the check can map
        /// ~/ paths.
        /// </summary>
        public class SiteHost : MarshalByRefObject
        {
            public HealthStatus Diagnose(string file)
            {
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", string.Empty, new StringWriter()));
                return new FileAccessForSiteHealthCheck(file).Diagnose().Status;
            }
        }

        [Fact]
        public void FileCheckResolvesThePathInTheSite()
        {
            var site = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // CreateApplicationHost loads the host type from the site's bin folder, so every
            // assembly in the test output is copied there first.
            foreach (var assembly in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(assembly, Path.Combine(site, "bin", Path.GetFileName(assembly)));
            File.WriteAllText(Path.Combine(site, "health.txt"), "ok");

            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);

            // The site holds only health.txt, so ~/missing.txt must come back as FileUnreachable.
            Assert.Equal(HealthStatus.Ok, host.Diagnose("~/health.txt"));
            Assert.Equal(HealthStatus.FileUnreachable, host.Diagnose("~/missing.txt"));
        }

        [Fact]
        public void SalesNetworkCheckReachesEveryCompanyDatabase()
        {
            // Two companies are registered, and the sales-network template is filled with the
            // first id, the central connection string and the second id.
            StandIn.NewCompany(2301);
            StandIn.NewCompany(2302);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, string.Format(HelpersTests.SalesNetworksXml, 2301, StandIn.Central, 2302));
            new SalesNetworkHealthCheck(file).Execute();

            var withUnknownCompany = Path.GetTempFileName();
            File.WriteAllText(withUnknownCompany, string.Format(HelpersTests.SalesNetworksXml, 2301, StandIn.Central, 2399));
            // Putting unregistered company 2399 in the second place makes the check fail, naming
            // N2 under Company.
            var unreachable = Failure(new SalesNetworkHealthCheck(withUnknownCompany));
            Assert.Equal(HealthStatus.CompanyDatabaseFromSalesNetworkUnreachable, unreachable.HealthStatus);
            Assert.Equal("N2", unreachable.Data["Company"]);

            var missing = Failure(new SalesNetworkHealthCheck(file + ".missing"));
            // A file that does not exist is reported as DbConnectionFailed, with its path under
            // File.
            Assert.Equal(HealthStatus.DbConnectionFailed, missing.HealthStatus);
            Assert.Equal(file + ".missing", missing.Data["File"]);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; stopping the listener hands that number
            // back to the caller unused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
