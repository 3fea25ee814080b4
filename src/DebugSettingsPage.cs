/*
 * Translates the debug settings page and registers it with navigation.
 */
using Assets.Jalvevan.UI.Animation;

public class DebugSettingsPage : BasePage {

	void Awake() {
		Localize();
		NavigationManager.AddPage( Assets.Jalvevan.UI.Animation.Pages.DebugSettings, gameObject, false );
	}
}
