using UnityEngine;
using Assets.Jalvevan.Util;

/// <summary>
/// Base of the app's pages.
/// </summary>
public class BasePage : MonoBehaviour {

	/// <summary>
	/// Translates every text of this page, the inactive ones too.
	/// </summary>
	protected void Localize() {
		TranslationUtil.updateLocalization( gameObject );
	}
}
