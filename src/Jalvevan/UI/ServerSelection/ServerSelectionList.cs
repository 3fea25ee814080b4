/*
 * Shows the server list with each server's distance and a favourite icon, and lets the user pick a
 * server or toggle a favourite. Update loads the rows whenever server config exists and the list
 * is empty, and a ServerListReload notification empties it so it loads again. Each row's Name
 * holds the server's index in the servers array, which the click handler uses to find the server.
 * A tap on a row selects that server and navigates back. A tap on the icon moves or clears the
 * favourite. A column click sorts by that column, alternating the direction.
 */
using Assets.Jalvevan.UI.Animation;
using Endgame;
using Jalvevan.Analytics;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Store.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using static Jalvevan.GlobalTestConfiguration;

namespace Jalvevan.UI.ServerSelection
{
    public class ServerSelectionList : MonoBehaviour {

        /// <summary>
        /// Fallback coordinates, used when no location is known and the client's lat/lon text fails
        /// to parse.
        /// </summary>
        const double DEFAULT_LATITUDE = 51;
        const double DEFAULT_LONGITUDE = 0;

        public ListView ListView;
        public Sprite Icon;
        public Sprite IconFilled;
        public int MaxResults = int.MaxValue;
        private const string ICON = "icon";
        private const string ICON_FILLED = "icon_filled";

        /// <summary>
        /// Flipped after every column click, so clicks alternate ascending and descending whichever
        /// column is clicked.
        /// </summary>
        private bool columnSortAscending = true;

        private ImageList imageList;
        /// <summary>
        /// A null value means the list still needs loading. Update fills it, and reload sets it
        /// back to null.
        /// </summary>
        private settingsServersServer[] servers;

        void Awake () {
            NavigationManager.AddTransitionCallback(onTransition);
            Prime31.MessageKit.MessageKit.addObserver((int)Notifications.ServerListReload, reload);
        }

        /// <summary>
        /// Empties the list; the next Update loads it again with the current favourite.
        /// </summary>
        void reload() {
            // Stops a loadServers coroutine that is still running, so it does not keep adding rows
            // after the list is cleared.
            StopAllCoroutines();
            this.ListView.Items.Clear();
            servers = null;
        }

        /// <summary>
        /// Leaving the ServerSelection page suspends layout; OnEnable resumes it when the component
        /// is enabled again.
        /// </summary>
        void onTransition(string previousPage, string nextPage, System.Object obj) {
            if (previousPage == "ServerSelection") {
                this.ListView.SuspendLayout();
            }
        }

        void Start()
        {
            addColumns();
            this.ListView.ColumnClick += OnColumnClick;
            this.ListView.SubItemClicked += ListView_SubItemClicked;
            this.imageList = new ImageList();
            this.imageList.Images.Add(ICON, this.Icon);
            this.imageList.Images.Add(ICON_FILLED, IconFilled);
            this.ListView.SmallImageList = imageList;
        }

        void ListView_SubItemClicked(PointerEventData pointerEventData, ListViewItem.ListViewSubItem subItem, bool isImageClicked = false)
        {
            if (subItem == null || subItem.ListViewItem == null || subItem.ListViewItem.Name == null)
            {
                Debug.Log("subitem null clicked");
                return;
            }
            // Name was set to the loop index in loadServers, so it indexes the servers array.
            // int.Parse throws if the name is not numeric.
            int index = int.Parse(subItem.ListViewItem.Name);
            if (index < 0 || index >= servers.Length)
            {
                Debug.Log("error. selected server out of index");
                return;
            }
            settingsServersServer selected = servers[index];
            // A tap on the icon toggles the favourite. A tap anywhere else in the row selects the
            // server.
            if (isImageClicked)
            {
                this.onImageClicked(subItem, selected);
                return;
            }

            AnalyticsFactory.Tracker.addAttribute(AnalyticsKeys.KEY_ATTRIBUTE_SERVER_SELECT_METHOD, AnalyticsKeys.SERVER_SELECTION_SELECTED);
            var eventType = AnalyticsKeys.Event.SELECT_SERVER;
            var dictAnalytics = new Dictionary<string, string>();
            dictAnalytics.Add(AnalyticsKeys.KEY_SERVER_ID, selected.id);
            AnalyticsFactory.addEvent(eventType, dictAnalytics);
            Instance.SetSelectedServer(selected);
            NavigationManager.Back();
        }

