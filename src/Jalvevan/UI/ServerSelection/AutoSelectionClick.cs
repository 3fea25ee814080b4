/*
 * Switches to automatic server choice: clears the favourite and selected servers, asks the server
 * list to reload, records the choice in analytics, and navigates back.
 */
using Jalvevan.Analytics;
using Prime31.MessageKit;
using UnityEngine.EventSystems;
using static Jalvevan.GlobalTestConfiguration;
using Assets.Jalvevan.UI.Animation;

namespace Jalvevan.UI.ServerSelection {
    public class AutoSelectionClick : UnityEngine.MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            Instance.SetFavoriteServer(null);
            Instance.SetSelectedServer(null);
            MessageKit.post((int)Notifications.ServerListReload);
            AnalyticsFactory.Tracker.addAttribute(AnalyticsKeys.KEY_ATTRIBUTE_SERVER_SELECT_METHOD, AnalyticsKeys.SERVER_SELECTION_AUTO);
            AnalyticsFactory.addEvent(AnalyticsKeys.Event.SELECT_SERVER_AUTO);
            NavigationManager.Back();
        }
    }
}
