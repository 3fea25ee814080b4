/*
 * Edits the debug settings: a config URL, a server URL and a gauge scale, all stored in
 * PlayerPrefs. OnEnable fills the inputs and slider from the saved values and subscribes to
 * navigation transitions. When the user navigates away from the "DebugSettings" page, the URLs are
 * saved again and broadcast as message 17, and the gauge scale is saved and applied. OnDisable
 * unsubscribes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Jalvevan.UI.DebugSettings
{
    public class DebugSettingsApplier : MonoBehaviour
    {
        public TMP_InputField ConfigUrlInput;
        public TMP_InputField ServerUrlInput;
        public Slider SliderUI;
        public TextMeshProUGUI SliderDisplayValue;
        private const string PREFS_KEY_CONFIG_URL = "configUrl";
        private const string PREFS_KEY_SERVER_URL = "serverUrl";
        private const string PREFS_KEY_GAUGE = "configGaugeScaleMultiplier";

        private void OnEnable()
        {
            global::Assets.Jalvevan.UI.Animation.NavigationManager.AddTransitionCallback(onTransition);

            // PlayerPrefs.GetString returns an empty string for a missing key, so the empty check
            // leaves the inspector's default text in place.
            var savedConfigUrl = PlayerPrefs.GetString(PREFS_KEY_CONFIG_URL);
            if (!string.IsNullOrEmpty(savedConfigUrl))
            {
                ConfigUrlInput.text = savedConfigUrl;
            }

            var savedServerUrl = PlayerPrefs.GetString(PREFS_KEY_SERVER_URL);
            if (!string.IsNullOrEmpty(savedServerUrl))
            {
                ServerUrlInput.text = savedServerUrl;
            }

            var gaugeScale = PlayerPrefs.GetString(PREFS_KEY_GAUGE);
            if (!string.IsNullOrEmpty(gaugeScale))
            {
                // float.Parse uses the current culture on the saved text, which onSliderChanged
                // writes as a whole number such as "3".
                SliderUI.value = float.Parse(gaugeScale);
                SliderDisplayValue.text = gaugeScale;
            }
        }

        private void OnDisable()
        {
            global::Assets.Jalvevan.UI.Animation.NavigationManager.RemoveTransitionCallback(onTransition);
        }

        /// <summary>
        /// Does anything only when the page being left is "DebugSettings".
        /// </summary>
        void onTransition(string previousPage, string nextPage, System.Object obj)
        {
            if (previousPage == "DebugSettings")
            {
                // The old URLs are deleted first, so clearing both fields removes both saved
                // values. They are written back only if at least one field has text.
                PlayerPrefs.DeleteKey(PREFS_KEY_CONFIG_URL);
                PlayerPrefs.DeleteKey(PREFS_KEY_SERVER_URL);
                PlayerPrefs.Save();

                var configUrl = getConfigUrl();
                var serverUrl = getServerUrl();

                if (!string.IsNullOrEmpty(configUrl) || !string.IsNullOrEmpty(serverUrl))
                {
                    PlayerPrefs.SetString(PREFS_KEY_CONFIG_URL, configUrl);
                    PlayerPrefs.SetString(PREFS_KEY_SERVER_URL, serverUrl);
                    PlayerPrefs.Save();
                }

                // Message 17 is posted on every exit from the page, even when both values are
                // null.
                Prime31.MessageKit.MessageKit<string, string>.post(
                        17, configUrl, serverUrl);

                var gaugeScale = getGaugeScale();

                if (!string.IsNullOrEmpty(gaugeScale))
                {
                    PlayerPrefs.SetString(PREFS_KEY_GAUGE, gaugeScale);
                    PlayerPrefs.Save();

                    // int.Parse expects the whole-number text produced by onSliderChanged; the
                    // slider value 3.7 is shown and stored as "3".
                    global::Jalvevan.Util.Gauge.UpdateGaugeScale(int.Parse(gaugeScale));
                }
            }
        }

        /// <summary>
        /// Prefers the slider's display text and falls back to the saved value. It returns null
        /// when neither has one.
        /// </summary>
        public string getGaugeScale()
        {
            if (!string.IsNullOrEmpty(SliderDisplayValue.text))
            {
                return SliderDisplayValue.text;
            }

            return getGaugeScaleFromPrefs();
        }

        public string getGaugeScaleFromPrefs()
        {
            var gaugeScale = PlayerPrefs.GetString(PREFS_KEY_GAUGE);

            if (!String.IsNullOrEmpty(gaugeScale))
            {
                return gaugeScale;
            }

            return null;
        }

        /// <summary>
        /// These getters turn empty text into null, so callers can tell an unset value from a set
        /// one.
        /// </summary>
        private string getConfigUrl()
        {
            if (!string.IsNullOrEmpty(ConfigUrlInput.text))
            {
                return ConfigUrlInput.text;
            }

            return null;
        }

        public string getSavedConfigUrl()
        {
            var configUrl = PlayerPrefs.GetString(PREFS_KEY_CONFIG_URL);

            if (!String.IsNullOrEmpty(configUrl))
            {
                return configUrl;
            }

            return null;
        }

        private string getServerUrl()
        {
            if (!string.IsNullOrEmpty(ServerUrlInput.text))
            {
                return ServerUrlInput.text;
            }

            return null;
        }

        public string getSavedServerUrl()
        {
            var serverUrl = PlayerPrefs.GetString(PREFS_KEY_SERVER_URL);

            if (!string.IsNullOrEmpty(serverUrl))
            {
                return serverUrl;
            }

            return null;
        }

        public void onSliderChanged()
        {
            SliderDisplayValue.text = Math.Floor(SliderUI.value).ToString();
        }
    }
}