        /// <summary>
        /// The filled icon is cleared first. If the tapped server is not the favourite, the old
        /// favourite's id (or "" if there is none) is logged as unset, the tapped server becomes
        /// the favourite, and its icon is filled. If it already was the favourite, the favourite is
        /// cleared and its icon stays empty from the reset.
        /// </summary>
        private void onImageClicked(ListViewItem.ListViewSubItem subItem, settingsServersServer selected)
        {
            resetFavoriteInList();
            if (!selected.Equals(Instance.GetFavoriteServer()))
            {
                AnalyticsFactory.Tracker.addAttribute(AnalyticsKeys.KEY_ATTRIBUTE_SERVER_SELECT_METHOD, AnalyticsKeys.SERVER_SELECTION_PREFERRED);
                AnalyticsFactory.addEvent(
                    AnalyticsKeys.Event.UNSET_PREFERRED_SERVER,
                    new Dictionary<string, string> { {
                        AnalyticsKeys.KEY_SERVER_ID, Instance.GetFavoriteServer() == null
                                 ? "" : Instance.GetFavoriteServer().id
                    } });

                Instance.SetFavoriteServer(selected);
                AnalyticsFactory.addEvent(
                    AnalyticsKeys.Event.SET_PREFERRED_SERVER,
                    new Dictionary<string, string>
                    {
                      {
                        AnalyticsKeys.KEY_SERVER_ID, selected.id }
                    });
                subItem.ListViewItem.ImageKey = ICON_FILLED;

            }
            else
            {
                AnalyticsFactory.Tracker.addAttribute(AnalyticsKeys.KEY_ATTRIBUTE_SERVER_SELECT_METHOD, AnalyticsKeys.SERVER_SELECTION_SELECTED);
                AnalyticsFactory.addEvent(
                    AnalyticsKeys.Event.UNSET_PREFERRED_SERVER,
                    new Dictionary<string, string> { {
                        AnalyticsKeys.KEY_SERVER_ID, selected.id } });
                Instance.SetFavoriteServer(null);
            }

            this.ListView.ResumeLayout();
        }

        /// <summary>
        /// Only one row carries the filled icon at a time, so the search stops at the first match.
        /// </summary>
        private void resetFavoriteInList()
        {
            foreach (ListViewItem item in ListView.Items)
            {
                if (item.ImageKey.Equals(ICON_FILLED))
                {
                    item.ImageKey = ICON;
                    return;
                }
            }
        }

        /// <summary>
        /// Checked every frame. Loading starts only once server config exists and the list has been
        /// emptied or never filled.
        /// </summary>
        void Update () {
            if (Instance.GetServers() != null && servers == null) {

                servers = Instance.GetServers().server;

                this.ListView.SuspendLayout();

                StartCoroutine(loadServers(Instance.GetFavoriteServer(), servers));

                this.ListView.ResumeLayout();
            }
        }

