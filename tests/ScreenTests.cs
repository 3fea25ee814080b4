/*
 * Drives the app's screens end to end through text commands such as "click", "row" and "column",
 * then checks the current page, list rows, stored results and analytics hits. Small helpers read
 * list columns, open the server and results pages, and seed the result store through Save after
 * Start. The tests cover server list sorting and selection, a favourite that survives a restart,
 * result totals and ordering, the detail page, deletion and sharing, and CSV export in German.
 * Wherever a list fills or a test run finishes asynchronously, the test waits through RunUntil
 * with a limit in seconds.
 */
using System;
using System.IO;
using System.Linq;
using Endgame;
using Jalvevan.Analytics;
using Jalvevan.Store.DataModel;
using TMPro;
using UnityEngine;
using Xunit;

namespace Jalvevan.Tests
{
    public class ScreenTests : AppTest
    {
        static GlobalTestConfiguration Global
        {
            get { return GlobalTestConfiguration.Instance; }
        }

        /// <summary>
        /// Finds the named scene object and returns its ListView; Unity's GetComponent gives null
        /// when the object has none.
        /// </summary>
        static ListView List(string name)
        {
            return Find(name).GetComponent<ListView>();
        }

        /// <summary>
        /// Reads one sub item's text from every row in display order, so after a column sort the
        /// array follows the sorted order.
        /// </summary>
        static string[] Column(string list, int column)
        {
            return List(list).Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        /// <summary>
        /// Opens server selection and waits up to 5 seconds for all three configured servers,
        /// because the list may fill after the page switch.
        /// </summary>
        void OpenServers()
        {
            Do("click ChangeServer");
            Settle();
            Assert.Equal("ServerSelection", CurrentPage);
            Assert.True(RunUntil(() => List("ServerList").Items.Count == 3, 5));
        }

        void OpenResults()
        {
            Do("click ResultsButton");
            Settle();
            Assert.Equal("Results", CurrentPage);
        }

        /// <summary>
        /// Settle after the command means CurrentPage is read only after any page change has
        /// happened.
        /// </summary>
        void Open(string line)
        {
            Do(line);
            Settle();
        }

        /// <summary>
        /// Writes one result straight to the persistence manager and returns it. StartedDate is
        /// noon UTC minus daysAgo days, so Save(2), Save(1) and Save(0) fall on three consecutive
        /// days whatever order they are saved in. Upload is always half the download, and latency
        /// and server fields are fixed.
        /// </summary>
        static JalvevanResult Save(int daysAgo, long download, Action<JalvevanResult> more = null)
        {
            JalvevanResult r = new JalvevanResult
            {
                Guid = Guid.NewGuid().ToString(),
                StartedDate = DateTime.UtcNow.Date.AddHours(12).AddDays(-daysAgo),
                Download = download,
                Upload = download / 2,
                Latency = 12000,
                ServerName = "Gent, Oost",
                Sponsor = "Schelde Link",
            };
            // The optional callback sets extra fields before the single SaveResult call, so
            // samples, packet counts and coordinates are stored with the record.
            more?.Invoke(r);
            Global.GetResultPersistenceManager().SaveResult(r);
            return r;
        }

        [Fact]
        public void ServerListSortsAndPickedServerIsTested()
        {
            Start(Servers.ConfigUrl);
            OpenServers();
            // Before any sort the rows are in the order Tulip Net, Gaufre Telecom, Spree Fiber,
            // and column 2 holds the distance.
            Assert.Equal(new[] { "Tulip Net", "Gaufre Telecom", "Spree Fiber" }, Column("ServerList", 0));
            // Amsterdam to Berlin is about 576 km: the row shows miles.
            Assert.Equal("357 miles", Column("ServerList", 2)[2]);

            // The first click on column 0 sorts the names ascending, and a second click on the
            // same column reverses that order.
            Do("column ServerList 0");
            Assert.Equal(new[] { "Gaufre Telecom", "Spree Fiber", "Tulip Net" }, Column("ServerList", 0));
            Do("column ServerList 0");
            Assert.Equal(new[] { "Tulip Net", "Spree Fiber", "Gaufre Telecom" }, Column("ServerList", 0));

            // Sorted rows keep their server: row 2 is now Gaufre Telecom (id 2, the slow one auto selection avoids).
            Open("row ServerList 2");
            Assert.Equal("2", Global.GetSelectedServer().id);
            // Selecting a row records an analytics hit labelled with the server id.
            Assert.Contains(Hits, h => h.Contains("action=selectServer label=2"));
            Assert.Equal("Gauge", CurrentPage);

            Do("click Go");
            // The run is asynchronous, so the test waits up to 20 seconds for a stored result and
            // then checks that it used the picked server 2.
            Assert.True(RunUntil(() => Global.GetResultPersistenceManager().LoadResults(1).Any(), 20));
            Assert.Equal(2, Global.GetResultPersistenceManager().LoadResults(1).Single().ServerId);
        }

        [Fact]
        public void FavouriteTogglesSurvivesRestartAndAutoSelectClearsIt()
        {
            Start(Servers.ConfigUrl);
            OpenServers();
            // Row 1 is Gaufre Telecom, id 2. The first icon click fills the icon and stores the
            // favourite; the second clears both and empties the favourite store.
            Do("row ServerList 1 icon");
            Assert.Equal("icon_filled", List("ServerList").Items[1].ImageKey);
            Assert.Equal("2", Global.GetFavoriteServer().id);
            Do("row ServerList 1 icon");
            Assert.Null(Global.GetFavoriteServer());
            Assert.Empty(Global.GetFavoriteServerPersistenceManager().LoadResults(1));
            Assert.Equal("icon", List("ServerList").Items[1].ImageKey);
            // A third click marks it again, so the restart below can show the favourite being read
            // back from storage.
            Do("row ServerList 1 icon");

            Restart();
            Assert.Equal("2", Global.GetFavoriteServer().id);
            // A test from the gauge goes to the favourite (the slow server auto selection avoids).
            Do("click Go");
            // Waiting for Go(Clone) as well makes sure the gauge is back before the server page is
            // opened.
            Assert.True(RunUntil(() => Global.GetResultPersistenceManager().LoadResults(1).Any() && IsActive("Go(Clone)"), 20));
            Assert.Equal(2, Global.GetResultPersistenceManager().LoadResults(1).Single().ServerId);
            OpenServers();
            Assert.Equal(new[] { "icon", "icon_filled", "icon" }, List("ServerList").Items.Cast<ListViewItem>().Select(i => i.ImageKey));

            // Another server's icon moves the favourite: one filled icon, one stored favourite.
            Do("row ServerList 0 icon");
            Assert.Equal(new[] { "icon_filled", "icon", "icon" }, List("ServerList").Items.Cast<ListViewItem>().Select(i => i.ImageKey));
            // Single on LoadResults(5) shows that moving the favourite leaves one stored entry,
            // not one for each clicked server.
            Assert.Equal("1", Global.GetFavoriteServerPersistenceManager().LoadResults(5).Single().ServerId);

            // In the unsorted list, row 2 is server 3.
            Open("row ServerList 2");
            Assert.Equal("3", Global.GetSelectedServer().id);
            OpenServers();
            // Auto selection clears both the favourite and the selected server, empties the
            // favourite store, logs selectServerAuto and returns to the gauge; after reopening, no
            // icon is filled.
            Open("click AutoSelect");
            Assert.Null(Global.GetFavoriteServer());
            Assert.Null(Global.GetSelectedServer());
            Assert.Empty(Global.GetFavoriteServerPersistenceManager().LoadResults(1));
            Assert.Contains(Hits, h => h.Contains("action=selectServerAuto"));
            Assert.Equal("Gauge", CurrentPage);
            OpenServers();
            Assert.All(List("ServerList").Items.Cast<ListViewItem>(), i => Assert.Equal("icon", i.ImageKey));
        }

        [Fact]
        public void ResultsPageShowsTotalsAndNewestFirst()
        {
            Start(Servers.ConfigUrl);
            // Results are saved out of date order (two days ago, today, one day ago), so newest
            // first has to come from sorting by date, not from insertion order. The old result
            // also carries throughput samples, to check that they are stored.
            JalvevanResult old = Save(2, 1000000, r =>
            {
                r.DownloadSamples = new[] { new ThroughputSample(500, 62500) };
                r.UploadSamples = new[] { new ThroughputSample(250, 9000), new ThroughputSample(500, 20000) };
            });
            JalvevanResult newest = Save(0, 4500000);
            JalvevanResult middle = Save(1, 2000000);
            OpenResults();
            // Shown speed is download × 8 / 1,000,000: 4,500,000 gives 36.00, 2,000,000 gives
            // 16.00 and 1,000,000 gives 8.00. Highest is therefore 36.00, and Average is (36 + 16
            // + 8) / 3 = 20.00.
            Assert.Equal("3", Text("Total"));
            Assert.Equal("36.00", Text("Highest"));
            Assert.Equal("20.00", Text("Average"));
            Assert.True(RunUntil(() => List("ResultsList").Items.Count == 3, 5));
            // Each row's Tag holds its result, so row order is checked by Id: newest, middle, old.
            Assert.Equal(new[] { newest.Id, middle.Id, old.Id },
                List("ResultsList").Items.Cast<ListViewItem>().Select(i => ((JalvevanResult)i.Tag).Id));
            Assert.Equal(new[] { "36.00", "16.00", "8.00" }, Column("ResultsList", 1));
            // Column 0 shows the start date in the format "MMM dd, yyyy H:mm".
            Assert.Equal(newest.StartedDate.ToString("MMM dd, yyyy H:mm"), Column("ResultsList", 0)[0]);

            // The throughput samples come back from the database.
            JalvevanResult stored = Global.GetResultPersistenceManager().LoadResults(3).Single(r => r.Id == old.Id);
            // The samples round-trip: the single download sample keeps its 62500 total bytes, and
            // the two upload samples keep elapsed times 250 and 500 in order.
            Assert.Equal(62500, Assert.Single(stored.DownloadSamples).getTotalBytes());
            Assert.Equal(new long[] { 250, 500 }, stored.UploadSamples.Select(sample => sample.getElapsedTimeMillis()));
        }

        [Fact]
        public void DetailShowsExtraServersAndPacketLoss()
        {
            Start(Servers.ConfigUrl);
            // The older result sent packets but received none. The newer one loses 10 of 200
            // packets and lists two secondary download servers.
            Save(1, 1000000, r => { r.PacketsSent = 50; r.PacketsReceived = 0; });
            Save(0, 2000000, r =>
            {
                r.PacketsSent = 200;
                r.PacketsReceived = 190;
                r.DownloadSecondaryServers = new[] { new SecondaryServer("Rotterdam", "Maas Net"), new SecondaryServer("Ghent", "Schelde Link") };
            });
            OpenResults();
            Open("row ResultsList 0");
            Assert.Equal("ResultDetail", CurrentPage);
            Assert.True(IsActive("AdditionalServersSection"));
            // The root is kept and checked again on the second detail page, to show that its old
            // rows were removed.
            GameObject root = Find("AdditionalServersRoot");
            Assert.Equal(new[] { "Maas Net", "Schelde Link" },
                root.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "Name").Select(t => t.text));
            // Losing 10 of 200 sent packets is 5%, shown with one decimal as "5.0" next to the
            // packet loss icon.
            Assert.Equal("5.0", Text("Packetloss"));
            Assert.True(IsActive("PacketlossIcon"));
            Assert.False(IsActive("PacketlossQuestionIcon"));

            Open("click Back");
            Open("row ResultsList 1");
            // For the result with no packets received and no secondary servers, the section is
            // hidden, the root has no children, and packet loss shows "..." with the question
            // icon.
            Assert.False(IsActive("AdditionalServersSection"));
            Assert.Equal(0, root.transform.childCount);
            Assert.Equal("...", Text("Packetloss"));
            Assert.True(IsActive("PacketlossQuestionIcon"));
            Assert.False(IsActive("PacketlossIcon"));
        }

