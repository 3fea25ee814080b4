/*
 * Tests of the UI as the host drives it: the hidden debug page and its saved settings, help
 * dialogs, links inside the about text, German translations, and what a pause does to a running
 * test. Each test starts the scene on the served config and uses the host's text commands, which
 * clear the click throttle, click, type, slide, press keys or pick list rows, then run frames.
 * OpenDebugPage and HelpDialog are shared steps that assert where they end up, so a failure points
 * at the step that went wrong.
 */
using System;
using System.Linq;
using Jalvevan.Atomic;
using Jalvevan.Store.DataModel;
using Jalvevan.Util;
using UnityEngine;
using Xunit;

namespace Jalvevan.Tests
{
    public class HostTests : AppTest
    {
        /// <summary>F12 shows the debug link; the link opens the debug page.</summary>
        void OpenDebugPage()
        {
            // The link stays hidden until F12, so it cannot be clicked first.
            Do("key F12");
            Do("click DebugSettingsLink");
            Settle();
            Assert.Equal("DebugSettings", CurrentPage);
        }

        [Fact]
        public void DebugPageSavesUrlsAndScaleAndReloadsConfig()
        {
            Start(Servers.ConfigUrl);
            Assert.Equal(3, GlobalTestConfiguration.Instance.GetServers().server.Length);
            Assert.False(IsActive("DebugSettingsLink"));
            OpenDebugPage();
            string server = "localhost:" + Servers.Ports[2];
            Do("type ConfigUrl " + Servers.ConfigUrl);
            Do("type ServerUrl " + server);
            // The slider's 2.7 is shown and saved as 2, so the multiplier is kept as a whole
            // number.
            Do("slide GaugeScale 2.7");
            Assert.Equal("2", Text("GaugeScaleValue"));
            Do("click Back");
            Settle();

            Assert.Equal("Gauge", CurrentPage);
            Assert.Equal(Servers.ConfigUrl, PlayerPrefs.GetString("configUrl"));
            Assert.Equal(server, PlayerPrefs.GetString("serverUrl"));
            Assert.Equal("2", PlayerPrefs.GetString("configGaugeScaleMultiplier"));
            // The saved multiplier takes effect on the gauge at once: its last number reads 1000.
            Assert.Equal(1000, Gauge.getNumbers().Last());
            // Leaving the page also reloads the config with the typed override, which leaves one
            // server at that address.
            Assert.True(RunUntil(() => GlobalTestConfiguration.Instance.GetServers().server.Length == 1, 10));
            Assert.Equal(server, GlobalTestConfiguration.Instance.GetServers().server[0].host);

            // The saved values come back in the inputs of a page opened after a restart.
            Restart();
            OpenDebugPage();
            Assert.Equal(server, Find("ServerUrl").GetComponent<TMPro.TMP_InputField>().text);
        }

        /// <summary>A help link hides its page, shows the dialog; a click on the dialog restores the page.</summary>
        void HelpDialog(string link, string page, string title, string body)
        {
            Do("click " + link);
            Assert.False(IsActive(page));
            Dialog dialog = Find("Dialog").GetComponent<Dialog>();
            Assert.Equal(title, dialog.Title.text);
            // The body is compared by prefix only, so longer help texts need not be written out in
            // full.
            Assert.StartsWith(body, dialog.Body.text);
            // Clicking the dialog dismisses it, and the page must then be both active and the
            // current page.
            Do("click Dialog");
            Assert.True(IsActive(page));
            Assert.False(IsActive("Dialog"));
            Assert.Equal(page, CurrentPage);
        }

        [Fact]
        public void HelpLinksShowAndDismissDialogs()
        {
            Start(Servers.ConfigUrl);
            // The saved result gives the results list a row to open, which leads to the detail
            // page and its packet loss help.
            GlobalTestConfiguration.Instance.GetResultPersistenceManager().SaveResult(new JalvevanResult
            {
                Guid = Guid.NewGuid().ToString(), Download = 2500000, Upload = 1250000, Latency = 12000,
                ServerName = "Town", Sponsor = "Sponsor", StartedDate = DateTime.Now, EndedDate = DateTime.Now,
            });
            OpenDebugPage();
            HelpDialog("ConfigUrlHelp", "DebugSettings", "Custom Config Url", "Url can be local or remote.");
            HelpDialog("GaugeScaleHelp", "DebugSettings", "Gauge Scale Multiplier", "Multiplies the base gauge scale");
            Do("click Back");
            Settle();
            Do("click ResultsButton");
            Settle();
            // Row 0 is the result saved above, the only one in this test's fresh database.
            Do("row ResultsList 0");
            Settle();
            Assert.Equal("ResultDetail", CurrentPage);
            HelpDialog("PacketLossHelp", "ResultDetail", "No Packet Loss Data", "Packet loss data will appear");
        }

        [Fact]
        public void AboutLinkOpensItsUrl()
        {
            Start(Servers.ConfigUrl);
            // Visible text "Privacy Terms About": 7 is the space between two links, 15 is in "About".
            string output = Output(printed =>
            {
                Do("click About 7");
                Assert.DoesNotContain("OpenURL", printed.ToString());
                Do("click About 15");
            });
            // Exactly one OpenURL line is printed, so the click on the gap opened nothing and the
            // click inside About opened its URL once. A hit records the same link.
            Assert.Single(output.Split('\n'), l => l.Trim() == "OpenURL https://www.vendor.example");
            Assert.Single(Hits, h => h.Contains("category=About Page action=Link Tap label=https://www.vendor.example"));
        }

        [Fact]
        public void GermanTextsAreTranslated()
        {
            // Set before Start so the scene is built under the German culture.
            SetLanguage("de-DE");
            Start(Servers.ConfigUrl);
            Assert.Equal("de", LocalizationText.Language);
            Assert.Equal("Ergebnisse", Text("ResultsButton"));
            Assert.Equal("Server wechseln", Text("ChangeServer"));
            // The about text keeps its English link markup and link names in German.
            Assert.StartsWith("<link=\"privacy\">Privacy</link>", Text("About"));
            Assert.Equal("Meilen", LocalizationText.GetTextOrKey(LocalizationText.Keys.MILES));
            // A key missing from the table comes back unchanged.
            Assert.Equal("Not in the table", LocalizationText.GetTextOrKey("Not in the table"));
            // The hidden debug page and its help dialog are translated too.
            OpenDebugPage();
            Assert.Equal("Debug-Einstellungen", Text("Title"));
            Do("click ConfigUrlHelp");
            Assert.Equal("Eigene Konfigurations-URL", Find("Dialog").GetComponent<Dialog>().Title.text);
        }

        [Fact]
        public void PauseDuringTestMarksResultMinimized()
        {
            Start(Servers.ConfigUrl);
            var results = GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager();
            Do("click Go");
            // The collector saves the base record when the run starts; a pause before that is not this run's.
            Assert.True(RunUntil(() => results.LoadResults(1).Any(), 20));
            Do("pause");
            // Waits for the end record. Because of the pause, it carries minimized true.
            Assert.True(RunUntil(() => results.LoadResults(1).Any(r => r.End != null), 20));
            Assert.Contains("\"minimized\":true", results.LoadResults(1).First().End);
        }
    }
}
