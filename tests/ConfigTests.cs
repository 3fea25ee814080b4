/*
 * Tests of how the app loads its configuration. Each test starts the scene against the in-process
 * servers' config URL, a file URL, or a port that refuses connections, then reads the parsed
 * servers, client and options back through the global configuration singleton. Reload imitates the
 * debug page: it writes both URLs into PlayerPrefs, posts the reload message and waits for either
 * a changed update token or the error dialog. Outcomes are checked through the error dialog, the
 * Go button, the current page and the analytics hits that failed loads leave.
 */
using System;
using System.IO;
using Jalvevan.Store.DataModel;
using Prime31.MessageKit;
using UnityEngine;
using Xunit;

namespace Jalvevan.Tests
{
    public class ConfigTests : AppTest
    {
        /// <summary>
        /// Read again on every use, because the harness sets the singleton's backing field to null
        /// between tests, so a kept reference would belong to an earlier test.
        /// </summary>
        static GlobalTestConfiguration Config
        {
            get { return GlobalTestConfiguration.Instance; }
        }

        /// <summary>
        /// The port was bound and released at once, so nothing listens on it and a load fails with
        /// a refused connection. Each read picks a new port.
        /// </summary>
        static string Unreachable
        {
            get { return "http://localhost:" + Servers.FreePort() + "/config.php"; }
        }

        /// <summary>Stores the URLs as the debug page does, posts 40 (reload) and waits for the outcome.</summary>
        static void Reload(string configUrl, string serverUrl, bool fails)
        {
            // The reload message carries no URLs, so they have to be in PlayerPrefs before it is
            // posted.
            PlayerPrefs.SetString("configUrl", configUrl);
            PlayerPrefs.SetString("serverUrl", serverUrl);
            // The token is taken before posting so a successful load shows up as a change to it. A
            // failure is waited on through the error dialog instead.
            string token = Config.UpdateToken;
            MessageKit.post(40);
            // Waits up to 10 seconds of frames. The three frames after it let the page or dialog
            // swap finish before the dialog and the Go button are checked against each other.
            Assert.True(RunUntil(() => fails ? ErrorDialogShown : Config.UpdateToken != token, 10));
            Frames(3);
            Assert.Equal(fails, ErrorDialogShown);
            Assert.Equal(!fails, IsActive("Go"));
        }

        [Fact]
        public void ServedConfigReachesTheApp()
        {
            // The served config lists three servers with ids 1 to 3, on the ports that Servers
            // wrote into its copy of config.xml.
            Start(Servers.ConfigUrl);
            Assert.False(ErrorDialogShown);
            var servers = Config.GetServers().server;
            Assert.Equal(3, servers.Length);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((i + 1).ToString(), servers[i].id);
                Assert.Equal("localhost:" + Servers.Ports[i], servers[i].host);
            }
            Assert.Equal("127.0.0.1", Config.GetServerConfigClient().ip);
            Assert.Equal("Loopback Broadband", Config.GetServerConfigClient().isp);
            Assert.Equal(8, Config.GetServerConfigOptions().dynamic.downloadMaxConnections);
            Assert.Equal("http://localhost:" + Servers.Ports[0] + "/results", Config.GetResultUploadConfig().url);
            // The location comes from the client section's latitude and longitude, with its source
            // marked as IP.
            GPSLocation location = Config.Location;
            Assert.Equal(52.3676, location.latitude);
            Assert.Equal(4.9041, location.longitude);
            Assert.Equal((int)GPSLocation.LocationSource.LOCATION_SOURCE_IP, location.locationSrc);
        }

        /// <summary>A client latitude that does not parse leaves no location; the next good load sets it.</summary>
        [Fact]
        public void FileUrlLoadsConfig()
        {
            // The copy differs from the served config only in a latitude that does not parse as a
            // number.
            string file = Path.Combine(DataDir, "config.xml");
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(file, File.ReadAllText(Servers.ConfigPath).Replace("lat=\"52.3676\" lon=\"4.9041\" isp", "lat=\"north\" lon=\"4.9041\" isp"));
            // AbsoluteUri turns the temp path into a file URL, so the same loader reads the copy
            // from disk.
            Start(new Uri(file).AbsoluteUri);
            Assert.False(ErrorDialogShown);
            Assert.Equal(3, Config.GetServers().server.Length);
            Assert.Equal("localhost:" + Servers.Ports[2], Config.GetServers().server[2].host);
            Assert.Equal("0.0.0.0", Config.GetServerConfigClient().ip);
            Assert.Null(Config.Location);

            Reload(Servers.ConfigUrl, "", false);
            Assert.Equal(52.3676, Config.Location.latitude);
        }

        /// <summary>
        /// Each failure shows the error dialog in place of the page; the next good load (message 40)
        /// dismisses it and brings the page back. A good override leaves one server at its address.
        /// </summary>
        [Fact]
        public void FailedLoadsShowErrorDialogUntilAGoodReload()
        {
            // The connection is refused, so Start returns once the error dialog is up, with no
            // servers loaded and a hit recording the failure.
            Start(Unreachable);
            Assert.True(ErrorDialogShown);
            Assert.False(IsActive("Go"));
            Assert.Null(Config.GetServers());
            Assert.Contains(Hits, h => h.Contains("Could not load config"));

            Reload(Servers.ConfigUrl, "", false);
            Assert.Equal("Gauge", CurrentPage);
            Assert.Equal(3, Config.GetServers().server.Length);

            // A file that is not XML fails at parsing rather than fetching and leaves its own hit
            // text.
            string bad = Path.Combine(DataDir, "bad.xml");
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(bad, "this is not xml");
            Reload(new Uri(bad).AbsoluteUri, "", true);
            Assert.Contains(Hits, h => h.Contains("bad config document"));

            // A host:port override replaces the configured list with one server whose upload URL
            // is built from that address.
            string server = "localhost:" + Servers.Ports[2];
            Reload(Servers.ConfigUrl, server, false);
            var servers = Config.GetServers().server;
            Assert.Single(servers);
            Assert.Equal(server, servers[0].host);
            Assert.Equal("http://" + server + "/upload", servers[0].url);

            // A bare host with no port is reported as a malformed override and fails the load like
            // a bad document.
            Reload(Servers.ConfigUrl, "localhost", true);
            Assert.Contains(Hits, h => h.Contains("malformed server override"));
        }

        /// <summary>
        /// Message 17 (leaving the debug page) reloads with its URLs; a reload started while another
        /// is in flight cancels the older one, whose failure is never reported.
        /// </summary>
        [Fact]
        public void DebugReloadCancelsTheOlderLoad()
        {
            Start(Servers.ConfigUrl);
            string server = "localhost:" + Servers.Ports[1];
            // Both messages go out in the same frame, so the unreachable load is still in flight
            // when the second one, with its one-server override, starts.
            MessageKit<string, string>.post(17, Unreachable, null);
            MessageKit<string, string>.post(17, Servers.ConfigUrl, server);
            Assert.True(RunUntil(() => Config.GetServers().server.Length == 1, 10));
            // The extra twenty frames give a late failure of the first load time to surface. It
            // must appear neither as a dialog nor as a hit.
            Frames(20);
            Assert.Equal(server, Config.GetServers().server[0].host);
            Assert.False(ErrorDialogShown);
            Assert.DoesNotContain(Hits, h => h.Contains("Could not load config"));
        }
    }
}
