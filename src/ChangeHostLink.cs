/*
 * Turns a text label into a link to the server selection page, and switches the link off while a
 * test runs. Observers registered in OnEnable are removed in OnDisable. Between those calls,
 * BEGIN_TEST and STATE_DEFAULT toggle a shared flag, the hand cursor, the label colour and a
 * trailing sprite hint. A click navigates only while the flag is set and a server list is
 * available.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using TMPro;
using Jalvevan;
using Jalvevan.Server.Config.Generated;
using Assets.Jalvevan.UI.Animation;

public class ChangeHostLink : MonoBehaviour, IPointerClickHandler {

	/// <summary>
	/// show appends this on every call, and hide removes every occurrence.
	/// </summary>
	public static string CLICKABLE_HINT = "<sprite index=0>";

	bool isEnabled = true;
	HandCursor handCursor;


	void OnEnable() {
		Prime31.MessageKit.MessageKit.addObserver( AppEvent.BEGIN_TEST, hide );
		Prime31.MessageKit.MessageKit.addObserver( AppEvent.STATE_DEFAULT, show );
	}

	public bool isLinkEnabled() {
		return isEnabled;
	}

	void hide() {
		isEnabled = false;
		handCursor.enabled = false;

		TextMeshPro label = GetComponent<TextMeshPro>();
		label.color = new Color32( 255, 255, 255, 255 );
		label.text = label.text.Replace( CLICKABLE_HINT, "" );
	}

	void show() {
		isEnabled = true;
		handCursor.enabled = true;

		TextMeshPro label = GetComponent<TextMeshPro>();
		label.color = new Color32( 28, 191, 255, 255 );
		label.text = label.text + CLICKABLE_HINT;
	}

	void Start() {
		// This is the HandCursor on the same object, which hide and show turn off and on together
		// with the link.
		handCursor = gameObject.GetComponent<HandCursor>();
	}

	public void OnPointerClick( PointerEventData eventData ) {
		// Clicks are ignored while the link is disabled and when the configuration returns no
		// server list.
		if( (!isEnabled) || GlobalTestConfiguration.Instance.GetServers() == null )
			return;

		NavigationManager.TransitionTo( Assets.Jalvevan.UI.Animation.Pages.ServerSelection );
	}

	void OnDisable() {
		Prime31.MessageKit.MessageKit.removeObserver( AppEvent.BEGIN_TEST, hide );
		Prime31.MessageKit.MessageKit.removeObserver( AppEvent.STATE_DEFAULT, show );
	}
}
