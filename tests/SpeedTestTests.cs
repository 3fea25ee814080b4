/*
 * Runs full speed tests against local servers and checks what the app shows, stores, uploads and
 * reports to analytics. Helpers read the three stage headers, the change server link, recorded
 * hits and stored results, and build server entries that point at a local port. One test drives a
 * successful run from the gauge. A second holds the result collector's executor with a gate so
 * that two runs are announced before it starts. A third covers the case of no reachable server and
 * a selected server that refuses connections.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Jalvevan.Analytics;
using Jalvevan.Server.Config.Generated;
using Jalvevan.SharedSuite;
using Jalvevan.Store.DataModel;
using Jalvevan.Util;
using Prime31.MessageKit;
using UnityEngine;
using Xunit;

namespace Jalvevan.Tests
{
    public class SpeedTestTests : AppTest
    {
        static readonly string[] Stages = { "Latency", "Download", "Upload" };

        static TransitionDown Header(string stage)
        {
            return Find(stage).GetComponent<TransitionDown>();
        }

        /// <summary>
        /// Header heights are rounded to three decimals, so positions taken before and after an
        /// animation compare equal despite float noise.
        /// </summary>
        static double[] Heights()
        {
            return Stages.Select(stage => Math.Round(Header(stage).transform.position.y, 3)).ToArray();
        }

        /// <summary>
        /// The link is disabled while a run is in progress and enabled again after it ends, so the
        /// tests use it to detect the end of a run.
        /// </summary>
        static bool LinkEnabled
        {
            get { return Find("ChangeServer").GetComponent<ChangeHostLink>().isLinkEnabled(); }
        }

        static bool Hit(string part)
        {
            return Hits.Exists(h => h.Contains(part));
        }

        static JalvevanResult[] Results()
        {
            return GlobalTestConfiguration.Instance.GetResultPersistenceManager().LoadResults(10).ToArray();
        }

        /// <summary>
        /// Builds a server at lat 52, lon 4 whose host and upload url both point at localhost on
        /// the given port; the sponsor text serves as the name too.
        /// </summary>
        static settingsServersServer Server(string id, string sponsor, int port)
        {
            return new settingsServersServer
            {
                id = id, name = sponsor, sponsor = sponsor, lat = "52", lon = "4",
                host = "localhost:" + port, url = "http://localhost:" + port + "/upload"
            };
        }

        /// <summary>
        /// A click tests the server picked by automatic selection (not the 40 ms late one), shows
        /// the header values, stores both records, uploads, and puts a new gauge up; a second click
        /// during the test is ignored.
        /// </summary>
        [Fact]
        public void GaugeClickRunsStoresAndUploadsATest()
        {
            Start(Servers.ConfigUrl);
            // The in-process result server prints each body it receives.
            string output = Output(_ =>
            {
                Do("click Go");
                Assert.False(LinkEnabled);
                // The second click arrives during the run; the single Test Begin hit checked at
                // the end shows that it started nothing.
                Do("click Go");
                Assert.True(RunUntil(() => IsActive("Go(Clone)") && Hit("Test Complete - Uploaded"), 20));
                // A few frames let the header values and the new gauge finish updating before they
                // are read.
                Frames(3);
            });

            // Latency shows a whole number, while download and upload show two decimals.
            Assert.Matches(@"^\d+$", Header("Latency").NumbersValue.text);
            Assert.Matches(@"^\d+\.\d\d$", Header("Download").NumbersValue.text);
            Assert.Matches(@"^\d+\.\d\d$", Header("Upload").NumbersValue.text);
            Assert.True(LinkEnabled);
            Assert.False(Find("Go(Clone)").GetComponent<GaugeComponentAnim>().IsFirstTime);

            JalvevanResult result = Assert.Single(Results());
            Assert.True(result.Download > 0 && result.Upload > 0);
            Assert.True(Guid.TryParse(result.Guid, out _));
            settingsServersServer chosen = GlobalTestConfiguration.Instance.GetAutoSelectedServer();
            // Server 2 is the late one that automatic selection avoids. The stored record copies
            // the chosen server's id, name, sponsor and url.
            Assert.NotEqual("2", chosen.id);
            Assert.Equal(chosen.id, result.ServerId.ToString());
            Assert.Equal(chosen.name, result.ServerName);
            Assert.Equal(chosen.sponsor, result.Sponsor);
            Assert.Equal(chosen.url, result.ServerUrl);

            // The JSON record shares the result's Guid, has every section filled and has no
            // exceptions.
            JSONResult json = Assert.Single(GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager().LoadResults(10));
            Assert.Equal(result.Guid, json.Guid);
            foreach (string section in new[] { json.App, json.Device, json.User, json.Config, json.Start, json.Latency,
                json.Download, json.Upload, json.PacketLoss, json.End })
            {
                Assert.False(string.IsNullOrEmpty(section));
            }
            Assert.Null(json.Exceptions);

            // Exactly one uploaded body is printed. Its JSON starts at the first brace after the
            // "result from " prefix.
            string line = Assert.Single(output.Split('\n'), l => l.StartsWith("result from "));
            using (JsonDocument body = JsonDocument.Parse(line.Substring(line.IndexOf('{'))))
            {
                Assert.Equal(result.Guid, body.RootElement.GetProperty("guid").GetString());
                foreach (string section in new[] { "app", "device", "user", "config", "start", "end", "latency", "download", "upload", "packetLoss" })
                {
                    Assert.Equal(JsonValueKind.Object, body.RootElement.GetProperty(section).ValueKind);
                }
            }

            Assert.True(Hit("category=serverSearch action=findServerSuccess label=" + chosen.id));
            Assert.Single(Hits, h => h.Contains("Test Begin") && h.Contains(chosen.sponsor));
            Assert.Single(Hits, h => h.Contains("Test Complete - On Device") && h.Contains(chosen.sponsor));
        }

        /// <summary>
        /// Two runs announced before the collector's first base task has started each keep their own
        /// record.
        /// </summary>
        [Fact]
        public void RunsAnnouncedTogetherKeepTheirOwnRecords()
        {
            Start(Servers.ConfigUrl);
            GlobalTestConfiguration.Instance.SetSelectedServer(Server("1", "Working", Servers.Ports[0]));
            // Reflection reaches the private resultCollector of the Global object and that
            // collector's executor, so work can be queued ahead of the collector.
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            object collector = typeof(GlobalConfiguration).GetField("resultCollector", field).GetValue(Find("Global").GetComponent<GlobalConfiguration>());
            var executor = (Executors.IExecutor)collector.GetType().GetField("executor", field).GetValue(collector);
            using (ManualResetEventSlim gate = new ManualResetEventSlim())
            {
                // Gate occupies the executor until Set, so both TestRunnerReady messages are
                // posted before any collector work starts.
                executor.Submit(new Gate(gate));
                TestRunner first = new TestRunner();
                TestRunner second = new TestRunner();
                MessageKit<TestRunner>.post((int)Notifications.TestRunnerReady, first);
                MessageKit<TestRunner>.post((int)Notifications.TestRunnerReady, second);
                gate.Set();

                var records = GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager();
                Assert.True(RunUntil(() => records.LoadResults(10).Count() == 2, 10));
                // The Guids are sorted on both sides because the order in which the records are
                // written is not fixed.
                Assert.Equal(new[] { first.TestGuid, second.TestGuid }.OrderBy(g => g), records.LoadResults(10).Select(r => r.Guid).OrderBy(g => g));
            }
        }

        /// <summary>
        /// Blocks the executor thread it runs on until the gate is set. The 10 second limit makes
        /// Call return false instead of waiting forever.
        /// </summary>
        class Gate : Executors.ICallable<bool>
        {
            readonly ManualResetEventSlim gate;

            public Gate(ManualResetEventSlim gate)
            {
                this.gate = gate;
            }

            public bool Call()
            {
                return gate.Wait(10000);
            }
        }

        /// <summary>
        /// No reachable server (the override names a refusing port): the header, gauge and link go
        /// back to the fresh state. A selected server that refuses wins over a working favourite,
        /// fails with failTest, and the failed run's upload to a refusing url reports its error.
        /// </summary>
        [Fact]
        public void FailuresPutTheGaugeBackAndReportTheError()
        {
            // A copy of the config sends result uploads to a free port instead of the result
            // server.
            int uploadPort = Servers.FreePort();
            Directory.CreateDirectory(DataDir);
            string config = Path.Combine(DataDir, "config.xml");
            File.WriteAllText(config, File.ReadAllText(Servers.ConfigPath)
                .Replace("localhost:" + Servers.Ports[0] + "/results", "localhost:" + uploadPort + "/results"));
            // The second Start argument names another free local port as the server host.
            Start(new Uri(config).AbsoluteUri, "localhost:" + Servers.FreePort());
            double[] heights = Heights();

            Do("click Go");
            // Frames of 1 ms, so the failure comes before the 0.3 s move down ends; the header goes back to where it started.
            for (int i = 0; i < 2000 && Header("Latency").movedDownAlready; i++)
            {
                Thread.Sleep(5);
                EngineHost.Frame(0.001f);
            }
            // The header heights must equal those recorded before the click.
            Assert.Equal(heights, Heights());
            Assert.True(RunUntil(() => Hit("action=findServerFailure") && LinkEnabled, 10));
            // Once findServerFailure is logged and the link is back, every header is up again and
            // shows "..." at zero alpha, there is no new gauge and nothing is stored.
            Frames(3);
            foreach (string stage in Stages)
            {
                Assert.False(Header(stage).movedDownAlready);
                Assert.Equal("...", Header(stage).NumbersValue.text);
                Assert.Equal(0f, Header(stage).NumbersValue.alpha);
            }
            Assert.False(IsActive("Go(Clone)"));
            Assert.Empty(Results());

            // The favourite and the selection are set directly; the run then goes to the selected
            // Refuser.
            GlobalTestConfiguration.Instance.SetFavoriteServer(Server("1", "Working", Servers.Ports[0]));
            GlobalTestConfiguration.Instance.SetSelectedServer(Server("7", "Refuser", Servers.FreePort()));
            Do("click Go");
            Assert.True(RunUntil(() => Hit("action=Test Fail") && LinkEnabled, 10));
            Assert.Contains(Hits, h => h.Contains("action=Test Fail") && h.Contains("stage failed") && h.Contains("Refuser"));
            // The wait ends once the message attribute names the upload port.
            Assert.True(RunUntil(() => AnalyticsFactory.Tracker.getAttributeValue("message").Contains(uploadPort.ToString()), 10));
            // Nothing reports completion, the latency header is reset and no result is stored.
            Assert.DoesNotContain(Hits, h => h.Contains("Test Complete"));
            Assert.Equal("...", Header("Latency").NumbersValue.text);
            Assert.False(Header("Latency").movedDownAlready);
            Assert.False(IsActive("Go(Clone)"));
            Assert.Empty(Results());
        }
    }
}
