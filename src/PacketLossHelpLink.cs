/*
 * Shows a help dialog explaining missing packet loss data, hiding the root while it is open.
 * Dismissing the dialog destroys it and reactivates the root.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvevan.Util;
using Jalvevan.Atomic;
using Assets.Jalvevan.Util;

public class PacketLossHelpLink : MonoBehaviour, IPointerClickHandler {

	public void OnPointerClick( PointerEventData eventData ) {
		transform.root.gameObject.SetActive( false );
		GameObject dlg = Instantiate( Resources.Load<GameObject>( "Prefabs/Dialog" ) );
		dlg.transform.position = new Vector3( 0, 10, -10 );

		Dialog dialog = dlg.GetComponentInChildren<Dialog>();
		dialog.SetTitle( "No Packet Loss Data" );
		dialog.SetBody( "Packet loss data will appear in Jalvevan results only when you test to servers that support this capability." );
		TranslationUtil.updateLocalization( dlg );
		dialog.SetOnDismiss( () => {
			// Deactivating first hides the dialog at once, because Destroy only takes effect at
			// the end of the frame.
			dlg.SetActive( false );
			UnityEngine.Object.Destroy( dlg );
			gameObject.transform.root.gameObject.SetActive( true );
		} );
	}
}
