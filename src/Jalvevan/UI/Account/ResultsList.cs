/*
 * Keeps a results table in step with the store. The navigation callback and the delete observer
 * only set a flag, and Update clears that flag and reloads once the result manager exists. Awake
 * registers both listeners and OnDestroy removes them. Each row keeps its JalvevanResult in Tag,
 * and the click handler passes that object with the transition to the detail page.
 */
using System.Linq;
using Assets.Jalvevan.UI.Animation;
using Endgame;
using Jalvevan.Store.DataModel;
using Prime31.MessageKit;
using UnityEngine;
using UnityEngine.EventSystems;
using static Jalvevan.GlobalTestConfiguration;

namespace Jalvevan.UI.Account
{
    /// <summary>
    /// Lists the stored results, newest first, on the results page; a click on a row opens the
    /// detail page with that result. The rows are reloaded in Update after the page is entered or
    /// a result is deleted.
    /// </summary>
    public class ResultsList : MonoBehaviour
    {
        public ListView ListView;
        public int MaxResults = 1000;

        /// <summary>
        /// Starts true so the table fills on the first Update once the manager exists. It is
        /// volatile so that a set made on another thread is seen there.
        /// </summary>
        private volatile bool shouldReload = true;

        void Awake()
        {
            NavigationManager.AddTransitionCallback(onTransition);
            // The same id 25 is used to remove this observer in OnDestroy.
            MessageKit<JalvevanResult>.addObserver(25, onDelete);
        }

        void Start()
        {
            this.ListView.SuspendLayout();
            foreach (string title in new[] { "Date", "Download Mbps", "Upload Mbps", "Ping ms" })
            {
                this.ListView.Columns.Add(new ColumnHeader() { Text = title });
            }
            this.ListView.ResumeLayout();
            this.ListView.SubItemClicked += ListView_SubItemClicked;
        }

        void onTransition(string previousPage, string nextPage, System.Object obj)
        {
            if (nextPage == Pages.Results)
            {
                shouldReload = true;
            }
        }

        void onDelete(JalvevanResult result)
        {
            shouldReload = true;
        }

        void Update()
        {
            // While the manager is null the flag stays set, so the load is retried every frame.
            if (shouldReload && Instance.GetResultPersistenceManager() != null)
            {
                // Cleared before loading, so a delete signalled during the load sets it again and
                // causes one more reload rather than being lost.
                shouldReload = false;
                loadResults();
            }
        }

        private void loadResults()
        {
            JalvevanResult[] results = Instance.GetResultPersistenceManager().LoadResults(MaxResults).ToArray();
            this.ListView.SuspendLayout();
            this.ListView.Items.Clear();
            foreach (JalvevanResult result in results)
            {
                ListViewItem item = new ListViewItem(
                    result.StartedDate.ToString("MMM dd, yyyy H:mm"),
                    result.DownloadMbps.ToString("0.00"),
                    result.UploadMbps.ToString("0.00"),
                    result.LatencyMS.ToString("0"));
                // The click handler reads the result back from Tag.
                item.Tag = result;
                this.ListView.Items.Add(item);
            }
            this.ListView.ResumeLayout();
        }

        void ListView_SubItemClicked(PointerEventData pointerEventData, ListViewItem.ListViewSubItem subItem, bool isImageClicked = false)
        {
            if (subItem == null || subItem.ListViewItem == null || !(subItem.ListViewItem.Tag is JalvevanResult))
            {
                return;
            }
            NavigationManager.TransitionTo(Pages.ResultDetail, subItem.ListViewItem.Tag);
        }

        void OnDestroy()
        {
            NavigationManager.RemoveTransitionCallback(onTransition);
            MessageKit<JalvevanResult>.removeObserver(25, onDelete);
        }
    }
}
