// The host's part (what Unity's scene and prefab assets would hold), not part of the app: builds the scene the player loads.
using System;
using System.Reflection;
using Assets.Jalvevan.UI.Animation;
using Assets.Jalvevan.UI.DebugSettings;
using Endgame;
using Jalvevan;
using Jalvevan.Analytics;
using Jalvevan.Atomic;
using Jalvevan.SharedSuite;
using Jalvevan.UI.Account;
using Jalvevan.UI.ServerSelection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scene's back buttons; in the editor a Button whose onClick calls NavigationManager.Back.
    /// </summary>
    public class BackButton : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Any pointer click goes back, whichever button was used.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            NavigationManager.Back();
        }
    }

    /// <summary>
    /// Builds the prefabs and the scene. Objects get their components while their root is
    /// inactive, so Awake and OnEnable run in Unity's order when the roots are activated.
    /// </summary>
    public static class Scene
    {
        public static void Load()
        {
            // Prefabs are registered first, because GaugePage loads the gauge prefab through
            // Resources.Load.
            RegisterPrefabs();

            GameObject camera = Root("Main Camera");
            // Tagged so Camera.main finds it.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            GameObject global = Root("Global");
            // One analytics instance is shared by the tracker and the configuration.
            GoogleAnalyticsV4 ga = global.AddComponent<GoogleAnalyticsV4>();
            AnalyticsTrackerGA tracker = global.AddComponent<AnalyticsTrackerGA>();
            tracker.googleAnalytics = ga;
            GlobalConfiguration config = global.AddComponent<GlobalConfiguration>();
            config.GoogleAnalytics = ga;
            config.GoogleAnalyticsGA = tracker;

            // Every page is built while its root is inactive, so nothing in it wakes yet.
            GameObject gauge = GaugePage(config);
            GameObject results = ResultsPage();
            GameObject detail = ResultDetailPage();
            GameObject servers = ServerSelectionPage();
            GameObject debug = DebugSettingsPage(config);

            // Activated in this order, so the camera and Global have had Awake and OnEnable before
            // any page does.
            foreach (GameObject root in new[] { camera, global, gauge, results, detail, servers, debug })
            {
                root.SetActive(true);
            }
        }

        static GameObject GaugePage(GlobalConfiguration config)
        {
            GameObject page = Root("Gauge");
            page.AddComponent<GaugePage>();

            GameObject header = Child(page, "Header");
            Stage(header, "Latency", ProgressListener.TestEvent.Latency, "ms");
            Stage(header, "Download", ProgressListener.TestEvent.Download, "Mbps");
            Stage(header, "Upload", ProgressListener.TestEvent.Upload, "Mbps");

            GameObject change = Text<TextMeshPro>(page, "ChangeServer", "Change Server");
            // Missing art: a blank placeholder for the hand cursor.
            Texture2D hand = new Texture2D { name = "hand" };
            change.AddComponent<HandCursor>().cursorTexture = hand;
            change.AddComponent<ChangeHostLink>();

            // The page's gauge is a copy of the registered "Go" prefab, renamed so it has no
            // "(Clone)" suffix; later copies keep the suffix, which Find also accepts.
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/GaugeComponent"), page.transform).name = "Go";

            Text<TextMeshPro>(page, "ResultsButton", "Results").AddComponent<ResultButton>();

            // DebugSettingsLink.Start hides it; F12 (GlobalConfiguration) shows it.
            GameObject debugLink = Text<TextMeshPro>(page, "DebugSettingsLink", "Debug Settings");
            debugLink.AddComponent<DebugSettingsLink>();
            // The configuration keeps the link so that F12 can show it.
            config.DebugSettingsLink = debugLink;

            GameObject about = Text<TextMeshPro>(page, "About",
                "<link=\"privacy\">Privacy</link> <link=\"terms\">Terms</link> <link=\"ralretix\">About</link>");
            // Tagged NotLocalized, like the value texts elsewhere in this scene.
            about.tag = "NotLocalized";
            HandCursor aboutCursor = about.AddComponent<HandCursor>();
            // The cursor is given the text whose links it checks.
            aboutCursor.TextMeshWithLinks = about.GetComponent<TextMeshPro>();
            aboutCursor.cursorTexture = hand;
            about.AddComponent<Links>();
            return page;
        }

        /// <summary>One header column: the value, a label and the icon.</summary>
        static void Stage(GameObject header, string name, ProgressListener.TestEvent evt, string unit)
        {
            GameObject stage = Child(header, name);
            // Each column's transition is bound to one test event and to its own value text.
            TransitionDown transition = stage.AddComponent<TransitionDown>();
            transition.SelectedEvent = evt;
            Text<TextMeshPro>(stage, "Label", name);
            Text<TextMeshPro>(stage, "Unit", unit);
            // Shows "..." until a value arrives.
            GameObject value = Text<TextMeshPro>(stage, "Value", "...");
            value.tag = "NotLocalized";
            transition.NumbersValue = value.GetComponent<TextMeshPro>();
            Child(stage, "Icon").AddComponent<SpriteRenderer>();
        }

        static GameObject ResultsPage()
        {
            GameObject page = Root("Results");
            page.AddComponent<ResultPage>();
            Text<TextMeshPro>(page, "Title", "Results");
            // Every empty UI field of the totals gets a child tagged NotLocalized.
            Fill(Child(page, "Totals").AddComponent<UpdateTotals>(), "NotLocalized");

            GameObject list = Child(page, "ResultsList");
            list.AddComponent<ListView>();
            // The list reference is set explicitly, from the same object.
            list.AddComponent<ResultsList>().ListView = list.GetComponent<ListView>();

            Text<TextMeshPro>(page, "ExportCSV", "Export CSV").AddComponent<ExportCSVButton>();
            Back(page);
            return page;
        }

        static GameObject ResultDetailPage()
        {
            GameObject page = Root("ResultDetail");
            ResultDetailPage detail = page.AddComponent<ResultDetailPage>();

            // The extra-server row template: kept under an inactive holder, so only its copies run.
            GameObject templates = Child(page, "Templates");
            // Deactivated before the row is added, so the template and its texts never wake.
            templates.SetActive(false);
            GameObject row = Child(templates, "AdditionalServer");
            Text<TextMeshProUGUI>(row, "Name", "").tag = "NotLocalized";
            Text<TextMeshProUGUI>(row, "Server", "").tag = "NotLocalized";
            detail.AdditionalServerPrefab = row;
            // Shown by the page only for results with extra download servers.
            detail.AdditionalServersSection = Child(page, "AdditionalServersSection");
            // A child of the section, so hiding the section also hides whatever is put under it.
            detail.AdditionalServersRoot = Child(detail.AdditionalServersSection, "AdditionalServersRoot");
            detail.AdditionalServersSection.SetActive(false);
            // Run after the fields set above, so Fill skips them and only creates children for the
            // fields still empty.
            Fill(detail, "NotLocalized");

            // This page uses UI texts (TextMeshProUGUI), while the other pages use TextMeshPro.
            Text<TextMeshProUGUI>(page, "Share", "Share").AddComponent<ShareButton>();
            Text<TextMeshProUGUI>(page, "Delete", "Delete").AddComponent<DeleteButton>();
            Text<TextMeshProUGUI>(page, "PacketLossHelp", "Packet Loss").AddComponent<PacketLossHelpLink>();
            Back(page);
            return page;
        }

        static GameObject ServerSelectionPage()
        {
            GameObject page = Root("ServerSelection");
            page.AddComponent<ServerSelectionPage>();
            Text<TextMeshPro>(page, "Title", "Change Server");

            GameObject list = Child(page, "ServerList");
            ServerSelectionList servers = list.AddComponent<ServerSelectionList>();
            // The list view sits on the same object as the server list.
            servers.ListView = list.AddComponent<ListView>();
            // Resources.Load returns null when a sprite is not found.
            servers.Icon = Resources.Load<Sprite>("Sprites/icon");
            servers.IconFilled = Resources.Load<Sprite>("Sprites/icon_filled");

            Text<TextMeshPro>(page, "AutoSelect", "Auto Select").AddComponent<AutoSelectionClick>();
            Back(page);
            return page;
        }

        static GameObject DebugSettingsPage(GlobalConfiguration config)
        {
            GameObject page = Root("DebugSettings");
            page.AddComponent<DebugSettingsPage>();
            Text<TextMeshPro>(page, "Title", "Debug Settings");

            GameObject settings = Child(page, "DebugSettingsApplier");
            DebugSettingsApplier applier = settings.AddComponent<DebugSettingsApplier>();
            applier.ConfigUrlInput = Child(settings, "ConfigUrl").AddComponent<TMP_InputField>();
            applier.ServerUrlInput = Child(settings, "ServerUrl").AddComponent<TMP_InputField>();
            applier.SliderUI = Child(settings, "GaugeScale").AddComponent<Slider>();
            // The listener drops the slider's value; onSliderChanged is called with no argument.
            applier.SliderUI.onValueChanged.AddListener(v => applier.onSliderChanged());
            GameObject scale = Text<TextMeshProUGUI>(settings, "GaugeScaleValue", "");
            scale.tag = "NotLocalized";
            applier.SliderDisplayValue = scale.GetComponent<TextMeshProUGUI>();
            // The configuration is given the applier itself.
            config.DebugSettings = applier;

            Text<TextMeshPro>(page, "ConfigUrlHelp", "Config Url").AddComponent<ConfigUrlHelpLink>();
            Text<TextMeshPro>(page, "GaugeScaleHelp", "Gauge Scale").AddComponent<GaugeScaleHelpLink>();
            Back(page);
            return page;
        }

        static void RegisterPrefabs()
        {
            // Prefab roots stay inactive (Load never activates them), so only copies made from
            // them run their scripts.
            GameObject dialog = Root("Dialog");
            // A null tag leaves the generated children untagged.
            Fill(dialog.AddComponent<Dialog>(), null);
            EngineHost.RegisterPrefab("Prefabs/Dialog", dialog);

            GameObject toast = Root("Toast");
            Fill(toast.AddComponent<Toast>(), null);
            EngineHost.RegisterPrefab("Prefabs/Toast", toast);

            GameObject error = Root("ErrorDialog");
            error.AddComponent<TextMeshPro>().text = "Could not load the configuration. Please check your connection.";
            EngineHost.RegisterPrefab("Prefabs/ErrorDialog", error);

            // Named after the object the sample sessions click; copies made by Gauge.DisplayNewGauge are "Go(Clone)".
            GameObject gauge = Root("Go");
            GaugeComponentAnim anim = gauge.AddComponent<GaugeComponentAnim>();
            // Set here; otherwise Start would look the circle up among the children.
            anim.Circle = Child(gauge, "Circle").AddComponent<BuildCircleMesh>();
            Text<TextMeshPro>(gauge, "Label", "Go");
            EngineHost.RegisterPrefab("Prefabs/GaugeComponent", gauge);
        }

        static void Back(GameObject page)
        {
            Text<TextMeshPro>(page, "Back", "Back").AddComponent<BackButton>();
        }

        /// <summary>A root object, inactive until the scene is activated (templates stay so).</summary>
        static GameObject Root(string name)
        {
            GameObject go = new GameObject(name);
            // Inactive from the start, so components added later wait until Load activates the
            // root.
            go.SetActive(false);
            return go;
        }

        /// <summary>A child, parented before it gets components, so nothing wakes early.</summary>
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            // Parenting happens before any component is added, so under an inactive root nothing
            // wakes early.
            go.transform.SetParent(parent.transform);
            return go;
        }

        static GameObject Text<T>(GameObject parent, string name, string text) where T : TMP_Text
        {
            GameObject go = Child(parent, name);
            // Text is set right after the component is added.
            go.AddComponent<T>().text = text;
            return go;
        }

        /// <summary>
        /// Gives each empty UI field of the component (texts, images, inputs, sliders, objects) a
        /// child named after the field, as the scene's inspector links would.
        /// </summary>
        static void Fill(Component component, string tag)
        {
            // Only public instance fields are filled; properties and non-public fields are left
            // alone.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                // A field of any TMP_Text subtype counts, as do GameObject, input field, Image and
                // Slider fields.
                bool ui = type == typeof(GameObject) || typeof(TMP_Text).IsAssignableFrom(type)
                    || type == typeof(TMP_InputField) || type == typeof(Image) || type == typeof(Slider);
                // Fields that already hold an object are skipped, so links made earlier are kept.
                if (!ui || field.GetValue(component) as UnityEngine.Object != null)
                {
                    continue;
                }
                GameObject child = Child(component.gameObject, field.Name);
                if (tag != null)
                {
                    child.tag = tag;
                }
                // A GameObject field gets the child itself; any other field gets a new component
                // of exactly the field's type.
                Component added = type == typeof(GameObject) ? null : child.AddComponent(type);
                if (added is TMP_Text text)
                {
                    // Text starts empty, so the generated child shows nothing until the app writes
                    // to it.
                    text.text = "";
                }
                // Stores the child or the component, whichever matches the field.
                field.SetValue(component, added == null ? child : (object)added);
            }
        }
    }
}