        [Fact]
        public void DeleteRemovesResultAndShareCopiesLink()
        {
            Start(Servers.ConfigUrl);
            JalvevanResult kept = Save(1, 1000000);
            JalvevanResult deleted = Save(0, 2000000);
            OpenResults();
            Assert.Equal("2", Text("Total"));
            Open("row ResultsList 0");
            // Deleting from the detail page returns to Results and removes only that record. The
            // list, Total and Highest update; Highest becomes 8.00 from the remaining 1,000,000.
            Open("click Delete");
            Assert.Equal("Results", CurrentPage);
            Assert.Equal(new[] { kept.Id }, Global.GetResultPersistenceManager().LoadResults(10).Select(r => r.Id));
            Assert.True(RunUntil(() => List("ResultsList").Items.Count == 1, 5));
            Assert.Equal(kept.Id, ((JalvevanResult)List("ResultsList").Items[0].Tag).Id);
            Assert.Equal("1", Text("Total"));
            Assert.Equal("8.00", Text("Highest"));
            // After the deletion, the resultId attribute still holds the deleted result's Id.
            Assert.Equal(deleted.Id.ToString(), AnalyticsFactory.Tracker.getAttributeValue("resultId"));
            Assert.Contains("event category=Result Deletion action=deleteResults label=resultDetails", Hits);

            Open("row ResultsList 0");
            Do("click Share");
            // Share copies a link ending in the result's Guid to the system clipboard, records a
            // Sharing hit and shows a toast; resultId then points at the kept result.
            Assert.EndsWith(kept.Guid, GUIUtility.systemCopyBuffer);
            Assert.Contains(Hits, h => h.Contains("category=Sharing"));
            Assert.True(IsActive("Toast"));
            Assert.Equal(kept.Id.ToString(), AnalyticsFactory.Tracker.getAttributeValue("resultId"));
        }

