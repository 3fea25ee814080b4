using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Assets.Jalvevan.UI.Animation;
using Jalvevan.Analytics;
using Jalvevan.SharedSuite.Generated;
using Jalvevan.Util;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalvevan.Tests
{
    /// <summary>
    /// The replacement servers (stubs/server), started once in this process on free ports, with
    /// stubs/server/config.xml rewritten to those ports. Server 2 answers pings 40 ms late.
    /// </summary>
    public static class Servers
    {
        public static readonly int[] Ports = { FreePort(), FreePort(), FreePort() };
        public static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "jalvevan-config-" + Ports[0] + ".xml");
        public static string ConfigUrl { get { return "http://localhost:" + Ports[0] + "/config.php"; } }

        static Servers()
        {
            string xml = File.ReadAllText(Path.Combine(RepoRoot(), "stubs", "server", "config.xml"));
            for (int i = 0; i < 3; i++)
            {
                xml = xml.Replace("localhost:" + (8081 + i), "localhost:" + Ports[i]);
            }
            File.WriteAllText(ConfigPath, xml);
            MethodInfo main = Type.GetType("Program, Server").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            string[] args = { ConfigPath, Ports[0].ToString(), Ports[1] + ":40", Ports[2].ToString() };
            new Thread(() => main.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
            foreach (int port in Ports)
            {
                WaitForPort(port);
            }
        }

        /// <summary>A loopback port nobody listens on (refuses connections).</summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForPort(int port)
        {
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(25);
                }
            }
            throw new TimeoutException("replacement server on " + port);
        }

        public static string RepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "README.md")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>
    /// Base of the tests that run the app: a fresh data folder, the host's scene (example/Scene.cs),
    /// frames, the host's commands, and the reset of the static state the app keeps between tests.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "jalvevan-test-" + Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("JALVEVAN_DATA_DIR", DataDir);
            Suite.StageDurationMs = 300;
            ResetStatics();
            EngineHost.Reset();
            SetLanguage("en-US");
        }

        /// <summary>Application.systemLanguage follows the UI culture; number formats follow the culture.</summary>
        protected static void SetLanguage(string culture)
        {
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
        }

        /// <summary>
        /// Stores the URLs as the debug page would, loads the scene and runs frames until the
        /// config load has ended (loaded, or the error dialog shown).
        /// </summary>
        protected void Start(string configUrl, string serverUrl = null)
        {
            PlayerPrefs.SetString("version", AppVersion.VERSION);
            PlayerPrefs.SetString("configUrl", configUrl ?? "");
            PlayerPrefs.SetString("serverUrl", serverUrl ?? "");
            PlayerPrefs.Save();
            Example.Scene.Load();
            RunUntil(() => GlobalTestConfiguration.Instance.GetServers() != null || ErrorDialogShown, 10);
            Frames(5);
        }

        /// <summary>Quits the app (OnDestroy everywhere) and loads the scene again on the same data.</summary>
        protected void Restart()
        {
            EngineHost.Quit();
            ResetStatics();
            EngineHost.Reset();
            Example.Scene.Load();
            RunUntil(() => GlobalTestConfiguration.Instance.GetServers() != null || ErrorDialogShown, 10);
            Frames(5);
        }

        public void Dispose()
        {
            EngineHost.Quit();
            EngineHost.Reset();
            ResetStatics();
        }

        static void ResetStatics()
        {
            SetStatic(typeof(GlobalTestConfiguration), "instance", null);
            AnalyticsFactory.Tracker = null;
            Gauge.UpdateGaugeScale(1);
            Type nav = typeof(NavigationManager);
            ((Dictionary<string, GameObject>)GetStatic(nav, "pages")).Clear();
            ((Stack<string>)GetStatic(nav, "stack")).Clear();
            SetStatic(nav, "errorDlg", null);
            SetStatic(nav, "onTransition", (NavigationManager.OnTransition)delegate { });
            SetStatic(nav, "onTransitionComplete", (NavigationManager.OnTransitionComplete)delegate { });
            AllowClick();
        }

        /// <summary>Navigation drops a transition within 400 ms of the last one; tests don't wait.</summary>
        protected static void AllowClick()
        {
            SetStatic(typeof(WaitUntilDuration), "timeLast", DateTime.MinValue);
        }

        static object GetStatic(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>Runs one of the host's commands (example/Program.cs), then a few frames.</summary>
        protected void Do(string line)
        {
            AllowClick();
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            Example.Program.Execute(words[0], words);
            Frames(3);
        }

        /// <summary>Runs body with standard output (the host's and the in-process servers' prints) going to a writer; returns what was printed.</summary>
        protected static string Output(Action<StringWriter> body)
        {
            StringWriter output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                body(output);
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        /// <summary>Runs frames until the page transitions are over.</summary>
        protected void Settle()
        {
            Frames(40);
        }

        protected static void Frames(int n)
        {
            EngineHost.RunFrames(n);
        }

        protected static bool RunUntil(Func<bool> condition, float seconds)
        {
            return EngineHost.RunUntil(condition, seconds);
        }

        protected static GameObject Find(string name)
        {
            return Example.Program.Find(name);
        }

        protected static string Text(string name)
        {
            return Find(name).GetComponent<TMP_Text>().text;
        }

        protected static bool IsActive(string name)
        {
            try
            {
                return Find(name) != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        protected static bool ErrorDialogShown
        {
            get { return GetStatic(typeof(NavigationManager), "errorDlg") != null; }
        }

        protected static string CurrentPage
        {
            get { return NavigationManager.GetCurrentPage().name; }
        }

        /// <summary>The analytics hits dispatched so far.</summary>
        protected static List<string> Hits
        {
            get
            {
                Frames(2);
                GoogleAnalyticsV4 ga = GameObject.Find("Global").GetComponent<GoogleAnalyticsV4>();
                lock (ga.DispatchedHits)
                {
                    return new List<string>(ga.DispatchedHits);
                }
            }
        }
    }
}
