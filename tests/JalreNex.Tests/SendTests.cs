/*
 * Exercises sending a scan to a local ScoreServer.Server. The constructor picks a free loopback
 * port, starts the server there and points RMS_API at it, and Dispose clears the variable and
 * stops the server. The tests call Api directly, run the built program with a link argument, or
 * drive a ScannerForm. They then compare what the client got with what the server recorded in
 * Sessions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace JalreNex.Tests
{
    public class SendTests : IDisposable
    {
        readonly ScoreServer.Server _server;

        public SendTests()
        {
            // Binding port 0 lets the system choose a free port. The listener is stopped at once
            // so the server can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = new ScoreServer.Server(port);
            // RMS_API is process-wide, so every Api call in these tests goes to this server until
            // Dispose clears it.
            Environment.SetEnvironmentVariable("RMS_API", _server.Address);
            // The error messages asserted below are the texts expected with Lang.Tr false.
            Lang.Tr = false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RMS_API", null);
            _server.Dispose();
        }

        [Fact]
        public void SendGivesTheResultTheServerComputedForTheReport()
        {
            string session = Api.CreateSession().Result;
            var up = Api.Upload(session, Json.Serialize(Repo.Scanned)).Result;
            // Sessions keeps what the server computed for this session, so the client's parsed
            // values can be compared field by field.
            var sent = _server.Sessions[session].Result;
            Assert.Equal(sent["url"], up.Url);
            Assert.Equal(sent["score"], up.Score);
            Assert.Equal(sent["points"], up.Points);
            Assert.Equal(sent["tier"], up.Tier);
            Assert.Equal(sent["verified"], up.Verified);
            Assert.Equal(sent["better"], up.Better);
            var parts = (Dictionary<string, object>)sent["parts"];
            // Parts must arrive in this order, and each value must equal the server's part under
            // the same key.
            Assert.Equal(new[] { "gpu", "cpu", "ram", "monitor", "storage" }, up.Parts.Select(p => p.Key));
            Assert.Equal(up.Parts.Select(p => (object)p.Value), up.Parts.Select(p => parts[p.Key]));
            // How many fps entries and tips there are depends on the report, so only ranges are
            // checked. The tip count must also match the server's.
            Assert.InRange(up.Fps.Count, 0, 4);
            Assert.Equal(((List<object>)sent["tips"]).Count, up.Tips.Count);
            Assert.InRange(up.Tips.Count, 1, 3);
        }

        [Fact]
        public void LinkStartOpensTheSessionSendsTheReportAndCloses()
        {
            string session = Api.CreateSession().Result;
            // The link is quoted so it reaches the program as one argument. The program must open
            // the session, send the report and exit with 0 on its own.
            Assert.Equal(0, Repo.Run("\"pelrivia://scan?s=" + session + "\"", 120, "RMS_API", _server.Address));
            Assert.True(_server.Sessions[session].Opened);
            var report = Json.Parse(_server.Sessions[session].Report);
            Assert.Equal("AMD Ryzen 5 5600X 6-Core Processor", ((Dictionary<string, object>)report["Cpu"])["Name"]);
        }

        [Fact]
        public void ASendErrorIsShownAndTryAgainSendsAndOpensTheResult()
        {
            // A stand-in xdg-open that records the address it was handed.
            string bin = Repo.TempDir(), opened = Path.Combine(bin, "opened");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            var errorField = typeof(ScannerForm).GetField("_error", BindingFlags.NonPublic | BindingFlags.Instance);
            string error = null;
            try
            {
                Repo.OnForm(() => new ScannerForm(null), async form =>
                {
                    // A path the server does not serve makes the send fail with a 404 while the
                    // window stays open.
                    Environment.SetEnvironmentVariable("RMS_API", _server.Address + "/elsewhere");
                    await Repo.Press(form, "See my report");
                    // _error is read by reflection every 100 ms for up to 30 s, because it is set
                    // some time after the click returns.
                    for (int i = 0; i < 300 && error == null; i++, await System.Threading.Tasks.Task.Delay(100))
                        error = (string)errorField.GetValue(form);
                    Environment.SetEnvironmentVariable("RMS_API", _server.Address);
                    // With RMS_API restored, Try again must send and then open the result address
                    // through xdg-open, which writes it to the opened file.
                    await Repo.Press(form, "Try again");
                    for (int i = 0; i < 300 && !File.Exists(opened); i++) await System.Threading.Tasks.Task.Delay(100);
                });
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            Assert.Equal("Unexpected response from the server (404).", error);
            // Exactly one session has a result, so the failed attempt left none.
            var sent = _server.Sessions.Values.Single(x => x.Result != null);
            Assert.Contains("RTX 3060", sent.Report);
            Assert.Equal(sent.Result["url"], File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void ServerErrorsAreShownInTheUsersWords()
        {
            string json = Json.Serialize(new ScanReport { Cpu = new CpuInfo() });
            string session = Api.CreateSession().Result;
            Api.Upload(session, json).Wait();
            var used = Assert.Throws<AggregateException>(() => Api.Upload(session, json).Wait());
            Assert.Equal("This scan was already sent. Click Scan on the site again.", used.InnerException.Message);

            // A session id the server never issued.
            var unknown = Assert.Throws<AggregateException>(() => Api.Upload("0000000000000000", json).Wait());
            Assert.Equal("Scan session not found. Click Scan on the site again.", unknown.InnerException.Message);

            Environment.SetEnvironmentVariable("RMS_API", _server.Address + "/elsewhere");
            var page = Assert.Throws<AggregateException>(() => Api.CreateSession().Wait());
            Assert.Equal("Unexpected response from the server (404).", page.InnerException.Message);
        }
    }
}