        [Fact]
        public void CsvExportWritesTranslatedHeaderAndEachResult()
        {
            // The language is set before Start, so the CSV header comes out in German.
            SetLanguage("de-DE");
            Start(Servers.ConfigUrl);
            JalvevanResult old = Save(1, 1000000);
            JalvevanResult newest = Save(0, 2000000, r => { r.Latitude = 40.4168; r.Longitude = -3.7038; });
            OpenResults();
            string path = Path.Combine(DataDir, "export.csv");
            TextReader stdin = Console.In;
            try
            {
                // The export reads its target path from standard input. An empty line writes no
                // CSV file, and the second export gets the real path.
                Console.SetIn(new StringReader("\n"));
                Do("click ExportCSV");
                Assert.Empty(Directory.GetFiles(DataDir, "*.csv"));

                Console.SetIn(new StringReader(path + "\n"));
                Do("click ExportCSV");
            }
            finally
            {
                // Restoring the original reader keeps the substituted input from reaching later
                // code.
                Console.SetIn(stdin);
            }
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("Id,Datum,Latenz,Download,Upload,Verbindungstyp,Servername,Breite,Länge,Interne IP,Externe IP", lines[0]);
            // After the header, rows run newest first, each starting with its Guid.
            Assert.Equal(new[] { newest.Guid, old.Guid }, lines.Skip(1).Select(l => l.Split(',')[0]));
            // The server name's comma is replaced and numbers take no decimal comma, so every row keeps eleven columns.
            Assert.All(lines.Skip(1), l => Assert.Equal(11, l.Split(',').Length));
            // Column 7 is the latitude, written with a decimal point.
            Assert.Equal("40.4168", lines[1].Split(',')[7]);
        }
    }
}