        /// <summary>
        /// The location comes from the global Location. If that is missing, the client's lat/lon
        /// are parsed with invariant culture, and if parsing fails the defaults are used.
        /// </summary>
        IEnumerator loadServers(settingsServersServer favoriteServer, settingsServersServer[] servers)
        {
            GPSLocation myLoc = Instance.Location;
            if (myLoc == null)
            {
                AnalyticsFactory.Tracker.logMessage("Location should not be null"); // should not be null if we retrieved the config successfully
                myLoc = new GPSLocation();

                try
                {
                    myLoc.latitude = Double.Parse(Instance.GetServerConfigClient().lat, System.Globalization.CultureInfo.InvariantCulture);
                    myLoc.longitude = Double.Parse(Instance.GetServerConfigClient().lon, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (System.FormatException)
                {
                    myLoc.latitude = DEFAULT_LATITUDE;
                    myLoc.longitude = DEFAULT_LONGITUDE;
                    AnalyticsFactory.Tracker.logMessage("Unable to parse location " + Instance.GetServerConfigClient().lat);
                }
            }

            for (int i = 0; i < servers.Length; i++)
            {
                settingsServersServer s = servers[i];
                var distanceKm = myLoc.DistanceTo(GPSLocation.FromServer(s));
                // Kilometres are converted to miles, and the int cast below drops the fraction;
                // for example, 15 km becomes 9.32 miles and is shown as 9.
                var distanceMiles = distanceKm / 1.609344;

                if (favoriteServer != null && favoriteServer.id.Equals(s.id))
                {
                    AddListViewItem(ICON_FILLED, i.ToString(), s.sponsor, s.name, (int)distanceMiles);
                }
                else
                {
                    AddListViewItem(ICON, i.ToString(), s.sponsor, s.name, (int)distanceMiles);
                }

                // The coroutine yields after indices 0, 3, 6 and so on. Seven servers are added as
                // 1, 3 and 3 rows over three frames.
                if (i % 3 == 0)
                {
                    yield return null;
                }
            }

        }

        /// <summary>
        /// loadServers passes the sponsor as name and the server name as location, so Text shows
        /// the sponsor and Location shows the server name.
        /// </summary>
        private ListViewItem CreateListViewItem(string imageKey, string id, string name, string location, string distance)
        {
            return new ListViewItem()
            {
                ImageKey = imageKey,
                Text = name,
                Distance = distance,
                Location = location,
                Name = id
            };
        }

        private void AddListViewItem(string imageKey, string id, string name, string location, int distance)
        {
            // The distance text is the whole number followed by the localised miles label,
            // separated by a space.
            string distanceString = LocalizationText.GetText(LocalizationText.Keys.MILES);
            ListViewItem item = CreateListViewItem(imageKey, id, name, location, string.Format("{0} {1}", distance, distanceString));
            this.ListView.Items.Add(item);
        }

        /// <summary>
        /// Orders rows by the culture-sensitive text of the sub-item in one column. For a
        /// descending sort the ascending result is negated.
        /// </summary>
        private class ListViewItemComparer : System.Collections.IComparer
        {
            private int columnIndex;
            private bool sortAscending = true;

            public ListViewItemComparer(int columnIndex, bool sortAscending) {
                this.columnIndex = columnIndex;
                this.sortAscending = sortAscending;
            }

            public int Compare(object object1, object object2) {
                int result = CompareAscending(object1, object2);

                return sortAscending ? result : -result;
            }

            private int CompareAscending(object object1, object object2) {
                var itemOne = object1 as ListViewItem;
                var itemTwo = object2 as ListViewItem;

                // Get the SubItems of the two ListViewItems.
                ListViewItem.ListViewSubItem subItemOne = itemOne.SubItems[columnIndex];
                ListViewItem.ListViewSubItem subItemTwo = itemTwo.SubItems[columnIndex];
                return CompareSubItemsByText(subItemOne, subItemTwo);
            }

            private int CompareSubItemsByText(ListViewItem.ListViewSubItem a, ListViewItem.ListViewSubItem b) {
                return string.Compare(a.Text, b.Text);
            }
        }

        /// <summary>
        /// Adds a single column header, and only if a ListView is assigned.
        /// </summary>
        private void addColumns() {
            if (this.ListView != null) {
                this.ListView.SuspendLayout();

                ColumnHeader header = new ColumnHeader();
                this.ListView.Columns.Add(header);

                this.ListView.ResumeLayout();
            }
        }

        void OnEnable() {
            this.ListView.ResumeLayout();
        }

        void OnColumnClick(object sender, ListView.ColumnClickEventArgs e) {
            ListView listView = (ListView)sender;
            listView.ListViewItemSorter = new ListViewItemComparer(e.Column, columnSortAscending);
            columnSortAscending = !columnSortAscending;
        }
    }
}
