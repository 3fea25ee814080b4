/*
 * Localizes the server selection page and registers it with navigation. Each enable logs an
 * openScreen event under the screen name "settings".
 */
using Assets.Jalvevan.UI.Animation;
using Jalvevan;
using Jalvevan.Analytics;
using System.Collections.Generic;
using UnityEngine;

public class ServerSelectionPage : BasePage {

	void Awake() {
		Localize();
		NavigationManager.AddPage( Assets.Jalvevan.UI.Animation.Pages.ServerSelection, gameObject, false );
	}

	void OnEnable() {
		AnalyticsFactory.addEvent( "openScreen",
			new Dictionary<string, string>() {
				{ "screenName", "settings" }
			}
		);
	}

}
