using UnityEngine;
using System;
using UnityEngine.EventSystems;
using TMPro;
using Jalvevan;
using Jalvevan.Analytics;
using Assets.Jalvevan.UI.Animation;
using System.Collections.Generic;

/// <summary>
/// Opens a URL for the link tag clicked in this object's TextMeshPro text. Known ids map to fixed
/// URLs, and other ids are looked up in pairs added through addLink. Clicks on the about-page ids
/// also log an analytics event before opening.
/// </summary>
public class Links : MonoBehaviour, IPointerClickHandler {

	TMP_Text aboutTextMesh;
	/// <summary>
	/// The list is searched in insertion order, so the first pair added wins for a duplicate id.
	/// Built-in ids are checked first and cannot be replaced.
	/// </summary>
	List<KeyValuePair<string, string>> additionalLinks = new List<KeyValuePair<string, string>>();

	public void Start() {
		aboutTextMesh = gameObject.GetComponent<TMP_Text>();
	}

	public void addLink( string id, string url ) {
		additionalLinks.Add( new KeyValuePair<string, string>( id, url ) );
	}

	bool isAboutPageLink( string linkId ) {
		if ( linkId.Equals( "privacy" ) || linkId.Equals( "terms" ) || linkId.Equals( "ralretix" ) ) {
			return true;
		}
		return false;
	}

	string urlForId( string linkId ) {
		switch ( linkId ) {
			case "privacy":
				return "https://www.vendor.example/privacy";
			case "terms":
				return "https://www.vendor.example/terms";
			case "ralretix":
				return "https://www.vendor.example";
			case "update":
				return "https://www.vendor.example/apps/desktop";
		}

		foreach ( KeyValuePair<string, string> link in additionalLinks ) {
			if ( linkId.Equals( link.Key ) ) {
				return link.Value;
			}
		}
		// An unknown id yields an empty string, which is still passed to Application.OpenURL.
		return "";
	}

	public void OnPointerClick( PointerEventData eventData ) {
		int linkIndex = -1;
		// This is an exact type check: a TextMeshProUGUI uses the UGUI overload, and any other
		// text is cast to TextMeshPro.
		if ( aboutTextMesh.GetType() == typeof( TextMeshProUGUI ) ) {
			linkIndex = TMP_TextUtilities.FindIntersectingLink( aboutTextMesh as TextMeshProUGUI, eventData.position, eventData.pressEventCamera );
		} else {
			linkIndex = TMP_TextUtilities.FindIntersectingLink( aboutTextMesh as TextMeshPro, eventData.position, eventData.pressEventCamera );
		}

		// A negative index means the click hit no link.
		if ( linkIndex >= 0 ) {
			TMP_LinkInfo linkInfo = aboutTextMesh.textInfo.linkInfo[linkIndex];
			string linkId = linkInfo.GetLinkID();

			if ( isAboutPageLink( linkId ) ) {
				AnalyticsFactory.addEvent( "tapAboutPageLink",
					new Dictionary<string, string>() {
						{ "aboutPageLink", urlForId( linkInfo.GetLinkID() ) }
					});
			}
			Application.OpenURL( urlForId( linkId ) );
		}
	}
}
