/*
 * Chooses a TextMeshPro font asset for the current localization language, loads it from Resources
 * on first use and caches it in a static field.
 */
using UnityEngine;
using TMPro;
using Jalvevan;

public class FontManager {
	static TMP_FontAsset font;

	public static TMP_FontAsset Font() {
		// Once a font is loaded, later calls return it even if the language has changed.
		if ( font != null ) {
			return font;
		}
		// A language not listed leaves font null, so every call repeats the switch and returns
		// null.
		switch (LocalizationText.Language) {
			case "ja":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSansCJKjp-Medium SDF" );
				break;
			case "ru":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSans-Regular SDF ru" );
				break;
			case "zh-Hans":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSansCJKsc-Medium SDF" );
				break;
			case "zh-Hant":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSansCJKtc-Medium SDF" );
				break;
			case "pl":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSans-Regular SDF - Polish" );
				break;
			case "th":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSansThai-Regular SDF" );
				break;
			case "ar":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoNaskhArabic-Regular SDF" );
				break;
			case "ko":
				font = Resources.Load<TMP_FontAsset>( "Fonts & Materials/NotoSansCJKkr-Medium SDF" );
				break;
		}
		return font;
	}

}
