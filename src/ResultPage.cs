/*
 * Localizes the results page and registers it with navigation in Awake, and logs an openScreen
 * analytics event on every enable.
 */
using System.Collections.Generic;
using Assets.Jalvevan.UI.Animation;
using Jalvevan;
using Jalvevan.Analytics;
using UnityEngine;

public class ResultPage : BasePage {

	void Awake() {
		Localize();
		NavigationManager.AddPage( Assets.Jalvevan.UI.Animation.Pages.Results, gameObject, false );
	}

	void OnEnable() {
		AnalyticsFactory.addEvent( "openScreen",
			new Dictionary<string, string>() {
				{ "screenName", "results" }
			}
		);
	}
}
