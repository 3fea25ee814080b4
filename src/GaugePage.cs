/*
 * Localizes the gauge page and registers it as the navigation starting page in Awake, then logs
 * one openScreen analytics event in Start.
 */
using UnityEngine;
using Jalvevan;
using Jalvevan.Analytics;
using System.Collections.Generic;
using Assets.Jalvevan.UI.Animation;

public class GaugePage : BasePage {

	void Awake() {
		Localize();
		NavigationManager.SetStartingPage( Assets.Jalvevan.UI.Animation.Pages.Gauge, gameObject );
	}

	void Start() {
		AnalyticsFactory.addEvent( "openScreen",
			new Dictionary<string, string>() {
				{ "screenName", "jalvevan" }
			}
		);
	}

}
