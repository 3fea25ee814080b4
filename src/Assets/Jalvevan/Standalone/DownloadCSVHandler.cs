/*
 * Exports every stored test result to a CSV file that the user picks in a native save dialog.
 * Message 21 on MessageKit starts the export. The handler asks for a path, builds the whole CSV
 * text in memory (a localized header row plus one row per result) and writes it in one go. If
 * writing fails with an IO or access error, a localized toast is shown instead of the error being
 * thrown.
 */
using Prime31.MessageKit;
using SFB;
using Jalvevan;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Assets.Jalvevan.Standalone
{
    class DownloadCSVHandler : MonoBehaviour
    {
        private void Awake()
        {
            // Removed again in OnDestroy.
            MessageKit.addObserver(21, onShareCSV);
        }

        void OnDestroy()
        {
            MessageKit.removeObserver(21, onShareCSV);
        }

        /// <summary>
        /// Runs on message 21 only while this component exists, between Awake and OnDestroy.
        /// </summary>
        void onShareCSV()
        {
            var extensions = new[]
            {
                new ExtensionFilter("CSV File", "csv"),
            };

            // Makes the pointer visible before the save panel opens.
            Cursor.visible = true;
            var path = StandaloneFileBrowser.SaveFilePanel("Save File", "",
                "My Jalvevan Results", extensions);

            // An empty or null path ends the handler without creating or touching any file.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            writeCSV(path);

        }

        private void writeCSV(string file)
        {
            StringBuilder csv = new StringBuilder();

            // The header has 11 columns, in the same order as each row below. GetTextOrKey puts
            // the key itself in a column when it has no translation.
            string header = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}\n",
                LocalizationText.GetTextOrKey("Id"),
                LocalizationText.GetTextOrKey("Date"),
                LocalizationText.GetTextOrKey("Latency"),
                LocalizationText.GetTextOrKey("Download"),
                LocalizationText.GetTextOrKey("Upload"),
                LocalizationText.GetTextOrKey("ConnType"),
                LocalizationText.GetTextOrKey("ServerName"),
                LocalizationText.GetTextOrKey("Lat"),
                LocalizationText.GetTextOrKey("Lon"),
                LocalizationText.GetTextOrKey("InternalIp"),
                LocalizationText.GetTextOrKey("ExternalIp")
            );

            csv.Append(header);

            var results = GlobalTestConfiguration.Instance.GetResultPersistenceManager().LoadResults(int.MaxValue);
            foreach (var result in results)
            {
                // Numbers and the date use the invariant culture, so no decimal comma splits a
                // column; the server name has its commas replaced by spaces.
                String row = String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}\n",
                        result.Guid,
                        result.StartedDate.ToString("MMM/dd/yyyy H:mm", CultureInfo.InvariantCulture),
                        result.LatencyMS,
                        result.DownloadMbps,
                        result.UploadMbps,
                        global::Jalvevan.Store.DataModel.NetworkConnectionType.AsString(result.connectionType),
                        result.ServerName.Replace(
                        ',', ' '),
                        result.Latitude,
                        result.Longitude,
                        result.PreDeviceIp,
                        result.PublicIp
                        );

                csv.Append(row);
            }

            // The StreamWriter is opened with append set to false, so an existing file at the path
            // is overwritten. Encoding.UTF8 also writes a byte-order mark at the start.
            try
            {
                using (StreamWriter outfile = new StreamWriter(file, false, Encoding.UTF8))
                {
                    outfile.Write(csv.ToString());
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The toast body is set in English and then translated by updateLocalization
                // before Show, so the user sees the translated message.
                var toast = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Toast"));
                toast.transform.position = new Vector3(0, 10, -10);
                var toastScript = toast.GetComponentInChildren<Toast>();
                toastScript.SetBody("Unable to save file. Please choose another location");
                Assets.Jalvevan.Util.TranslationUtil.updateLocalization(toastScript.gameObject);
                toastScript.Show();
            }
        }
    }
}
