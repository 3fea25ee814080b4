/*
 * Tests of the app's core services: the SQLite schema made at start, page navigation and its
 * transition throttle, the analytics tracker that turns named events into hit strings, the helper
 * that builds result sections, and the HTTP factory's outcome reporting. The helper and HTTP tests
 * call their classes directly. The others first start the scene against the in-process config
 * server. Hits are read through the harness, which runs two frames and copies the dispatched list
 * under its lock, so hits queued from worker threads appear only once frames have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Jalvevan.UI.Animation;
using Jalvevan.Analytics;
using Jalvevan.Result;
using Jalvevan.Server.Config.Generated;
using Jalvevan.SharedSuite;
using Jalvevan.SharedSuite.Generated;
using SQLite;
using UnityEngine;
using Xunit;

namespace Jalvevan.Tests
{
    public class CoreTests : AppTest
    {
        [Fact]
        public void StartCreatesTablesAndTheirColumns()
        {
            Start(Servers.ConfigUrl);
            // The database sits in the per-test data folder the harness points the app at, so each
            // test sees a schema made by this start.
            using (SQLiteConnection db = new SQLiteConnection(Path.Combine(DataDir, "jalvevan.db")))
            {
                // Checks one column as well as the tables, so a table lacking the secondary
                // servers column fails even though the table exists.
                Assert.Contains(db.GetTableInfo("JalvevanResult"), c => c.Name == "downloadSecondaryServers");
                Assert.NotEmpty(db.GetTableInfo("FavoriteServer"));
                Assert.NotEmpty(db.GetTableInfo("JSONResult"));
            }
        }

        [Fact]
        public void NavigationSlidesBetweenPages()
        {
            Start(Servers.ConfigUrl);
            GameObject gauge = Find("Gauge");
            // Do clears the throttle before clicking, so this click does start the transition to
            // Results.
            Do("click ResultsButton");
            // A second transition within 400 ms of the last one is dropped.
            NavigationManager.TransitionTo(Pages.ServerSelection);
            Settle();
            Assert.Equal("Results", CurrentPage);
            Assert.False(gauge.activeSelf);

            Do("click Back");
            Settle();
            Assert.Equal("Gauge", CurrentPage);
            Assert.True(gauge.activeSelf);

            // Back from Gauge, the first page, has nowhere to go and leaves Gauge shown.
            NavigationManager.Back();
            Settle();
            Assert.Equal("Gauge", CurrentPage);
            Assert.True(gauge.activeSelf);
        }

        [Fact]
        public void TrackerTurnsEventsIntoHits()
        {
            Start(Servers.ConfigUrl);
            AnalyticsFactory.addEvent("beginTest", new Dictionary<string, string>
            {
                { "ispId", "7" }, { "ispName", "Isp" }, { "serverId", "2" }, { "serverName", "Brussels" },
                { "serverLocation", "BE" }, { "serverSelectMethod", "auto" }
            });
            // Each attribute key maps to its own custom dimension, from ispId as cd8 through
            // serverSelectMethod as cd17, and the event adds its own metric set to 1.
            Assert.Contains("event category=Jalvevan action=Test Begin label= cd8=7 cd9=Isp cd11=2 cd12=Brussels cd16=BE cd17=auto cm9=1", Hits);

            // Unknown names give no hit, but their attributes stay for later events.
            int before = Hits.Count;
            AnalyticsFactory.addEvent("failUploadTest", new Dictionary<string, string> { { "serverId", "3" } });
            Assert.Equal(before, Hits.Count);
            // completeTest passes no attributes, so every dimension in its hit comes from stored
            // ones, including serverId 3 from the event that sent nothing.
            AnalyticsFactory.addEvent("completeTest");
            Assert.Contains("event category=Jalvevan action=Test Complete - On Device label= cd8=7 cd9=Isp cd11=3 cd12=Brussels cd16=BE cd17=auto cm12=1", Hits);

            AnalyticsFactory.addEvent("openScreen", new Dictionary<string, string> { { "screenName", "results" }, { "installDate", "d1" } });
            // Screen views use their own format and carry only their own attributes, not the
            // stored event dimensions.
            Assert.Equal("screen name=results cd18=d1", Hits.Last());

            // The results go to their custom metrics.
            AnalyticsFactory.addEvent("uploadTest", new Dictionary<string, string> { { "resultDownload", "10" }, { "resultUpload", "20" }, { "resultPing", "5" } });
            // This hit carries the result metrics and its count but none of the stored dimensions.
            Assert.Equal("event category=Jalvevan action=Test Complete - Uploaded label= cm1=10 cm2=20 cm3=5 cm8=1", Hits.Last());

            // Messages and timings added from worker threads while frames send the hits are all sent.
            AnalyticsTrackerGA tracker = (AnalyticsTrackerGA)AnalyticsFactory.Tracker;
            // The barrier releases all four threads at once, so their adds overlap each other and
            // the frames below.
            Barrier together = new Barrier(4);
            Thread[] loggers = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                together.SignalAndWait();
                for (int i = 0; i < 2000; i++)
                {
                    tracker.addTiming("worker", "step", i);
                }
                for (int i = 0; i < 2000; i++)
                {
                    tracker.logMessage("worker message");
                }
            })).ToArray();
            Array.ForEach(loggers, t => t.Start());
            // Frames keep sending hits while the workers are still adding, so sending and adding
            // run at the same time.
            while (loggers.Any(t => t.IsAlive))
            {
                Frames(1);
            }
            List<string> hits = Hits;
            // Four threads each log 2000 messages and 2000 timings, so exactly 8000 of each must
            // arrive, none lost and none doubled.
            Assert.Equal(8000, hits.Count(h => h.Contains("action=worker message")));
            Assert.Equal(8000, hits.Count(h => h.StartsWith("timing category=worker")));
        }

        [Fact]
        public void HelperBuildsResultSections()
        {
            settingsConfig config = new settingsConfig
            {
                tag = "t", downloadThreadCount = 4, uploadThreadCount = 2,
                dynamic = new settingsConfigDynamic { endReportEnabled = true, stopCount = 10, enableDownloadConnScaling = true, downloadMaxConnections = 8 }
            };
            settingsServersServer server = new settingsServersServer { id = "5" };
            // One second past the Unix epoch, given in local time. retrievedAt is expected in
            // milliseconds since the epoch, so it reads 1000.
            DateTime at = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).ToLocalTime();
            ResultConfig rc = ResultDataCollectorHelper.CreateResultConfig(at, GlobalTestConfiguration.SelectedServerMethod.manual,
                server, config, new settingsClient { ip = "1.2.3.4" });
            Assert.Equal("1000", rc.retrievedAt);
            Assert.Equal("manual", rc.server.selectionMethod);
            Assert.Equal("1.2.3.4", rc.externalIp);
            // With endReportEnabled true the stop section exists but only reporting is on. Scaling
            // appears for download, where it is enabled, and upload uses its thread count as start
            // connections.
            Assert.False(rc.stop.stopEnabled);
            Assert.True(rc.stop.reportEnabled);
            Assert.Equal(10, rc.stop.stopCount);
            Assert.Equal(8, rc.download.scaling.maxConnections);
            Assert.Null(rc.upload.scaling);
            Assert.Equal(2, rc.upload.startConns);
            config.dynamic.endReportEnabled = false;
            // With endReportEnabled false the stop section is left out entirely, even though
            // stopCount is still set.
            Assert.Null(ResultDataCollectorHelper.CreateResultConfig(at, default, server, config, new settingsClient()).stop);

            Reading reading = new Reading { bytes = 100, elapsed = 2, bandwidth = 50, numConnections = 3 };
            // The extra JSON string's keys follow the reading's own, so bytes appears twice and
            // conns holds two entries. finalConns under scaling is the reading's 3 connections.
            JSONObject json = ResultDataCollectorHelper.CreateResultThroughputJSON(5, reading, new ConnectionScaling(true, 1, 8), "{\"conns\":[1,2],\"bytes\":7}");
            Assert.Equal(new[] { "bytes", "elapsed", "speed", "conns", "bytes", "scaling" }, json.keys);
            Assert.Equal(50, json["speed"].i);
            Assert.Equal(2, json["conns"].Count);
            Assert.Equal(3, json["scaling"]["finalConns"].i);

            reading.dynamicStop = new DynamicStopReading { stopped = true, bytes = 60, elapsed = 1, bandwidth = 60 };
            // With a default ConnectionScaling and an extra string that is not JSON, neither
            // scaling nor extra keys appear. The early stop adds a stop section built from the
            // dynamic reading.
            json = ResultDataCollectorHelper.CreateResultThroughputJSON(5, reading, new ConnectionScaling(), "not json");
            Assert.Equal(new[] { "bytes", "elapsed", "speed", "stop" }, json.keys);
            Assert.Equal(60, json["stop"]["bytes"].i);

            Suite suite = new Session(new HttpFactory()).suite;
            // Without server upload measurement, the client is primary. Once it is enabled and a
            // secondary reading exists, that reading goes under server and server becomes primary.
            JSONObject upload = ResultDataCollectorHelper.CreateUploadSection(5, reading, suite, config);
            Assert.Equal(new[] { "client", "primary" }, upload.keys);
            Assert.Equal("client", upload["primary"].str);
            config.enableServerUploadMeasurement = true;
            reading.secondaryReading = new Reading { bytes = 9 };
            upload = ResultDataCollectorHelper.CreateUploadSection(5, reading, suite, config);
            Assert.Equal(9, upload["server"]["bytes"].i);
            Assert.Equal("server", upload["primary"].str);
        }

        /// <summary>One factory for every request: each takes its own timeout.</summary>
        static readonly HttpFactory Factory = new HttpFactory();

        [Fact]
        public void HttpFactoryReportsOutcomes()
        {
            string base0 = "http://localhost:" + Servers.Ports[0];
            // The upload endpoint answers with the size of the posted body: 4 for abcd.
            IResponse ok = Send(base0 + "/upload", Method.POST, "abcd");
            Assert.True(ok.success());
            Assert.Equal(200, ok.responseCode());
            Assert.Equal("size=4", ok.contentText());
            Assert.StartsWith("text/plain", ok.contentType());
            Assert.Equal(0, ok.error().code);

            // An HTTP error keeps the status as both response code and error code, with the reason
            // phrase as its description.
            IResponse missing = Send(base0 + "/nothing", Method.GET, null);
            Assert.False(missing.success());
            Assert.Equal(404, missing.responseCode());
            Assert.Equal(404, missing.error().code);
            Assert.Equal("Not Found", missing.error().description);

            // A refused connection has no status, so both codes are -1 and the body reads as an
            // empty string.
            IResponse refused = Send("http://localhost:" + Servers.FreePort() + "/latency.txt", Method.GET, null);
            Assert.False(refused.success());
            Assert.Equal(-1, refused.responseCode());
            Assert.Equal(-1, refused.error().code);
            Assert.False(string.IsNullOrEmpty(refused.error().description));
            Assert.Equal("", refused.contentText());

            // Port 2 answers pings 40 ms late: a 5 ms timeout ends the request first.
            IResponse late = Send("http://localhost:" + Servers.Ports[1] + "/latency.txt", Method.GET, null, 5);
            Assert.False(late.success());
            Assert.Equal(-1, late.responseCode());
            Assert.Equal(-1, late.error().code);
        }

        /// <summary>One request through the shared factory.</summary>
        static IResponse Send(string url, Method method, string body, long timeout = 5000)
        {
            // Expects send() to call the handler before it returns, since the response is read
            // right after it. The uuid check ties that callback to this request.
            Capture handler = new Capture();
            IRequest request = Factory.createRequest(handler, timeout);
            request.setMethod(method);
            request.setUrl(url);
            if (body != null)
            {
                request.setPostPayload(body, "text/plain");
            }
            request.send();
            Assert.Equal(request.getUuid(), handler.Uuid);
            return handler.Response;
        }

        /// <summary>
        /// Keeps the last completion it was handed, so each handler serves one request.
        /// </summary>
        class Capture : IEventHandler
        {
            public string Uuid;
            public IResponse Response;

            public override void onComplete(string uuid, IResponse response)
            {
                Uuid = uuid;
                Response = response;
            }
        }
    }
}
