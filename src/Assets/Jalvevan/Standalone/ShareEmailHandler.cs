/*
 * Handles the share action for a test result. When GAUGE_SHARE is posted, it copies a result link
 * built from the result's Guid to the clipboard and shows a toast. Awake loads a localized email
 * template and then subscribes; OnDestroy unsubscribes. The handler also holds code that fills the
 * template with a result's values and opens a mailto link with the subject and body URL-escaped.
 */
using System.Text;
using UnityEngine;
using Jalvevan;
using Jalvevan.Store.DataModel;
using Prime31.MessageKit;

namespace Assets.Jalvevan.Standalone
{
    class ShareEmailHandler : MonoBehaviour
    {
        private void Awake()
        {
            loadEmailTemplate();
            MessageKit<JalvevanResult>.addObserver(AppEvent.GAUGE_SHARE, onShareResult);
        }

        private string template;
        /// <summary>
        /// A null result is ignored, so nothing is copied and no toast appears.
        /// </summary>
        void onShareResult(JalvevanResult result)
        {
            if (result == null)
            {
                return;
            }

            UnityEngine.GUIUtility.systemCopyBuffer = "https://www.results.example/my-result/d/" + result.Guid;
            var toast = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Toast"));
            toast.transform.position = new Vector3(0, 10, -10);
            var toastScript = toast.GetComponentInChildren<Toast>();
            toastScript.SetBody("Sharing link copied to clipboard.");
            Assets.Jalvevan.Util.TranslationUtil.updateLocalization(toastScript.gameObject);
            toastScript.Show();
        }

        /// <summary>
        /// The subject is passed through localization and the body comes from the filled template.
        /// Both are escaped before they are joined into the mailto query.
        /// </summary>
        private void openEmail(JalvevanResult result)
        {
            var subject = LocalizationText.GetTextOrKey("Check out my @Jalvevan result! How fast is your internet? ");
            var body = formatWithValues(result);

            string subjectEscapedSpace = MyEscapeURL(subject);
            string bodyEscapedSpace = MyEscapeURL(body);

            Application.OpenURL("mailto:?subject=" + subjectEscapedSpace + "&body=" + bodyEscapedSpace);
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+","%20");
        }

        /// <summary>
        /// Loads the template for the current language and falls back to the English one. If the
        /// English template is missing as well, reading .text throws NullReferenceException.
        /// </summary>
        private void loadEmailTemplate()
        {
            TextAsset textAsset = (TextAsset)Resources.Load(string.Format("Localizations\\ShareEmailTemplate-{0}", LocalizationText.GetLanguage()));
            if (textAsset == null)
            {
                textAsset = (TextAsset)Resources.Load("Localizations\\ShareEmailTemplate-en");
            }

            template = textAsset.text;
        }

        /// <summary>
        /// Each {{token}} is replaced everywhere it appears, and a token missing from the template
        /// is skipped. The numbers use the current culture. For example, a download of 12.345
        /// becomes "12.35" (or "12,35" in comma cultures), and a ping of 23.6 becomes "24".
        /// </summary>
        private string formatWithValues(JalvevanResult result)
        {
            return new StringBuilder(template)
                    .Replace("{{resultId}}", result.Guid)
                    .Replace("{{date}}", result.StartedDate.ToString("MMM dd, yyyy H:mm"))
                    .Replace("{{downloadSpeed}}", result.DownloadMbps.ToString("0.00"))
                    .Replace("{{uploadSpeed}}", result.UploadMbps.ToString("0.00"))
                    .Replace("{{ping}}", result.LatencyMS.ToString("0"))
                    .Replace("{{connectionType}}", NetworkConnectionType.AsString(result.connectionType))
                    .Replace("{{location}}", result.ServerName)
                    .Replace("{{internalIp}}", result.PreDeviceIp)
                    .Replace("{{externalIp}}", result.PublicIp)
                    .Replace("{{latitude}}", result.Latitude.ToString())
                    .Replace("{{longitude}}", result.Longitude.ToString())
                    .Replace("{{logo}}", "ms-appx:///Assets/StoreLogo.png")
                    .ToString();
        }

        void OnDestroy()
        {
            MessageKit<JalvevanResult>.removeObserver(AppEvent.GAUGE_SHARE, onShareResult);
        }
    }
}
